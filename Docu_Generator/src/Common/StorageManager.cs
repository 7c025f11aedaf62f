using System;
using System.IO;

namespace Docu_Generator.Common
{
    /// <summary>
    /// The program's folders: the user's settings and lists, and the cache that holds the screenshots
    /// of the current recording.
    /// </summary>
    public static class StorageManager
    {
        /// <summary>
        /// The user's folder of the program under the application data folder.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Docu Generator");
            }
        }

        /// <summary>
        /// The folder of the screenshots being recorded.
        /// </summary>
        public static string CacheFolder
        {
            get { return Path.Combine(Path.GetTempPath(), "Docu Generator", "Cache"); }
        }

        /// <summary>
        /// Deletes the screenshots of an earlier recording and leaves the cache folder empty.
        /// </summary>
        public static void ClearCache()
        {
            if (Directory.Exists(CacheFolder))
            {
                Directory.Delete(CacheFolder, true);
            }

            Directory.CreateDirectory(CacheFolder);
        }
    }
}
