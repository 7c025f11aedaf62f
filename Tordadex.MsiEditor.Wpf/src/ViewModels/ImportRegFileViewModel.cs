/*
 * Drives a window that loads .reg files into a grid of RegItem rows and imports them into the
 * package's Registry table. SelectRegFile picks the files, and ParseRegFile turns them into
 * RegItems whose values AdjustByType rewrites. FillImportRegModel runs the shared
 * ImportRegFileOperation's parse step in a modal progress window and then appends the rows. Import
 * hands the rows, default component and chosen feature to that same operation and runs it in
 * another modal progress window. Unless cancelled, the run is then recorded in the package's undo
 * history. FeatureList and SetDefaultFeature offer the Feature table's rows, and NewFeature can
 * add one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Notifications;
using Microsoft.Win32;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Lookup.MsiStandartTables;
using Tordadex.MsiEditor.Wpf.Licensing;
using Tordadex.MsiEditor.Wpf.Views;
using TranslationByMarkupExtension;
using Tordadex.MsiEditor.ImportRegistryFile;
using AppvGenWpf.Licensing;
 

namespace Tordadex.MsiEditor.Wpf.ViewModels
{    
    public class ImportRegFileViewModel : ViewModelBase
    {
        public event EventHandler WindowClose;
        
        /// <summary>
        /// The package being edited; the feature rows, the Registry table and the undo history all
        /// come from it.
        /// </summary>
        private readonly Msi msi;

        private Command cancelCommand;
        private Command deleteSelectedRowsCommand;
        private string errorText;
        private string feature;
        private ObservableCollection<ComboboxItem> featureList;
        private Command grdSelectionChangedCommand;
        private Command importFileCommand;
        private bool isFeaturesContainsAnError;
        private Command newFeatureCommand;
        private ImportRegFileOperation operation;
        private ObservableCollection<RegItem> regItems;
        private Command selectRegFileCommand;
        private ObservableCollection<RegItem> selectedItems;
        private ComboboxItem selectedNewFeature;
        private double windowHeight;
        private double windowWidth;

        public ImportRegFileViewModel(Msi msi)
        {
            this.msi = msi;
            // Both flags start true, and nothing in this class changes them afterwards.
            this.IsNoComponentSelected = true;
            this.IsNoFeatureSelected = true;
        }

        public Command CancelCommand
        {
            get
            {
                // Each command is created on first access and cached in its field, so bindings
                // receive the same instance every time.
                return cancelCommand = cancelCommand ??
                       new Command(param => this.OnCancel(), null);
            }
        }

        public string DefaultComponent { get; set; }

        public Command DeleteSelectedRowsCommand
        {
            get
            {
                return deleteSelectedRowsCommand = deleteSelectedRowsCommand ??
                       new Command(param => this.OnDeleteSelectedRows(), param => this.CanDeleteSelectedRows());
            }
        }

        public string ErrorText
        {
            get { return this.errorText; }
            set { this.errorText = value; OnPropertyChanged("ErrorText"); }
        }

        public Command ExecutedCommandOnShowForm { get; set; }

        public string Feature
        {
            get { return feature; }
            set
            {
                this.feature = value;
                OnPropertyChanged("Feature");
            }
        }

        public ObservableCollection<ComboboxItem> FeatureList
        {
            get
            {
                if (this.featureList == null)
                {
                    this.featureList = new ObservableCollection<ComboboxItem>();
                    // Built once, on first read, from the Feature table in row order. Each item
                    // carries the row's IndexOf and a false flag, while features added through
                    // NewFeature get true.
                    foreach (MsiRow row in msi.Tables["Feature"].Rows)
                    {
                        this.featureList.Add(new ComboboxItem(row["Feature"].ToString(), row.IndexOf, false));
                    }

                    // featureList is already assigned at this point, so SetDefaultFeature's own
                    // read of FeatureList returns this list instead of rebuilding it.
                    this.SetDefaultFeature();
                }

                return this.featureList;
            }
            set
            {
                this.featureList = value;
            }
        }

        /// <summary>
        /// When this is set before SelectRegFile runs, the file dialog is skipped; SelectRegFile
        /// clears it after parsing.
        /// </summary>
        public string[] FileNamesForParsing { get; set; }

        public Command GrdSelectionChangedCommand
        {
            get
            {
                return grdSelectionChangedCommand = grdSelectionChangedCommand ??
                       new Command(this.OnGrdSelectionChanged, null);
            }
        }

        public Command ImportFileCommand
        {
            get
            {
                return importFileCommand = importFileCommand ??
                       new Command(param => this.Import(), param => this.CanImport());
            }
        }

        public bool IsFeaturesContainsAnError
        {
            get
            {
                return this.isFeaturesContainsAnError;
            }
            set
            {
                this.isFeaturesContainsAnError = value;
                OnPropertyChanged("IsFeaturesContainsAnError");
            }
        }

        public bool IsNoComponentSelected { get; set; }

        public bool IsNoFeatureSelected { get; set; }

        public Command NewFeatureCommand
        {
            get
            {
                return newFeatureCommand = newFeatureCommand ??
                       new Command(param => this.NewFeature(), null);
            }
        }

        private ImportRegFileOperation Operation
        {
            get
            {
                // Created lazily and then reused, so the parse step, the import, cancellation and
                // the undo history all work on this one instance.
                return this.operation = operation ??
                       new ImportRegFileOperation(this.msi);
            }
        }

        public ObservableCollection<RegItem> RegItems
        {
            get
            {
                return regItems ??
                       (regItems = new ObservableCollection<RegItem>());
            }
            set
            {
                regItems = value;
            }
        }

        public Command SelectRegFileCommand
        {
            get
            {
                return selectRegFileCommand = selectRegFileCommand ??
                       new Command(param => this.SelectRegFile(), null);
            }
        }

        public ObservableCollection<RegItem> SelectedItems
        {
            get
            {
                return selectedItems ??
                       (selectedItems = new ObservableCollection<RegItem>());
            }
            set
            {
                selectedItems = value;
            }
        }

        public ComboboxItem SelectedNewFeature
        {
            get
            {
                return this.selectedNewFeature;
            }
            set
            {
                this.selectedNewFeature = value;
                OnPropertyChanged("SelectedNewFeature");
            }
        }

        public bool SkeepChanging { get; set; }

        public RegItem UIRegItem { get; set; }

        /// <summary>
        /// Owner of both progress windows, which open centred and modal over it.
        /// </summary>
        public Window Window { get; set; }

        public double WindowHeight
        {
            get { return windowHeight; }
            set
            {
                windowHeight = value;
                OnPropertyChanged("WindowHeight");
            }

        }

        public double WindowWidth
        {
            get { return windowWidth; }
            set
            {
                windowWidth = value;
                OnPropertyChanged("WindowWidth");
            }

        }

        private const string REG_BINARY = "REG_BINARY";
        private const string REG_DWORD = "REG_DWORD";
        private const string REG_EXPAND_SZ = "REG_EXPAND_SZ";
        private const string REG_MULTI_SZ = "REG_MULTI_SZ";
        private const string REG_QWORD = "REG_QWORD";

        /// <summary>
        /// Rewrites the value by registry type. REG_BINARY "01,a0,ff" becomes "#x01a0ff" and
        /// returns early. REG_QWORD gets the same comma-free "#x" form, REG_EXPAND_SZ a "#%"
        /// prefix, and REG_DWORD a "#" prefix, so "0000001f" becomes "#0000001f". Any other type is
        /// left unchanged.
        /// </summary>
        private void AdjustByType(RegItem regItem)
        {
            if(regItem.RegItemType == REG_BINARY)
            {
                regItem.Value = "#x" + regItem.Value.Replace(",", "");
                return;
            }

            if (regItem.RegItemType == REG_QWORD )
            {
                regItem.Value = "#x" + regItem.Value.Replace(",", "");
            }

            if (regItem.RegItemType == REG_EXPAND_SZ)
            {
                regItem.Value = "#%" + regItem.Value;
            }

            if (regItem.RegItemType == REG_DWORD)
            {
                regItem.Value = "#" + regItem.Value;
            }

            if (regItem.RegItemType == REG_MULTI_SZ)
            {
                 // Each Environment.NewLine becomes [~], and when a separator is present the last
                 // three characters are dropped, so "a\r\nb\r\n" becomes "a[~]b[~]" and then
                 // "a[~]b". A value that ends up empty, such as "" or a lone newline, becomes
                 // "[~]".
                 var result = regItem.Value.Replace(System.Environment.NewLine, "[~]");

                 if (result.Contains("[~]"))
                 {
                     result = result.Substring(0, result.Length - 3);
                 }

                 if (result == string.Empty)
                 {
                     result = "[~]";
                 }

                 regItem.Value = result;              
            }
        }

        private bool CanDeleteSelectedRows()
        {
            return this.selectedItems != null && this.selectedItems.Count > 0;
        }

        /// <summary>
        /// Also sets IsFeaturesContainsAnError each time the command state is queried: true when a
        /// feature is selected, false otherwise. Import needs a selected feature and at least one
        /// row.
        /// </summary>
        private bool CanImport()
        {
            if (this.SelectedNewFeature == null)
            {
                this.IsFeaturesContainsAnError = false;
                return false;
            }
            this.IsFeaturesContainsAnError = true;
            return this.RegItems.Count > 0;
            
        }

        private void FillImportRegModel(string[] filePath)
        {
            // After an exception, ParseRegFile has already shown a warning and returns an empty
            // collection, so the steps below still run with no new items.
            ObservableCollection<RegItem> tempItems = this.ParseRegFile(filePath);

            // For the parse step the shared operation receives only the newly parsed items, not
            // the rows already in the grid.
            this.Operation.RegItems = tempItems;
            this.Operation.DefaultComponent = this.DefaultComponent;
            var searchRegFileOperationModel = new ImportProgressBarViewModel(ImportOperationType.Parse)
                {
                    EnableCancelButton = true,
                    SearchRegFileOperation = this.Operation
                };

            var searchRegFileWindow = new ProgressBarWindow(searchRegFileOperationModel)
                {
                    DataContext = searchRegFileOperationModel,
                    Owner = this.Window,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };

            searchRegFileOperationModel.SearchRegFileOperation = this.Operation;
            searchRegFileOperationModel.OperationRun();

            // Blocks until the progress window closes; the worker's completion handler raises that
            // close request.
            searchRegFileWindow.ShowDialog();

            // isCanceled does not change inside this loop, so either every parsed item is appended
            // or none is.
            foreach (var item in tempItems)
            {
                if (!this.Operation.isCanceled)
                {
                    this.RegItems.Add(item);
                }
                else
                {
                    break;
                }
            }

            // Runs on the whole of RegItems whether or not the step was cancelled.
            this.Operation.AddNewComponents(RegItems);
            // On cancel, RegItems is replaced by an empty collection when its count equals the
            // parsed count; otherwise each parsed item is removed from it. The change notification
            // and the reset of isCanceled sit inside this branch, so the shared operation starts
            // its next run uncancelled.
            if (this.Operation.isCanceled)
            {
                if (this.RegItems.Count == tempItems.Count)
                {
                    this.RegItems = new ObservableCollection<RegItem>();

                }
                else
                {
                    foreach (var item in tempItems)
                    {
                        this.RegItems.Remove(item);
                    }
                }

            OnPropertyChanged("RegItems");
            this.Operation.isCanceled = false;
            }
            
        }

        private void Import()
        {
            // Without a license this stops here with a notification, before anything touches the
            // package.
            var licenseDetails = new LicenseDetails();

            if (!licenseDetails.IsLicensed)
            {
                var title = ResxTranslationProvider.TranslateFromResource("EvaluationTitle");

                NotificationSupervisor.ShowLicenseNotificationWindow(title, "Eval2");
                return;
            }
            
            ProgressBarWindow importProgressBarWindow = null;
            try
            {

                // When the package has no Registry table, one is created from its predefined
                // definition so the import has a target.
                if (this.msi.Tables[MsiStandardTables.Registry] == null)
                {
                this.msi.AddPredefinedTable(MsiStandardTables.Registry);
                }

                // The operation gets every row now in the grid, the default component and the
                // selected feature's name. Through ImportFileCommand, SelectedNewFeature is
                // non-null because CanImport requires it. The application dispatcher is passed
                // along because Do runs on the worker thread.
                this.Operation.RegItems = this.RegItems;
                this.Operation.DefaultComponent = this.DefaultComponent;
                this.Operation.SelectedNewFeatureName = this.SelectedNewFeature.Name;
                this.Operation.Dispatcher = System.Windows.Application.Current.Dispatcher;

                var importRegFileOperationModel = new ImportProgressBarViewModel(ImportOperationType.Import) { EnableCancelButton = true };
                importProgressBarWindow = new ProgressBarWindow(importRegFileOperationModel)
                {
                    DataContext = importRegFileOperationModel,
                    Owner = this.Window,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };

                importRegFileOperationModel.SearchRegFileOperation = this.Operation;
                importRegFileOperationModel.OperationRun();

                importProgressBarWindow.ShowDialog();

                // this.operation is the instance the Operation getter created above. Only a run
                // that was not cancelled is pushed onto UndoRedoHistory and announced as an update
                // of the Registry table.
                if (!importRegFileOperationModel.SearchRegFileOperation.isCanceled)
                {
                    this.msi.UndoRedoHistory.Do(this.operation);
                    var e = new TableListChangedEventArgs(this.msi.Tables["Registry"], null, string.Empty, TableListChangeType.Updated);
                    this.msi.OnTableListChanged(e);
                }
            }
            catch
            {
                // On any exception the import window stays open with ErrorText set, and the
                // progress window is closed. WindowClose is raised only after a completed or
                // cancelled run.
                this.ErrorText = ResxTranslationProvider.TranslateFromResource("ErrorImportRegFile");

                if (importProgressBarWindow != null)
                {
                    importProgressBarWindow.Close();
                }
                return;
            }

            if (this.WindowClose != null)
            {
                this.WindowClose(null, null);
            }
        }
        
        private void NewFeature()
        {
            // A temporary MsiTableViewModel over the Feature table inserts the row, and RowAdded
            // then adds it to FeatureList and to the operation.
            MsiTableViewModel viewModel = new MsiTableViewModel();
            viewModel.IsSkipAdd = true;
            viewModel.Table = this.msi.Tables["Feature"];
            viewModel.RowAdded += this.RowAdded;
            viewModel.InsertRowCommand.Execute(null);
        }

        private void OnCancel()
        {
            // Undo is called on the shared operation even when no import ran; the getter creates
            // one if none exists yet.
            this.Operation.Undo();

            if (this.WindowClose != null)
            {
                this.WindowClose(null, null);
            }
        }

        private void OnDeleteSelectedRows()
        {
            // i is never incremented: each pass removes SelectedItems[0] from RegItems, and the
            // loop ends only once SelectedItems has become empty.
            for (int i = 0; i < this.SelectedItems.Count;)
            {
                this.RegItems.Remove(this.SelectedItems[i]);
            }
        }

        private void OnGrdSelectionChanged(object prm)
        {
            // While SkeepChanging is true, grid selection changes leave SelectedItems untouched.
            if (this.SkeepChanging)
            {
                return;
            }

            // The parameter must be an ObservableCollection<object> holding RegItem instances;
            // anything else throws InvalidCastException.
            ObservableCollection<object> selectedRows = (ObservableCollection<object>)prm;

            this.SelectedItems.Clear();
            foreach (var item in selectedRows)
            {
                this.SelectedItems.Add((RegItem)item);
            }

        }

        private ObservableCollection<RegItem> ParseRegFile(string[] filePaths)
        {

            var tempItems = new ObservableCollection<RegItem>();

            bool isParsingError = false;
            // Items from every file go into one collection. An exception while reading any file
            // discards everything gathered so far and returns an empty collection after a warning.
            // A file that only reports IsParsingError keeps its items, and the warning is shown
            // once after all files are read.
            try
            {
                foreach (var item in filePaths)
                {
                    var regFileObject = new RegFileObject(item);

                    if (regFileObject.IsParsingError)
                    {
                        isParsingError = true;
                    }

                    foreach (var entry in regFileObject.RegValues)
                    {
                        // A key with no values becomes a key-only item only when no other key
                        // contains its text. With HKLM\A and HKLM\A\B both present, HKLM\A matches
                        // twice and is skipped.
                        if (entry.Value.Count == 0)
                        {
                            //регистровый ключ без значений
                            if (regFileObject.RegValues.Count(x => x.Key.Contains(entry.Key)) == 1)
                            {
                               var regItem = new RegItem(entry.Key);

                                AdjustByType(regItem);

                               // An item with an existing Key replaces the earlier one and moves
                               // to the end, so the last occurrence across all files wins.
                               if (tempItems.Any(x => x.Key.Equals(regItem.Key)))
                               {
                                   var temp = tempItems.FirstOrDefault(x => x.Key.Equals(regItem.Key));
                                   tempItems.Remove(temp);
                               }

                                tempItems.Add(regItem);
                            }
                        }

                        foreach (var item1 in entry.Value)
                        {
                            var regItem = new RegItem(item1.Key, item1.Value.Value, item1.Value.RootIndex, item1.Value.ParentKey, item1.Value.ParentKeyWithoutRoot, item1.Value.Type);

                            AdjustByType(regItem);

                            // Same replacement rule as for key-only items: the latest value with a
                            // given Key is kept and moved to the end.
                            if (tempItems.Any(x => x.Key.Equals(regItem.Key)))
                            {
                                var temp = tempItems.FirstOrDefault(x => x.Key.Equals(regItem.Key));
                                tempItems.Remove(temp);
                            }

                            tempItems.Add(regItem);

                        }
                    }
                }
            }
            catch (Exception)
            {
                NotificationSupervisor.ShowCommonNotification(ResxTranslationProvider.TranslateFromResource("MessageTitleError"),
                                                              ResxTranslationProvider.TranslateFromResource("ErrorParsingRegFile"), IconType.Warning, false);
                return new ObservableCollection<RegItem>();
            }

            if (isParsingError)
            {
            NotificationSupervisor.ShowCommonNotification(ResxTranslationProvider.TranslateFromResource("MessageTitleError"),
                                                          ResxTranslationProvider.TranslateFromResource("ErrorParsingRegFile"), IconType.Warning, false);
            }

            return tempItems;
        }

        private void RowAdded(object sender, EventArgs e)
        {
            // sender must be the new MsiRow. It becomes the operation's SelectedNewFeatureRow and
            // is listed with the true flag that no row loaded from the table has.
            var row = (MsiRow) sender;
            this.Operation.SelectedNewFeatureRow = row;
            var temp = new ComboboxItem(row["Feature"].ToString(), row.IndexOf, true);
            FeatureList.Add(temp);
        }

        private void SelectRegFile()
        {
            // A preset FileNamesForParsing skips the dialog. Otherwise a multi-select .reg dialog
            // supplies the paths, and closing it without OK returns with nothing parsed.
            if (this.FileNamesForParsing == null)
            {
                // Configure open file dialog box
            var dlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension
            dlg.Filter = "Registry file (.reg)|*.reg";
            dlg.Multiselect = true;
            // Show open file dialog box
                var result = dlg.ShowDialog();

                // Process open file dialog box results 
                if (result != true)
                {
                    return;
                }

                this.FileNamesForParsing = dlg.FileNames;                
            }

            this.FillImportRegModel(FileNamesForParsing);
            // Cleared so that the next call shows the dialog again.
            this.FileNamesForParsing = null;
        }

        private void SetDefaultFeature()
        {
            // Picks the feature with the lowest nonzero Level. For levels 0, 3, 1 in row order,
            // min starts at 0 and row 0 keeps it at 0; row 1 sets it to 3 and row 2 lowers it to
            // 1, so row 2 is chosen. If every level is 0, the last row is chosen. A non-numeric
            // Level makes short.Parse throw.
            if (this.msi == null || 
                this.msi.Tables["Feature"] == null ||
                this.msi.Tables["Feature"].Rows.Count == 0)
            {
                return;
            }

            short min = short.Parse(msi.Tables["Feature"].Rows[0]["Level"].ToString());
            int minInd = 0;

            foreach (MsiRow row in msi.Tables["Feature"].Rows)
            {

                var cur = short.Parse(row["Level"].ToString());

                if (min == 0)
                {
                    min = cur;
                    minInd = row.IndexOf;
                }
                else
                {
                    if (cur != 0 && cur < min)
                    {
                        min = cur;
                        minInd = row.IndexOf;
                    }
                }
            }

            // row.IndexOf is used as a position in FeatureList, which was filled from the same
            // rows in the same order.
            this.SelectedNewFeature = this.FeatureList[minInd];
        }

    }
}
