using System.Linq;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Lookup.LookupMaps.Tree;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.ViewModels.Trees;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Tree
{
    /// <summary>
    /// A folder of the Files tab's tree (a DirectoryTreeItem of the directory map). Giving it an
    /// EditedName renames the folder: the DefaultDir of its Directory row takes the new long name
    /// through the history.
    /// </summary>
    public class UIDirectoryTreeItem : UITreeItemBase
    {
        private bool isInEdit;

        private bool isCancelEdit;

        private bool hasFiles;

        public UIDirectoryTreeItem(IUITreeItem parent, DirectoryTreeItem directory)
            : base(parent)
        {
            UpdateTreeItem(directory);
        }

        public bool IsSystemFolder
        {
            get { return ((DirectoryTreeItem)CurrentItem).IsSystemFolder; }
        }

        public bool IsInEdit
        {
            get
            {
                return isInEdit;
            }

            set
            {
                isInEdit = value;
                OnPropertyChanged("IsInEdit");
            }
        }

        public bool IsCancelEdit
        {
            get
            {
                return isCancelEdit;
            }

            set
            {
                isCancelEdit = value;
                OnPropertyChanged("IsCancelEdit");
            }
        }

        /// <summary>
        /// Whether the folder or one below it holds a file or INI file of the package.
        /// </summary>
        public bool HasFiles
        {
            get
            {
                return hasFiles;
            }

            set
            {
                hasFiles = value;
                OnPropertyChanged("HasFiles");
            }
        }

        public string EditedName
        {
            get
            {
                return Name;
            }

            set
            {
                var row = ((DirectoryTreeItem)CurrentItem).IdList.Select(item => item.CurrentMsiRow)
                                                          .FirstOrDefault(directory => directory["DefaultDir"].ToString().Split(':')[0].Split('|').Last() != ".");
                if (IsCancelEdit || IsSystemFolder || string.IsNullOrEmpty(value) || value == Name || row == null)
                {
                    return;
                }

                string defaultDir = row["DefaultDir"].ToString();
                int source = defaultDir.IndexOf(':');
                var operation = new EditCellOperation(row, row.Table.Columns["DefaultDir"], defaultDir, Tordadex.MsiEditor.Helpers.Helper.GetComplexFileName(value, null) + (source < 0 ? string.Empty : defaultDir.Substring(source)));
                row.Table.UndoRedoHistory.Do(operation);
                operation.Do();
            }
        }

        protected override IUITreeItem CreateChild(ITreeItem treeItem)
        {
            return new UIDirectoryTreeItem(this, (DirectoryTreeItem)treeItem);
        }
    }
}
