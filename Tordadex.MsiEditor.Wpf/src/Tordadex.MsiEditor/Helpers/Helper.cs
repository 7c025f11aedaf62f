using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tordadex.MsiEditor.Helpers
{
    /// <summary>
    /// Names and folders for rows the editor makes.
    /// </summary>
    public static class Helper
    {
        private const string ShortNameInvalidCharacters = @"[\\?|><:/*""+,;=\[\] .]";

        private static int shortNamesCounter;

        /// <summary>
        /// Makes sure the Directory table holds TARGETDIR and ProgramMenuFolder, where new
        /// components and shortcuts go, adding what is missing through the history. False for a
        /// package opened read-only.
        /// </summary>
        public static bool CheckAndCreateStandartFolders(Msi msi)
        {
            if (msi.IsReadOnlyMode)
            {
                return false;
            }

            TableHelper.AddRowIfNotExist(msi, "Directory", "TARGETDIR", null, "SourceDir");
            TableHelper.AddRowIfNotExist(msi, "Directory", "ProgramMenuFolder", "TARGETDIR", ".");
            return true;
        }

        /// <summary>
        /// A Filename value "short|long", e.g. "NEWDIR~1|New Directory"; a long name that is a
        /// short name already stands alone. Without a short name one is made, numbered on.
        /// </summary>
        public static string GetComplexFileName(string longName, string shortName)
        {
            if (shortName == null)
            {
                if (Regex.IsMatch(longName, @"^[^\\?|><:/*""+,;=\[\] .]{1,8}(\.[^\\?|><:/*""+,;=\[\] .]{1,3})?$"))
                {
                    return longName;
                }

                string suffix = "~" + Interlocked.Increment(ref shortNamesCounter);
                string stem = Regex.Replace(Path.GetFileNameWithoutExtension(longName).ToUpperInvariant(), ShortNameInvalidCharacters, string.Empty);
                string extension = Regex.Replace(Path.GetExtension(longName).ToUpperInvariant(), ShortNameInvalidCharacters, string.Empty);
                shortName = stem.Substring(0, Math.Min(stem.Length, 8 - suffix.Length)) + suffix +
                            (extension.Length > 0 ? "." + extension.Substring(0, Math.Min(extension.Length, 3)) : string.Empty);
            }

            return shortName + "|" + longName;
        }

        /// <summary>
        /// The name with the extension, e.g. ("Site", "url") gives "Site.url".
        /// </summary>
        public static string GetFullFileName(string name, string extension)
        {
            return name.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase) ? name : name + "." + extension;
        }

        /// <summary>
        /// The long name of a Filename value without its extension.
        /// </summary>
        public static string GetFileNameWithoutExtension(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName.Substring(fileName.IndexOf('|') + 1));
        }

        /// <summary>
        /// The name made an identifier (letters, digits, "_" and "."; not starting with a digit or
        /// "."), numbered on until it is not among the existing keys: "Name", "Name1", ...
        /// </summary>
        public static string GetUniqueIdentifier(IEnumerable<string> existingKeys, string name)
        {
            string identifier = Regex.Replace(name, "[^A-Za-z0-9_.]", "_");
            if (!Regex.IsMatch(identifier, "^[A-Za-z_]"))
            {
                identifier = "_" + identifier;
            }

            var keys = new HashSet<string>(existingKeys);
            string unique = identifier;
            for (int i = 1; keys.Contains(unique); i++)
            {
                unique = identifier + i;
            }

            return unique;
        }
    }
}
