/*
 * Holds one recent-file entry: a path, an optional menu label, an optional transform path and a
 * reopen counter.
 */
namespace Tordadex.MsiEditor.Wpf.Configuration
{
    public class RecentFile
    {
        private string menuName = null;
        private string fileTransform = null;

        public RecentFile()
        { }

        public RecentFile(string path)
        {
            FilePath = path;
        }

        public RecentFile(string path, string menutext) : this(path)
        {
            MenuName = menutext;
        }

        public string FilePath { get; set; }

        public string MenuName
        {
            get
            {
                // A null or empty label falls back to FilePath, so the menu always shows the path
                // when no label was given.
                if (!string.IsNullOrEmpty(menuName ))
                    return menuName;
                else
                    return FilePath;
            }
            set
            {
                menuName = value;
            }
        }

        public string FileTransform { get => fileTransform; set => fileTransform = value; }
        /// <summary>
        /// RecentFilesManager increments this each time an already-listed path is saved again.
        /// </summary>
        public int ExecutionCalculator { get; set; }
    }
}
