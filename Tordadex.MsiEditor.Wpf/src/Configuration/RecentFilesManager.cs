/*
 * Keeps a most-recent-first list of opened files and mirrors it to an XML file at PersisterPath.
 * The constructor loads any existing file, skipping entries whose path is already listed. Each
 * save, transform update or removal changes the in-memory list and then rewrites the whole file.
 * The list is exposed directly as an ObservableCollection, so bound UI sees every insert, move and
 * removal. Read and write failures are logged rather than thrown.
 */
using Tordadex.Common.Logging;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System;
using System.Linq;

namespace Tordadex.MsiEditor.Wpf.Configuration
{
    class RecentFilesManager
    {
        ObservableCollection<RecentFile> filesList = new ObservableCollection<RecentFile>();

        public RecentFilesManager(string persisterPath)
        {
            PersisterPath = persisterPath;
            LoadRecentList();
        }

        public string PersisterPath { get; private set; }

        public ObservableCollection<RecentFile> RecentFiles { get { return filesList; } }

        public void SaveRecentFile(string path)
        {
            // Matching ignores case, so "C:\A.msi" finds an entry stored as "c:\a.msi". Entries
            // with a null FilePath are skipped.
            RecentFile   recent = filesList.FirstOrDefault(x => x.FilePath != null && x.FilePath.ToLower() == path.ToLower());
            if(recent == null)
            {
                filesList.Insert(0, new RecentFile(path));
                // Inserting an eleventh entry drops the one at the end, which is the oldest.
                if (filesList.Count > 10)
                    filesList.Remove(filesList.Last());
            }
            else
            {
                // A known path moves to the front instead of being added twice, and its counter
                // goes up.
                filesList.Move(filesList.IndexOf(recent), 0);
                recent.ExecutionCalculator++;
            }
            SerializeRecentFiles();
        }

        public void LoadRecentList()
        {
            if (!File.Exists(PersisterPath))
                return;

            using (XmlTextReader reader = new XmlTextReader(PersisterPath))
            {
                // DTDs are rejected and no resolver is set, so the reader does not fetch any
                // external resource while parsing.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<RecentFile>));
                    ObservableCollection<RecentFile> list = (ObservableCollection<RecentFile>)serializer.Deserialize(reader);
                    foreach(RecentFile deserFile in list)
                    {
                        // Unlike SaveRecentFile, this comparison is exact and case-sensitive.
                        if(filesList.FirstOrDefault( x => x.FilePath == deserFile.FilePath)== null) 
                            filesList.Add(deserFile);
                    }
                    
                }  
                catch (Exception ex)
                {
                    // On malformed XML the list keeps whatever it already held.
                    Logger.Log(LogLevel.Error, ex, "Error during deserializing recent cubs file.");
                }
            }
        }

        public RecentFile GetByMenuName(string menuname)
        {
            // Substring match on MenuName, which falls back to FilePath; the first hit wins, and
            // null is returned when nothing matches.
            return filesList.FirstOrDefault(x => x.MenuName.Contains(menuname));
        }
        public void SaveRecentFileMst(string path, string mstPath)
        {

            // Also a substring match: passing "setup.msi" updates the first entry whose path
            // contains it, such as "C:\x\setup.msi". The file is rewritten even when nothing
            // matched.
            RecentFile recent = filesList.FirstOrDefault(x => x.FilePath !=null && x.FilePath.Contains(path));
            if (recent != null)
                recent.FileTransform = mstPath;

            SerializeRecentFiles();
        }

        public void RemoveRecentFile(string path)
        {
            // An exact path match is required; the file is rewritten whether or not an entry was
            // removed.
            if (filesList.FirstOrDefault(x => x.FilePath == path) != null)
                filesList.Remove(filesList.FirstOrDefault(x => x.FilePath == path));
            SerializeRecentFiles();
        }

        private void SerializeRecentFiles()
        {
            // The parent folder is created when the file does not exist yet, so the first save can
            // succeed.
            if (!File.Exists(PersisterPath))
                Directory.CreateDirectory(Directory.GetParent(PersisterPath).FullName);

            XmlWriter writer = null;
            try
            {
                writer = new XmlTextWriter(PersisterPath, System.Text.Encoding.UTF8);
                XmlSerializer serializer = new XmlSerializer(typeof(ObservableCollection<RecentFile>));
                serializer.Serialize(writer, filesList);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "Error during recent files serialization");
            }
            finally
            {
                // Closing in finally releases the file handle even when serialization throws.
                if (writer != null)
                    writer.Close();
            }
        }
    }
}
