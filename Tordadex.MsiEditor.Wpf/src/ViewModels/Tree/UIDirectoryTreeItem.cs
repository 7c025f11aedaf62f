using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Lookup.LookupMaps.Tree;
using Tordadex.MsiEditor.Wpf.ViewModels.Trees;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Tree
{
    /// <summary>
    /// A folder of the Files tab's tree (a DirectoryTreeItem of the directory map). Giving it an
    /// EditedName renames the folder, unless the edit was given up (IsCancelEdit).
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
                if (!IsCancelEdit)
                {
                    ((DirectoryTreeItem)CurrentItem).EditedName = value;
                }
            }
        }

        protected override IUITreeItem CreateChild(ITreeItem treeItem)
        {
            return new UIDirectoryTreeItem(this, (DirectoryTreeItem)treeItem);
        }
    }
}
