using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Docu_Generator.Common
{
    /// <summary>
    /// The scenarios (.dscn) opened last, newest first, one path a line in RecentFiles.txt in
    /// StorageManager.DataFolder.
    /// </summary>
    public static class RecentFilesManager
    {
        private const int MaxCount = 10;

        private static string FilePath
        {
            get { return Path.Combine(StorageManager.DataFolder, "RecentFiles.txt"); }
        }

        /// <summary>
        /// Puts the path at the top of the list; an earlier entry of the same file is dropped.
        /// </summary>
        public static void Add(string path)
        {
            var files = GetRecentFiles();
            files.RemoveAll(file => string.Equals(file, path, StringComparison.OrdinalIgnoreCase));
            files.Insert(0, path);
            Directory.CreateDirectory(StorageManager.DataFolder);
            File.WriteAllLines(FilePath, files.Take(MaxCount));
        }

        public static List<string> GetRecentFiles()
        {
            return File.Exists(FilePath) ? File.ReadAllLines(FilePath).Where(line => line.Length > 0).ToList() : new List<string>();
        }
    }
}
