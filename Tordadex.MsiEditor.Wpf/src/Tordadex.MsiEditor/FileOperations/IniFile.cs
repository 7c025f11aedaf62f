using System;
using System.Collections.Generic;
using System.IO;

namespace Tordadex.MsiEditor.FileOperations
{
    /// <summary>
    /// An INI file of an import whose lines go to the IniFile table: one entry for each key of
    /// each section, written to the file FileName in the directory DirProperty.
    /// </summary>
    public class IniFile
    {
        public IniFile(string fullPath, string dirProperty)
        {
            FullPath = fullPath;
            DirProperty = dirProperty;
            Entries = Parse(fullPath) ?? new List<Tuple<string, string, string>>();
        }

        public string FullPath { get; private set; }

        public string DirProperty { get; set; }

        public string FileName
        {
            get { return Path.GetFileName(FullPath); }
        }

        /// <summary>
        /// Section, key and value of each key line, in the file's order.
        /// </summary>
        public List<Tuple<string, string, string>> Entries { get; private set; }

        /// <summary>
        /// The entries of the file; null when it is no INI file: a line that is not empty, a
        /// comment (";" or "#"), a [section] or key=value in a section, or no key at all.
        /// </summary>
        public static List<Tuple<string, string, string>> Parse(string path)
        {
            var entries = new List<Tuple<string, string, string>>();
            string section = null;
            foreach (var rawLine in File.ReadAllLines(path))
            {
                string line = rawLine.Trim();
                int equals = line.IndexOf('=');
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                {
                    continue;
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (section != null && equals > 0)
                {
                    entries.Add(Tuple.Create(section, line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim()));
                }
                else
                {
                    return null;
                }
            }

            return entries.Count == 0 ? null : entries;
        }
    }
}
