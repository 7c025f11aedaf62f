/*
 * Keeps a most-recently-used list of at most ten file paths, newest first, and persists it as XML.
 * The constructor loads any saved list. Each SaveRecentFile, RemoveRecentFile or ClearRecentfiles
 * call changes the observable list first and then rewrites the whole file. Load and save failures
 * are logged and never thrown, so an unreadable or unwritable file leaves the list as it was in
 * memory.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Tordadex.Common.Logging;
using LogLevel = Tordadex.Common.Logging.LogLevel;

namespace Tordadex.MsiEditor.Wpf.Configuration
{
    /// <summary>
    /// Base class for recent file item.
    ///
    /// Comes with a parameterless constructor for compatibility
    /// with the XML serializer.
    /// </summary>
    public abstract class RecentFileBase
    {
        public string FilePath { get; set; }

        /// <summary>
        /// Counts how often an already listed path was saved again; a new entry starts at zero.
        /// </summary>
        public int ExecutionCalculator { get; set; }
    }

    public class RecentCubFile : RecentFileBase
    {
    }

    /// <summary>
    /// Class that holds recently used files and persists them
    /// to the specified XML file.
    /// </summary>
    /// <typeparam name="TRecentFile">Type for recent file class.</typeparam>
    internal class RecentFilesManager<TRecentFile> where TRecentFile : RecentFileBase, new()
    {
        private readonly ObservableCollection<TRecentFile> filesList = new ObservableCollection<TRecentFile>();

        /// <summary>
        /// Initializes a new instance of the <see cref="RecentFilesManager{TRecentFile}"/> class.
        /// </summary>
        /// <param name="persisterPath">Path to persist recently used files to.</param>
        public RecentFilesManager(string persisterPath)
        {
            PersisterPath = persisterPath;
            LoadRecentList();
        }

        public string PersisterPath { get; private set; }
        public ObservableCollection<TRecentFile> RecentFiles => filesList;

        /// <summary>
        /// Stores loaded file in the recently used queue/storage.
        /// </summary>
        /// <param name="filePath">Full path to loaded file.</param>
        public void SaveRecentFile(string filePath)
        {
            // Matching ignores case here, so saving c:\a.msi after C:\A.msi reuses the existing
            // entry.
            TRecentFile existedRecentFile = filesList.FirstOrDefault(x => x.FilePath != null && String.Equals(x.FilePath, filePath, StringComparison.CurrentCultureIgnoreCase));
            if (existedRecentFile == null)
            {
                // Worked example: with ten entries, the new path goes to index 0, the count
                // reaches 11, and the oldest entry at the end is dropped, leaving ten.
                filesList.Insert(0, new TRecentFile { FilePath = filePath });
                if (filesList.Count > 10)
                    filesList.Remove(filesList.Last());
            }
            else
            {
                // An existing entry moves to the front, shifting the entries that were above it
                // down by one, and its counter grows by one.
                filesList.Move(filesList.IndexOf(existedRecentFile), 0);
                existedRecentFile.ExecutionCalculator += 1;
            }

            SerializeRecentFiles();
        }

        public void ClearRecentfiles()
        {
            filesList.Clear();
            SerializeRecentFiles();
        }

        public void LoadRecentList()
        {
            // With no saved file, the list stays as it is.
            if (!File.Exists(PersisterPath))
                return;

            var textReader = new XmlTextReader(PersisterPath);
            // A document containing a DTD makes the reader throw, and the catch below logs it.
            textReader.DtdProcessing = DtdProcessing.Prohibit;
            try
            {
                var deserializer = new XmlSerializer(typeof(ObservableCollection<TRecentFile>));
                var deserFilesList = (ObservableCollection<TRecentFile>)deserializer.Deserialize(textReader);
                // Merges rather than replaces: entries whose path already appears in the list
                // (exact, case-sensitive match) and entries with an empty path are skipped.
                foreach (TRecentFile deserFile in deserFilesList.Where(deserFile => filesList.FirstOrDefault(x => x.FilePath == deserFile.FilePath) == null).Where(item => !item.FilePath.Equals(string.Empty)))
                    filesList.Add(deserFile);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "Error during deserializing recent cubs file.");
            }
            finally
            {
                textReader.Close();
            }
        }

        public void RemoveRecentFile(string path)
        {
            // Removal uses an exact, case-sensitive path match, and the file is rewritten even
            // when nothing was removed.
            if (filesList.FirstOrDefault(x => x.FilePath == path) != null)
            {
                TRecentFile fileForRemove = filesList.FirstOrDefault(x => x.FilePath == path);
                filesList.Remove(fileForRemove);
            }
            SerializeRecentFiles();
        }

        private void SerializeRecentFiles()
        {
            // The parent directory is created before the first write so that XmlTextWriter can
            // create the file.
            if (!File.Exists(PersisterPath))
                Directory.CreateDirectory(Directory.GetParent(PersisterPath).FullName);

            XmlWriter xmlWriter = null;
            try
            {
                // XmlTextWriter overwrites any existing file with the full current list.
                xmlWriter = new XmlTextWriter(PersisterPath, System.Text.Encoding.UTF8);
                var serializer = new XmlSerializer(typeof(ObservableCollection<TRecentFile>));
                serializer.Serialize(xmlWriter, filesList);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "Error during recent files serialization");
            }
            finally
            {
                if (xmlWriter != null)
                    xmlWriter.Close();
            }
        }
    }
}
