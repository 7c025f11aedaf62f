using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Tordadex.MsiEditor.FileOperations
{
    /// <summary>
    /// Short names for the files and directories of an import. A name is numbered on ("LONGNA~1.TXT",
    /// "LONGNA~2.TXT") past the short names that the directory holds in the package and the ones
    /// given since the last ResetShortFileNamesCounter.
    /// </summary>
    public static class ShortNamesHelper
    {
        private static readonly Dictionary<string, HashSet<string>> GivenNames = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// Forgets the names given, after an import.
        /// </summary>
        public static void ResetShortFileNamesCounter()
        {
            lock (GivenNames)
            {
                GivenNames.Clear();
            }
        }

        /// <summary>
        /// A FileName or DefaultDir value "short|long" for the name in the directory; a name that is
        /// a short name already stands alone.
        /// </summary>
        public static string GetComplexName(Msi msi, string directoryKey, string longName)
        {
            const string Invalid = @"[\\?|><:/*""+,;=\[\] .]";
            if (Regex.IsMatch(longName, @"^[^\\?|><:/*""+,;=\[\] .]{1,8}(\.[^\\?|><:/*""+,;=\[\] .]{1,3})?$"))
            {
                return longName;
            }

            string stem = Regex.Replace(Path.GetFileNameWithoutExtension(longName).ToUpperInvariant(), Invalid, string.Empty);
            string extension = Regex.Replace(Path.GetExtension(longName).ToUpperInvariant(), Invalid, string.Empty);
            extension = extension.Length > 0 ? "." + extension.Substring(0, Math.Min(extension.Length, 3)) : string.Empty;
            lock (GivenNames)
            {
                HashSet<string> taken;
                if (!GivenNames.TryGetValue(directoryKey, out taken))
                {
                    taken = new HashSet<string>(NamesInDirectory(msi, directoryKey), StringComparer.OrdinalIgnoreCase);
                    GivenNames[directoryKey] = taken;
                }

                for (int i = 1; ; i++)
                {
                    string suffix = "~" + i;
                    string shortName = stem.Substring(0, Math.Min(stem.Length, 8 - suffix.Length)) + suffix + extension;
                    if (taken.Add(shortName))
                    {
                        return shortName + "|" + longName;
                    }
                }
            }
        }

        /// <summary>
        /// The short names of the files and subdirectories the package has in the directory.
        /// </summary>
        private static IEnumerable<string> NamesInDirectory(Msi msi, string directoryKey)
        {
            var components = new HashSet<string>(Rows(msi, "Component").Where(row => row["Directory_"].ToString() == directoryKey).Select(row => row["Component"].ToString()));
            var files = Rows(msi, "File").Where(row => components.Contains(row["Component_"].ToString())).Select(row => row["FileName"].ToString());
            var directories = Rows(msi, "Directory").Where(row => row["Directory_Parent"].ToString() == directoryKey).Select(row => row["DefaultDir"].ToString().Split(':')[0]);
            return files.Concat(directories).Select(name => name.Split('|')[0]);
        }

        private static IEnumerable<MsiRow> Rows(Msi msi, string tableName)
        {
            var table = msi.Tables[tableName];
            return table == null ? Enumerable.Empty<MsiRow>() : table.Rows;
        }
    }
}
