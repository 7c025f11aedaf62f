using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.Notifications;
using Tordadex.MsiEditor.Wpf.ViewModels.MstResolveCollision;
using Tordadex.MsiEditor.Wpf.Views;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// The tables tab: the list of tables (empty ones only when MsiViewModel.ShowEmptyTables,
    /// hidden ones not), the selected table's grid model, and the table tools: add and drop
    /// tables, find and replace, apply a transform, validate with a .cub file.
    /// </summary>
    public class TablesTabViewModel : ViewModelBase
    {
        private readonly Msi msi;

        /// <summary>
        /// Holds the names of hidden tables. Only Reload clears it.
        /// </summary>
        private readonly HashSet<string> hiddenTables = new HashSet<string>();

        private readonly RecentFilesManager<RecentCubFile> recentCubFiles = new RecentFilesManager<RecentCubFile>(Path.Combine(GeneralConfig.UserFolder, "RecentCubFiles.xml"));

        private TableViewModel selectedTable;

        private MsiTableViewModel selectedTableViewModel;

        private FindWindow findWindow;

        private Command hideTableCommand;

        private Command addDropTablesCommand;

        private Command findCommand;

        private Command applyTransformCommand;

        private Command validateCommand;

        public TablesTabViewModel(Msi msi)
        {
            this.msi = msi;
            TableList = new TableListViewModel(this);
            msi.TableListChanged += OnTableListChanged;
            msi.MsiChanged += OnMsiChanged;
        }

        /// <summary>
        /// Raised when a table was added to the package.
        /// </summary>
        public event EventHandler TableAdded;

        public TableListViewModel TableList { get; private set; }

        public TableViewModel SelectedTable
        {
            get
            {
                return selectedTable;
            }

            set
            {
                // Assigning the current selection again is a no-op. The grid model, with its row
                // selection, is kept and nothing is notified.
                if (value == selectedTable)
                {
                    return;
                }

                selectedTable = value;
                // A new grid model is made for every selection. Row selection and IsSkipAdd do not
                // carry over.
                SelectedTableViewModel = value == null ? null : new MsiTableViewModel { Table = value.Table, HideTableCommand = HideTableCommand };
                if (value != null)
                {
                    // Clearing the selection leaves msi.SelectedTable at the last name, so
                    // RefreshTables can restore it.
                    msi.SelectedTable = value.TableName;
                }

                OnPropertyChanged("SelectedTable");
                OnPropertyChanged("SelectedTableName");
            }
        }

        public string SelectedTableName
        {
            get { return selectedTable == null ? null : selectedTable.TableName; }
        }

        public MsiTableViewModel SelectedTableViewModel
        {
            get
            {
                return selectedTableViewModel;
            }

            private set
            {
                selectedTableViewModel = value;
                OnPropertyChanged("SelectedTableViewModel");
            }
        }

        public ObservableCollection<RecentCubFile> RecentCubFiles
        {
            get { return recentCubFiles.RecentFiles; }
        }

        /// <summary>
        /// Hides a table from the list (the parameter's table, else the selected one) until the
        /// package is loaded again.
        /// </summary>
        public Command HideTableCommand
        {
            get { return hideTableCommand ?? (hideTableCommand = new Command(HideTable, param => SelectedTable != null)); }
        }

        public Command AddDropTablesCommand
        {
            get
            {
                return addDropTablesCommand ?? (addDropTablesCommand = new Command(
                    param => new AddDropTablesWindow { DataContext = new AddDropTablesViewModel(msi), Owner = GeneralConfig.MainWindow }.ShowDialog(),
                    param => !msi.IsReadOnlyMode));
            }
        }

        /// <summary>
        /// Shows the find and replace window (one for the package).
        /// </summary>
        public Command FindCommand
        {
            get { return findCommand ?? (findCommand = new Command(param => ShowFindWindow())); }
        }

        public Command ApplyTransformCommand
        {
            get { return applyTransformCommand ?? (applyTransformCommand = new Command(param => ApplyTransform(), param => !msi.IsReadOnlyMode)); }
        }

        /// <summary>
        /// Validates the package with the .cub file given as parameter (a recent one), or one the
        /// user chooses.
        /// </summary>
        public Command ValidateCommand
        {
            get { return validateCommand ?? (validateCommand = new Command(Validate, param => !msi.IsValidating)); }
        }

        private static bool ShowEmptyTables
        {
            get
            {
                var main = GeneralConfig.MainWindowViewModel;
                return main != null && main.CurrentView != null && main.CurrentView.ShowEmptyTables;
            }
        }

        /// <summary>
        /// Builds the list again from the package: every table shown, the selected one kept.
        /// </summary>
        public void Reload()
        {
            hiddenTables.Clear();
            RefreshTables();
        }

        /// <summary>
        /// Whether the list shows the table.
        /// </summary>
        internal bool IsShown(TableViewModel table)
        {
            // The selected table always shows, even when hidden or empty, so the selection never
            // drops out of the list.
            return table == selectedTable || (!hiddenTables.Contains(table.TableName) && (ShowEmptyTables || !table.Table.IsEmpty));
        }

        private void RefreshTables()
        {
            // Falls back to the package's last selected name when nothing is selected, as on the
            // first load.
            string selectedName = SelectedTableName ?? msi.SelectedTable;
            // Existing TableViewModels are reused by table reference. The selected one then passes
            // the setter's reference check, and its grid model survives. The ordinal sort puts
            // uppercase names before lowercase ones.
            TableList.AllTables = msi.Tables.Select(table => TableList.AllTables.FirstOrDefault(t => t.Table == table) ?? new TableViewModel(table))
                                     .OrderBy(t => t.TableName, StringComparer.Ordinal).ToList();
            var tables = TableList.Tables;
            // If the selected table is gone, the first shown table is selected. With none shown,
            // the selection is null.
            SelectedTable = tables.FirstOrDefault(t => t.TableName == selectedName) ?? tables.FirstOrDefault();
            // Raised after the selection changes, because IsShown depends on the selected table.
            TableList.Refresh();
        }

        private void HideTable(object param)
        {
            var tableViewModel = param as MsiTableViewModel;
            // The grid passes its MsiTableViewModel (given this command in SelectedTable). Without
            // one, the selected table is hidden.
            var table = tableViewModel != null ? tableViewModel.Table : SelectedTable == null ? null : SelectedTable.Table;
            if (table == null)
            {
                return;
            }

            hiddenTables.Add(table.TableName);
            if (SelectedTableName == table.TableName)
            {
                // The field is cleared first, so IsShown stops keeping the hidden table.
                // TableList.Tables then excludes it when the next selection is picked.
                selectedTable = null;
                SelectedTable = TableList.Tables.FirstOrDefault();
            }

            TableList.Refresh();
        }

        private void OnTableListChanged(object sender, TableListChangedEventArgs e)
        {
            // The refresh is queued to the UI thread. TableAdded fires on the calling thread and
            // may run before it.
            DispatcherHelper.CheckBeginInvokeOnUI(RefreshTables);
            var handler = TableAdded;
            if (e.ChangeType == TableListChangeType.Added && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A table that became empty, or is empty no more, leaves or joins the list.
        /// </summary>
        private void OnMsiChanged(MsiTable table, MsiRow row, MsiColumn column, MsiChangeType changeType)
        {
            // Only row changes (column null) in a table left with at most one row can flip its
            // emptiness, e.g. adding the first row or deleting the last.
            if (table != null && row != null && column == null && table.Rows.Count <= 1)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(TableList.Refresh);
            }
        }

        private void ShowFindWindow()
        {
            // One window per tab, created on first use. Later calls show and activate the same
            // window.
            if (findWindow == null)
            {
                findWindow = new FindWindow { DataContext = new FindViewModel(msi), Owner = GeneralConfig.MainWindow };
                findWindow.UpdateEvents();
            }

            ((FindViewModel)findWindow.DataContext).IsWindowShowing = true;
            findWindow.Visibility = Visibility.Visible;
            findWindow.Show();
            findWindow.Activate();
        }

        /// <summary>
        /// Applies a transform the user chooses. Over unsaved changes or an applied transform the
        /// user first chooses to keep them (the transform goes on top, undoable) or to discard them
        /// (the package is read again from its file, and the transform applied as at opening).
        /// </summary>
        private void ApplyTransform()
        {
            var dialog = new OpenFileDialog { Filter = "Transform (*.mst)|*.mst|All files (*.*)|*.*" };
            if (dialog.ShowDialog(GeneralConfig.MainWindow) != true)
            {
                return;
            }

            var msiViewModel = GeneralConfig.MainWindowViewModel.CurrentView;
            if (msiViewModel.IsChanged || msiViewModel.IsTransformApplied)
            {
                var collision = new ResolveCollisionForApplyMstViewModel();
                var collisionWindow = new ResolveCollisionWindow { DataContext = collision, Owner = GeneralConfig.MainWindow };
                // Set only through RequestClose. Closing the window any other way counts as a
                // cancel.
                bool answered = false;
                collision.RequestClose += (sender, e) =>
                    {
                        answered = true;
                        collisionWindow.Close();
                    };
                collisionWindow.ShowDialog();
                if (!answered || collision.SelectedResolveCollisionOption == ResolveCollisionOption.None)
                {
                    return;
                }

                if (collision.SelectedResolveCollisionOption == ResolveCollisionOption.DiscardChanges)
                {
                    // The flag is set before the package is reopened.
                    msi.IsReopening = true;
                    msi.ReopenOriginalPackage();
                    // The package was read again, so its history and transform state no longer
                    // apply.
                    msiViewModel.ClearOperations();
                    msiViewModel.FirstAppliedTransfrom = null;
                    msiViewModel.IsTransformApplied = false;
                }
            }

            var progress = new ProgressBarViewModel(0, "Applying " + Path.GetFileName(dialog.FileName) + "...", msiViewModel, new TransformOperation(msi, dialog.FileName));
            var progressWindow = new ImportTablesWindow { DataContext = progress, Owner = GeneralConfig.MainWindow };
            progress.CloseWindowEvent += progressWindow.Close;
            // Started before the modal ShowDialog, which blocks this method until CloseWindowEvent
            // closes the window.
            progress.ApplyTransform();
            progressWindow.ShowDialog();
            // Disposed only after the window has closed.
            progress.Dispose();
        }

        private void Validate(object param)
        {
            // A string parameter is a recent file's path. Anything else opens the file dialog.
            var cubFile = param as string;
            if (cubFile == null)
            {
                var dialog = new OpenFileDialog { Filter = "Validation file (*.cub)|*.cub|All files (*.*)|*.*" };
                if (dialog.ShowDialog(GeneralConfig.MainWindow) != true)
                {
                    return;
                }

                cubFile = dialog.FileName;
            }

            // A missing file, such as a recent one since moved, leaves the recent list and is
            // named in a warning.
            if (!File.Exists(cubFile))
            {
                recentCubFiles.RemoveRecentFile(cubFile);
                NotificationSupervisor.ShowCommonNotification(ResxTranslationProvider.TranslateFromResource("MessageTitleError"), cubFile, IconType.Warning, false);
                return;
            }

            // Recorded as recent only once it exists.
            recentCubFiles.SaveRecentFile(cubFile);
            var msiViewModel = GeneralConfig.MainWindowViewModel.CurrentView;
            Helper.AsyncActionWithProgress(
                "Validating with " + Path.GetFileName(cubFile) + "...",
                () => msiViewModel.Validate(cubFile),
                task =>
                    {
                        // task.Exception wraps the exception from Validate, so its inner exception
                        // is the one reported. Results are updated whether or not validation
                        // failed.
                        if (task.Exception != null)
                        {
                            Logger.Log(LogLevel.Error, task.Exception.InnerException, "The package cannot be validated.");
                            NotificationSupervisor.ShowCommonNotification(ResxTranslationProvider.TranslateFromResource("MessageTitleError"), task.Exception.InnerException.Message, IconType.Error, false);
                        }

                        msiViewModel.UpdateIceValidationResults();
                    });
        }
    }

    /// <summary>
    /// The tables of the tab: all of them, and the ones the list shows.
    /// </summary>
    public class TableListViewModel : ViewModelBase
    {
        private readonly TablesTabViewModel tab;

        internal TableListViewModel(TablesTabViewModel tab)
        {
            this.tab = tab;
            AllTables = new List<TableViewModel>();
        }

        public List<TableViewModel> AllTables { get; internal set; }

        public List<TableViewModel> Tables
        {
            // Filtered on every read into a new list, so it reflects hidden tables and the current
            // selection.
            get { return AllTables.Where(tab.IsShown).ToList(); }
        }

        /// <summary>
        /// Tells the list to show Tables again (after ShowEmptyTables or a table changed).
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("Tables");
        }
    }

    /// <summary>
    /// A table in the list.
    /// </summary>
    public class TableViewModel : ViewModelBase
    {
        public TableViewModel(MsiTable table)
        {
            Table = table;
        }

        public MsiTable Table { get; private set; }

        public string TableName
        {
            get { return Table.TableName; }
        }

        public override string ToString()
        {
            return TableName;
        }
    }
}
