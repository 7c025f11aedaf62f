/*
 * View model for a tab that edits an MSI's directory tree and shows the files in the chosen
 * directory. Selecting a tree node, or any update of the lookup maps, recomputes the File and
 * IniFile ids shown by setting SelectedItemIDs on the shared custom file table. Directory commands
 * build new Directory table rows and wrap them in undo/redo operations. Each operation is recorded
 * in the table's history and then executed. The new node is then found in the tree by its
 * backslash path, selected and, unless it is a system folder, put into inline edit. Several
 * can-execute checks need the lookup helper loaded, the MSI writable and, for most, the main
 * window not busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Lookup.LookupMaps.Tree;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.ViewModels.Tree;
using Tordadex.MsiEditor.Wpf.ViewModels.Trees;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles;
using Tordadex.MsiEditor.Wpf.Views.Wizard;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Tabs
{
    public class FilesTabViewModel : ViewModelBase
    {
        private readonly Msi currentMsi;

        /// <summary>
        /// A new Command is built on every get, bound to the main window's current view at the time
        /// of the get, unlike the cached directory commands below.
        /// </summary>
        public ICommand GoToTableCommand
        {
            get
            {
                return new Command(GeneralConfig.MainWindowViewModel.CurrentView.GoToTable);
            }
        }
        
        public DirectoryTreeViewModel DirectoryTreeViewModel
        {
            get { return directoryTreeViewModel; }
        }

        

        public ICommand AddFilesCommand
        {
            get { return new Command(ImportFiles, o => CanImportFiles()); }
        }

        private bool CanImportFiles()
        {
            return Msi.LookupHelper != null
                   && Msi.LookupHelper.IsLoaded
                   && !Msi.IsReadOnlyMode
                   && !GeneralConfig.MainWindowViewModel.IsBusy;
            
        }

        /// <summary>
        /// Passes the selected node's directory id, or an empty string when nothing is selected;
        /// the cast assumes the node's CurrentItem is a DirectoryTreeItem. ShowDialog blocks until
        /// the wizard window closes.
        /// </summary>
        private void ImportFiles(object o)
        {
            var id = SelectedDirectoryInTree != null ? ((DirectoryTreeItem)SelectedDirectoryInTree.CurrentItem).DirectoryId : string.Empty;

            var importFilesWizard = new ImportFilesWizard(Msi, id, string.Empty, string.Empty);
            var window = new WizardWindow { Owner = GeneralConfig.MainWindow, DataContext = importFilesWizard };
            window.ShowDialog();
        }

        /// <summary>
        /// AddStandardFolder and CreateDirectory turn this off before adding rows; the setter
        /// raises PropertyChanged even when the value is unchanged.
        /// </summary>
        private bool isHideEmptyDirectories;

        public bool IsHideEmptyDirectories
        {
            get
            {
                return this.isHideEmptyDirectories;
            }
            set
            {
                this.isHideEmptyDirectories = value;
                this.OnPropertyChanged("IsHideEmptyDirectories");
            }
        }

        /// <summary>
        /// LookupsUpdated gets two handlers: one rebuilds the standard folder list and the file
        /// filter, the other only notifies bindings of FileSystemCustomTable. The lambda handlers
        /// are anonymous, so this instance cannot remove them later.
        /// </summary>
        public FilesTabViewModel(Msi msi)
        {
            this.currentMsi = msi;

            this.directoryTreeViewModel = new DirectoryTreeViewModel(this.Msi);
            this.FilteredFileTableViewModel = new MsiTableViewModel { Table = msi.FileSystemCustomTable };

            this.Msi.LookupMaps.LookupsUpdated += this.OnDirectoryMapsUpdated;

            this.Msi.OnCompletelyLoaded += (sender, args) => this.OnPropertyChanged("FileSystemCustomTable");
            this.Msi.LookupMaps.LookupsUpdated += (sender, args) => this.OnPropertyChanged("FileSystemCustomTable");
        }

        public Msi Msi
        {
            get
            {
                return this.currentMsi;
            }
        }

        /// <summary>
        /// Command fields are filled lazily on first get and then reused.
        /// </summary>
        private ICommand createDirectoryCommand;
        private ICommand removeDirectoryCommand;
        private ICommand cancelRenameDirectoryCommand;
        private ICommand addStandardFolderCommand;

        /// <summary>
        /// Standard root directories not yet present in the MSI, sorted by id; null until the first
        /// lookup update arrives.
        /// </summary>
        private IEnumerable<RootDirectory> standartFolderList;

        public MsiCustomFileTable FileSystemCustomTable
        {
            get
            {
                return this.Msi.FileSystemCustomTable;
            }
        }

        /// <summary>
        /// Get and Set SelectedDirectoryInTree
        /// </summary>
        private UIDirectoryTreeItem selectedDirectoryInTree;

        /// <summary>
        /// A same-reference assignment is ignored. Setting null skips FilterFiles, so the previous
        /// SelectedItemIDs stay in place, but both notifications are still raised.
        /// </summary>
        public UIDirectoryTreeItem SelectedDirectoryInTree
        {
            get { return this.selectedDirectoryInTree; }
            set
            {
                if (this.selectedDirectoryInTree == value)
                {
                    return;
                }

                this.selectedDirectoryInTree = value;

                if (this.FileSystemCustomTable != null && this.selectedDirectoryInTree != null)
                {
                    FilterFiles();
                }
                this.OnPropertyChanged("SelectedDirectoryInTree");
                this.OnPropertyChanged("FileSystemCustomTable");
            }
        }

        /// <summary>
        /// Wraps the FileSystemCustomTable that exists at construction time.
        /// </summary>
        public MsiTableViewModel FilteredFileTableViewModel { get; set; }

        public ICommand AddStandardFolderCommand
        {
            get
            {
                return this.addStandardFolderCommand ??
                       (this.addStandardFolderCommand = new Command(AddStandardFolder, canExecute => CanUseAddStandardFolder()));
            }
        }

        public ICommand CreateDirectoryCommand
        {
            get
            {
                return this.createDirectoryCommand ?? (this.createDirectoryCommand = new Command(CreateDirectory, canExecute => CanEditDirectoryInTree()));
            }
        }

        public ICommand RemoveDirectoryCommand
        {
            get
            {
                return this.removeDirectoryCommand ?? (this.removeDirectoryCommand = new Command(RemoveDirectory, canExecute => CanRemoveDirectoryInTree()));
            }
        }

        public ICommand RenameDirectoryCommand
        {
            get
            {
                return this.renameDirectoryCommand ?? (this.renameDirectoryCommand = new Command(RenameDirectory, canExecute => CanRenameDirectory()));
            }
        }
        /// <summary>
        /// Rename and cancel share the same can-execute check.
        /// </summary>
        public ICommand CancelRenameDirectoryCommand
        {
            get
            {
                return this.cancelRenameDirectoryCommand ?? (this.cancelRenameDirectoryCommand = new Command(CancelRenameDirectory, canExecute => CanRenameDirectory()));
            }
        }

        #region Commands

        /// <summary>
        /// The parameter is expected to be a RootDirectory. Its row and the rows of any ancestors
        /// missing from the MSI go into one GroupOperation, so a single undo removes them all. The
        /// new node is then located through DirectoryMap, which must already contain the id once
        /// op.Do has run.
        /// </summary>
        private void AddStandardFolder(object param)
        {
            if (IsHideEmptyDirectories)
            {
                IsHideEmptyDirectories = false;
            }

            var dirItem = param as RootDirectory;
            var dirTable = Msi.Tables["Directory"];
            var opList = new List<BaseUndoRedo>();
            var detailOpList = new List<string>();
            AddStandardDirectoryToTable(dirItem, opList, detailOpList, dirTable);
            var op = new GroupOperation(opList, Msi, "Create Directory row '" + dirItem.DirecotryId + "'. Suboperations:", "Directory", detailOpList, null);

            // The operation is recorded in the table history first and then executed, the same
            // order CreateDirectory uses.
            dirTable.UndoRedoHistory.Do(op);
            op.Do();

            var newDirFullInTreePath = this.Msi.LookupMaps.DirectoryMap[dirItem.DirecotryId].FullTreePath;
            SelectCreatedDirectory(newDirFullInTreePath);
        }

        /// <summary>
        /// Adds a child of the clicked node with a unique id and a name unique among its siblings,
        /// then selects it for inline rename.
        /// </summary>
        private void CreateDirectory(object param)
        {
            var dirItem = param as UIDirectoryTreeItem;
            if (dirItem == null)
            {
                return;
            }

            var dirTable = Msi.Tables[Lookup.MsiStandartTables.MsiStandardTables.Directory.ToString()];
            if (dirTable == null)
            {
                return;
            }

            if (IsHideEmptyDirectories)
            {
                IsHideEmptyDirectories = false;
            }

            var newDirFullInTreePath = dirItem.FullPathInTree;

            var row = dirTable.NewRow();

            var newDirId = "NewDirectory";
            var fixLength = newDirId.Length;
            int id = 0;

            // Finds the first free id. The base is cut back to fixLength before appending the
            // counter, so the ids tried are NewDirectory, NewDirectory1, NewDirectory2, and never
            // NewDirectory12. Uniqueness is checked across the whole DirectoryMap.
            while (Msi.LookupMaps.DirectoryMap.Keys.FirstOrDefault(el => string.Equals(el, newDirId)) != null)
            {
                id++;
                newDirId = newDirId.Substring(0, fixLength) + id;
            }

            row["Directory"] = newDirId;
            row["Directory_Parent"] = ((DirectoryTreeItem)dirItem.CurrentItem).DirectoryId;

            string newDirName = "New Directory";
            fixLength = newDirName.Length;
            id = 0;
            // The same counter scheme applied to the display name, for example "New Directory",
            // then "New Directory1". Uniqueness is checked only among this node's direct children,
            // not across the MSI.
            while (dirItem.Children != null && dirItem.Children.FirstOrDefault((IUITreeItem el) => string.Equals(el.Name, newDirName)) != null)
            {
                id++;
                newDirName = newDirName.Substring(0, fixLength) + id;
            }

            newDirFullInTreePath = newDirFullInTreePath + "\\" + newDirName;
            row["DefaultDir"] = Tordadex.MsiEditor.Helpers.Helper.GetComplexFileName(newDirName, null);

            var op = new AddRowOperation(row);

            dirTable.UndoRedoHistory.Do(op);
            op.Do();
            // Expands the parent so the new child can be reached. When the node still has no
            // children list, nothing is selected.
            dirItem.IsExpanded = true;
            if (dirItem.Children == null)
            {
                return;
            }

            SelectCreatedDirectory(newDirFullInTreePath);
        }

        /// <summary>
        /// Splits the path on backslashes and searches the tree from the root. When no directory
        /// item matches, nothing happens. System folders are selected but not put into edit.
        /// </summary>
        private void SelectCreatedDirectory(string itemPath)
        {
            var list = itemPath.Split('\\').ToList();
            var newDirUIItem = UITreeItemBase.FindTreeItem(this.DirectoryTreeViewModel.DirectoryTree, list, false);
            var newDirUIItemDir = newDirUIItem as UIDirectoryTreeItem;
            if (newDirUIItemDir != null)
            {
                newDirUIItemDir.IsSelected = true;
                if (!newDirUIItemDir.IsSystemFolder)
                {
                    newDirUIItemDir.IsInEdit = true;
                }
            }
        }

        /// <summary>
        /// May be raised off the UI thread, so the list rebuild and refiltering are marshalled to
        /// the UI dispatcher. Returns early while the directory tree is not built.
        /// </summary>
        private void OnDirectoryMapsUpdated(object sender, EventArgs e)
        {
            if (this.Msi == null || this.Msi.LookupMaps.DirectoryMap.DirectoryTree == null)
            {
                return;
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() => { StandartFolderList = Msi.LookupConfig.RootDirectories.Where(el => !el.IsExistInCurrentMsi).OrderBy(x => x.DirecotryId); FilterFiles(); });
        }

        /// <summary>
        /// The file table shows the files (File and IniFile rows) of every directory id linked to
        /// the chosen tree node, not just one directory id.
        /// </summary>
        private void FilterFiles()
        {
            if (this.selectedDirectoryInTree == null)
            {
                return;
            }

            // A tree node can stand for several directory ids. All their MapItemIds go into one
            // set, and every File or IniFile whose directory is in that set is shown. For example,
            // a node linked to ids A and B shows files from both. Files with no DirectoryMapItem
            // never appear.
            var directories = new HashSet<string>(((DirectoryTreeItem)this.selectedDirectoryInTree.CurrentItem).IdList.Select(id => id.MapItemId));
            var maps = this.Msi.LookupMaps;
            this.FileSystemCustomTable.SelectedItemIDs = new HashSet<string>(maps.FileMap.Values.Concat(maps.IniFileMap.Values)
                .Where(file => file.DirectoryMapItem != null && directories.Contains(file.DirectoryMapItem.MapItemId)).Select(file => file.MapItemId));
        }

        /// <summary>
        /// Enabled only when at least one configured standard folder is missing from the MSI.
        /// </summary>
        private bool CanUseAddStandardFolder()
        {
            return StandartFolderList != null && StandartFolderList.Any();
        }

        /// <summary>
        /// Builds on CanEditDirectoryInTree and adds a non-system selection and a main window that
        /// is not busy.
        /// </summary>
        private bool CanRemoveDirectoryInTree()
        {
            return CanEditDirectoryInTree() && SelectedDirectoryInTree != null && !SelectedDirectoryInTree.IsSystemFolder && !GeneralConfig.MainWindowViewModel.IsBusy;
        }

        /// <summary>
        /// Deletes every map item linked to the node through Helper.AsyncBusyAction, with no extra
        /// callbacks.
        /// </summary>
        private void RemoveDirectory(object param)
        {
            var dirItem = param as UIDirectoryTreeItem;
            if (dirItem == null)
            {
                return;
            }

            Helper.AsyncBusyAction(((DirectoryTreeItem)dirItem.CurrentItem).DeleteLinkedMapItems, null, null);
        }

        /// <summary>
        /// Needs a non-empty directory tree besides a loaded, writable MSI.
        /// </summary>
        private bool CanEditDirectoryInTree()
        {
            return this.DirectoryTreeViewModel.DirectoryTree != null
                && this.DirectoryTreeViewModel.DirectoryTree.Count > 0
                && this.CanCreateSubItemInTree();
        }

        private bool CanCreateSubItemInTree()
        {
            return Msi.LookupHelper != null && Msi.LookupHelper.IsLoaded && !Msi.IsReadOnlyMode;
        }

        #endregion
        
        #region Members

        /// <summary>
        /// Get and Set StandartFolderList
        /// </summary>
        public IEnumerable<RootDirectory> StandartFolderList
        {
            get { return this.standartFolderList; }
            set
            {
                this.standartFolderList = value;
                this.OnPropertyChanged("StandartFolderList");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Appends rows parents-first. When the parent's target path is not in DirectoryMap, the
        /// matching configured root directory is added by a recursive call before this row is
        /// added, and its raw id becomes Directory_Parent. Example: folder X with parent P absent
        /// from the MSI yields operations P then X. Recursion stops when no configured root
        /// matches, because of the null check above.
        /// </summary>
        private void AddStandardDirectoryToTable(RootDirectory directory, List<BaseUndoRedo> operationList, List<string> detailList, MsiTable dirTable)
        {
            if (directory == null)
            {
                return;
            }

            var row = dirTable.NewRow();

            row["Directory"] = directory.DirecotryId;
            row["DefaultDir"] = directory.DefaultDir;

            // The parent is matched by comparing FullTargetPath with DirectoryParent. The
            // recursive lookup below compares DirecotryId with the same value instead.
            var parentItem = this.Msi.LookupMaps.DirectoryMap.Values.FirstOrDefault(x => x.FullTargetPath == directory.DirectoryParent);
            if (parentItem == null)
            {
                AddStandardDirectoryToTable(
                    this.Msi.LookupConfig.RootDirectories.FirstOrDefault(el => el.DirecotryId == directory.DirectoryParent),
                    operationList,
                    detailList,
                    dirTable);
                row["Directory_Parent"] = directory.DirectoryParent;
            }
            else
            {
                row["Directory_Parent"] = parentItem.MapItemId;
            }

            var addDOp = new AddRowOperation(row);

            operationList.Add(addDOp);
            detailList.Add(string.Format("Create Directory: {0}", directory.DirecotryId));
        }

        #endregion
        
        /// <summary>
        /// Lets other code refresh bindings to FileSystemCustomTable; any exception thrown by
        /// listeners is discarded.
        /// </summary>
        public void UpdateCustomFilesTable()
        {
            try
            {
                OnPropertyChanged("FileSystemCustomTable");
            }
            catch
            {
            }
        }

        private bool CanRenameDirectory()
        {
            return Msi.LookupHelper != null
                   && Msi.LookupHelper.IsLoaded
                   && !Msi.IsReadOnlyMode
                   && !GeneralConfig.MainWindowViewModel.IsBusy;
            
        }

        /// <summary>
        /// System folders cannot be renamed. IsCancelEdit is cleared so an earlier cancel does not
        /// affect this edit.
        /// </summary>
        private void RenameDirectory(object param)
        {
            var dirItem = param as UIDirectoryTreeItem;
            if (dirItem != null && !dirItem.IsSystemFolder)
            {
                dirItem.IsInEdit = true;
                dirItem.IsCancelEdit = false;
            }
        }

        /// <summary>
        /// The cancel flag is set first, so it is already true when IsInEdit turns false.
        /// </summary>
        private void CancelRenameDirectory(object param)
        {
            var dirItem = param as UIDirectoryTreeItem;
            if (dirItem != null && !dirItem.IsSystemFolder)
            {
                dirItem.IsCancelEdit = true;
                dirItem.IsInEdit = false;
            }
        }
        private ICommand renameDirectoryCommand;

        /// <summary>
        /// Created once in the constructor for this MSI and never replaced.
        /// </summary>
        private readonly DirectoryTreeViewModel directoryTreeViewModel;

    }
}
