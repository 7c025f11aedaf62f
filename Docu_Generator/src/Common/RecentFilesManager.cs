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

        private const string ListName = "RecentFiles.txt";

        /// <summary>
        /// Puts the path at the top of the list; an earlier entry of the same file is dropped.
        /// </summary>
        public static void Add(string path)
        {
            Add(ListName, path);
        }

        public static List<string> GetRecentFiles()
        {
            return GetRecentFiles(ListName);
        }

        /// <summary>
        /// Puts the path at the top of the named list in StorageManager.DataFolder.
        /// </summary>
        internal static void Add(string listName, string path)
        {
            var files = GetRecentFiles(listName);
            files.RemoveAll(file => string.Equals(file, path, StringComparison.OrdinalIgnoreCase));
            files.Insert(0, path);
            Directory.CreateDirectory(StorageManager.DataFolder);
            File.WriteAllLines(Path.Combine(StorageManager.DataFolder, listName), files.Take(MaxCount));
        }

        internal static List<string> GetRecentFiles(string listName)
        {
            var filePath = Path.Combine(StorageManager.DataFolder, listName);
            return File.Exists(filePath) ? File.ReadAllLines(filePath).Where(line => line.Length > 0).ToList() : new List<string>();
        }
    }
}
