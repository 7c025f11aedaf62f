/*
 * Backs a dialog where the user picks a file or folder from the package's target tree and gets
 * back the matching MSI row. The tree view model is built lazily from the package. Both commands
 * receive the dialog window as their parameter and close it with a true DialogResult after storing
 * the chosen row in SelectedItem. The double-click command accepts only file items.
 */
using System.Windows;
using System.Windows.Input;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.ViewModels.Tree;

namespace  Tordadex.MsiEditor.Wpf.ViewModels
{
    public class SelectFileOrFolderDialogViewModel : ViewModelBase
    {
        #region Fields

        private readonly Msi currentMsi;
        private bool isHideEmptyDirectories;
        private ICommand selectItemCommand;
        private ICommand selectItemDoubleClickCommand;
        private TargetTreeViewModel targetTreeViewModel;
        private UITargetTreeItem selectedTagetTreeItem;

        #endregion

        #region Constructor
        
            public SelectFileOrFolderDialogViewModel(Msi msi)
            {
                currentMsi = msi;
            }
        
        #endregion

        #region Properties

        public Msi Msi { get { return currentMsi; } }

        public UITargetTreeItem SelectedTagetTreeItem
        {
            get { return selectedTagetTreeItem; }
            set
            {
                selectedTagetTreeItem = value;
                OnPropertyChanged("SelectedTagetTreeItem");
            }
        }

        public MsiRow SelectedItem { get; private set; }
        /// <summary>
        /// The tree is built on first access from the package passed to the constructor, then
        /// reused.
        /// </summary>
        public TargetTreeViewModel TargetTreeViewModel { get { return targetTreeViewModel ?? (targetTreeViewModel = new TargetTreeViewModel(Msi)); } }

        public bool IsHideEmptyDirectories
        {
            get { return isHideEmptyDirectories; }
            set
            {
                isHideEmptyDirectories = value;
                OnPropertyChanged("IsHideEmptyDirectories");
            }
        }

        public ICommand SelectItemCommand
        {
            get
            {
                // Both commands can execute only while a tree item is selected, which keeps the
                // handlers from dereferencing a null selection.
                return selectItemCommand ?? (selectItemCommand = new Command(SelectItem, o => SelectedTagetTreeItem != null));
            }
        }

        public ICommand SelectItemDoubleClickCommand
        {
            get
            {
                return selectItemDoubleClickCommand ?? (selectItemDoubleClickCommand = new Command(SelectItemDoubleClick, o => SelectedTagetTreeItem != null));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The parameter must be the dialog window; any other value leaves the dialog open and
        /// SelectedItem unchanged. Any item type, file or folder, is accepted here.
        /// </summary>
        private void SelectItem(object param)
        {
            var window = param as Window;
            if (window != null)
            {
                window.DialogResult = true;
                SelectedItem = SelectedTagetTreeItem.GetMapItem();
                window.Close();
            }
        }

        private void SelectItemDoubleClick(object param)
        {
            var window = param as Window;
            // Double-clicking a folder or other non-file item does nothing here, so only files can
            // be chosen this way.
            if (window != null && SelectedTagetTreeItem.TargetTreeItemType == TargetTreeItemType.File)
            {
                window.DialogResult = true;
                SelectedItem = SelectedTagetTreeItem.GetMapItem();
                window.Close();
            }
        }
        #endregion

    }
}
