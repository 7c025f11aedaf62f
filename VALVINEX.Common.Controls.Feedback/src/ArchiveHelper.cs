using System.IO;
using System.IO.Compression;

namespace VALVINEX.Common.Controls.Feedback
{
    /// <summary>
    /// Packs the collected feedback files into one zip.
    /// </summary>
    public static class ArchiveHelper
    {
        /// <summary>
        /// Writes every file under <paramref name="folder"/>, a folder inside <paramref name="workDir"/>, into
        /// <paramref name="zipPath"/>, replacing an older zip of that name. Entries are named by their path
        /// relative to the work folder, e.g. "20240131-120000/latest.log".
        /// </summary>
        public static void ArchiveFolder(string folder, string zipPath, string workDir)
        {
            var root = Path.GetFullPath(workDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }

            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    var entryName = Path.GetFullPath(file).Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
                    archive.CreateEntryFromFile(file, entryName);
                }
            }
        }
    }
}
