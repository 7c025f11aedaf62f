using System;
using System.IO;

namespace Tordadex.MsiEditor
{
    public partial class Msi
    {
        /// <summary>
        /// The package file the model works on, with every change made so far written to it.
        /// </summary>
        public string WorkMsiFilePath
        {
            get
            {
                Database.Commit();
                return workFilePath;
            }
        }

        /// <summary>
        /// A new writable copy of the package as it stands, in the document's temporary folder.
        /// </summary>
        public string CopyWorkFile()
        {
            string copy = Path.Combine(Directory.CreateDirectory(Path.Combine(tempFolder, "Copies", Guid.NewGuid().ToString("N"))).FullName, Path.GetFileName(workFilePath));
            File.Copy(WorkMsiFilePath, copy);
            return copy;
        }

        /// <summary>
        /// Makes the model work on a package that another program changed: the file is copied
        /// over the package the model works on, and the tables are read again.
        /// </summary>
        public void ReplaceWorkFile(string filePath)
        {
            Database.Dispose();
            File.Copy(filePath, workFilePath, true);
            Database = new MsiDatabase(workFilePath, tempFolder);
            IsChanged = true;
            NeedReloadMsi();
            UndoRedoHistory.ReloadHistory(Tables);
        }
    }
}
