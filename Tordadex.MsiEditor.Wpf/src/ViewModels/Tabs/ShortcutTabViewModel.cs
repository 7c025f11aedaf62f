/*
 * Backs the shortcuts tab of an installer-package editor: it lists the package's shortcuts and
 * lets the user create, import, delete and jump to them. The list is rebuilt in OnShortcutUpdated
 * whenever the package's lookup maps raise LookupsUpdated. It combines Shortcut-table items with
 * internet shortcuts kept as IniFile rows, and keeps or moves the selection. Creation paths build
 * rows in a background busy action under a shared lock. They wrap the rows in one undoable group
 * operation and leave a pending ShortcutToSelect so the next rebuild selects the new entry.
 * Registry, component and feature rows are added alongside each shortcut by
 * GetCreateShortcutRelatedOperations.
 */
namespace Tordadex.MsiEditor.Wpf.ViewModels.Tabs
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using Common.Logging;
    using ImportShortcut;
    using Microsoft.Win32;
    using UndoRedo;
    using Helpers;
    using Lookup;
    using Lookup.MsiStandartTables;
    using Lookup.LookupMaps;
    using Lookup.LookupMaps.Interfaces;
    using Commands;
    using Configuration;
    using Views;
    using TableHelper = Tordadex.MsiEditor.Helpers.TableHelper;
    using MsiHelper = Tordadex.MsiEditor.Helpers.Helper;

    public class ShortcutTabViewModel : ViewModelBase
    {
        /// <summary>
        /// Size passed to Helper.ShowWindowInformation for the import success and error windows.
        /// </summary>
        const int BestInfoWindowWidth = 300;
        const int BestInfoWindowHeigth = 150;

        /// <summary>
        /// Pending selection set by a creation or import path and consumed once by
        /// OnShortcutUpdated, which resets it to null after using it.
        /// </summary>
        ShortcutToSelect newShortcutToSelect;
        readonly Msi currentMsi;
        /// <summary>
        /// Lock shared by the URL and file/folder creation paths, so one creation finishes its
        /// identifier lookups and row additions before another background creation starts.
        /// </summary>
        readonly object locOb = new object();

        private ShortcutListItemViewModel[] shortcutList;
        private string gotoTableHeader;
        private bool isCreateShortcutEnabled;

        /// <summary>
        /// Subscribes to LookupsUpdated, so ShortcutList stays null until the lookup maps first
        /// raise that event.
        /// </summary>
        public ShortcutTabViewModel(Msi msi)
        {
            this.currentMsi = msi;
            this.Msi.LookupMaps.LookupsUpdated += this.OnShortcutUpdated;
        }

        public Msi Msi
        {
            get { return this.currentMsi; }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.Msi.IsReadOnlyMode;
            }
        }

        public ShortcutListItemViewModel[] ShortcutList
        {
            get
            {
                return this.shortcutList;
            }

            set
            {
                this.shortcutList = value;
                this.OnPropertyChanged("ShortcutList");
            }
        }

        /// <summary>
        /// Each get builds a new Command around CanDelete, so the enabled state follows the current
        /// selection and read-only mode.
        /// </summary>
        public ICommand DeleteShortcutCommand
        {
            get
            {
                return new Command(this.DeleteShortcut, this.CanDelete);
            }
        }

        public ICommand AddShortcutCommand
        {
            get
            {
                return new Command(
                    this.AddShortcut,
                    o => !this.IsReadOnly);
            }
        }

        public ICommand GoToShortcutCommand
        {
            get
            {
                return new Command(this.GoToShortcut, this.CanExecuteGoToShortcut);
            }
        }

        /// <summary>
        /// No can-execute delegate is given, so import is offered even in read-only mode.
        /// </summary>
        public ICommand ImportShortcutCommand
        {
            get
            {
                return new Command(this.ImportShortcut);
            }
        }

        public string GotoTableHeader
        {
            get
            {
                return this.gotoTableHeader;
            }

            set
            {
                this.gotoTableHeader = value;
                this.OnPropertyChanged("GotoTableHeader");
            }
        }

        /// <summary>
        /// Bound to the list's selection change, so GotoTableHeader follows the entry the user
        /// picks.
        /// </summary>
        public Command SelectionChangedCommand
        {
            get { return new Command(SelectionChanged); }
        }

        public ICommand NewCustomShortcutCommand
        {
            get
            {
                return new Command(
                    this.NewCustomShortcut,
                    o => !this.IsReadOnly);
            }
        }

        public bool IsCreateShortcutEnabled
        {
            get
            {
                return this.isCreateShortcutEnabled;
            }

            set
            {
                this.isCreateShortcutEnabled = value;
                this.OnPropertyChanged("IsCreateShortcutEnabled");
            }
        }

        /// <summary>
        /// Handles LookupsUpdated and is also called directly after an import, possibly from a
        /// background thread; only the final assignment is marshalled to the UI thread.
        /// </summary>
        private void OnShortcutUpdated(object sender, EventArgs e)
        {
            List<ShortcutListItemViewModel> shortcuts = this.Msi.LookupMaps.ShortCutItemList.Values.Select(x => new ShortcutListItemViewModel(this.Msi.LookupMaps, x)).ToList();
            // An internet shortcut can span several IniFile rows with the same FileName; grouping
            // by FileName and taking the first keeps one list entry per file.
            var internetFiles = this.Msi.LookupMaps.IniFileMap.Values.Cast<IniFileMapItem>().Where(x => x.IsInternetShortcut).GroupBy(x => x.FileName).Select(x => x.First());
            shortcuts.AddRange(internetFiles.Select(x => new ShortcutListItemViewModel(this.Msi.LookupMaps, x)));
            ShortcutListItemViewModel selectedShortcut = null;

            // With no pending selection, the previously selected entry is matched in the new list
            // by MapItemId and map item type, because IDs of Shortcut and IniFile items can
            // coincide.
            if (this.ShortcutList != null && this.newShortcutToSelect == null)
            {
                selectedShortcut = this.ShortcutList.FirstOrDefault(x => x.IsSelected);
                if (selectedShortcut != null)
                {
                    selectedShortcut = shortcuts.FirstOrDefault(x => x.MapItem.MapItemId == selectedShortcut.MapItem.MapItemId && x.MapItem.GetType() == selectedShortcut.MapItem.GetType());
                }
            }

            // A pending selection overrides the preserved one, matching by shortcut type and ID,
            // and is cleared so it applies to this rebuild only.
            if (this.newShortcutToSelect != null)
            {
                selectedShortcut = shortcuts.FirstOrDefault(x => x.ShortcutType == this.newShortcutToSelect.ShortcutType && x.MapItem.MapItemId == this.newShortcutToSelect.ShortcutId);
                this.newShortcutToSelect = null;
            }

            // Falls back to the first unsorted entry when nothing matched, so a non-empty list
            // always has a selection; an empty list yields none.
            if (selectedShortcut == null)
            {
                selectedShortcut = shortcuts.FirstOrDefault();
            }

            if (selectedShortcut != null)
            {
                selectedShortcut.IsSelected = true;
            }

            // IsSelected is set before the list is published, so bindings see the selection as
            // soon as ShortcutList changes; entries are sorted by FileName.
            DispatcherHelper.CheckBeginInvokeOnUI(() => { this.ShortcutList = shortcuts.OrderBy(x => x.FileName).ToArray(); });
        }

        private void SelectionChanged(object param)
        {
            ShortcutListItemViewModel selectedShortcut = param as ShortcutListItemViewModel;

            if (selectedShortcut != null)
            {
                // The header matches GoToShortcut: Msi entries open the Shortcut table, Lnk
                // entries the IniFile table.
                switch (selectedShortcut.ShortcutType)
                {
                    case ShortcutItemType.Msi:
                        this.GotoTableHeader = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ShortcutsTabGoToShortcutTable");
                        break;
                    case ShortcutItemType.Lnk:
                        this.GotoTableHeader = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("GoToIniFileTable");
                        break;
                }
            }
        }

        /// <summary>
        /// Ensures the Component and Shortcut tables exist. When the Component table has no rows,
        /// it adds a placeholder component under TARGETDIR as its own undoable step, then starts a
        /// new Shortcut row through a table view model created only for this call.
        /// </summary>
        private void NewCustomShortcut(object ob)
        {
            TableHelper.CreateComponentTableIfNotExist(this.Msi);
            TableHelper.CreateShortcutTableIfNotExist(this.Msi);
            if (this.Msi.Tables["Component"] != null && this.Msi.Tables["Component"].Rows.DictionaryOfRows.Count == 0)
            {
                MsiRow componentRow = TableHelper.AddRowToComponentTable(this.Msi, "NewComponent", "TARGETDIR", 4, null);
                AddRowOperation operation = new AddRowOperation(componentRow);
                this.Msi.UndoRedoHistory.Do(operation);
                operation.Do();
            }

            MsiTable shortcutMsiTable = this.Msi.Tables["Shortcut"];
            var shortcutMsiTableViewModel = new MsiTableViewModel { Table = shortcutMsiTable };
            shortcutMsiTableViewModel.BuildNewRow();
        }

        /// <summary>
        /// Shows a modal picker of the package's files and folders; a shortcut is created only when
        /// the dialog returns true and a row was chosen.
        /// </summary>
        private void AddShortcut(object o)
        {
            TableHelper.CreateShortcutTableIfNotExist(this.Msi);
            var selectDialogViewModel = new SelectFileOrFolderDialogViewModel(this.Msi);
            var selectDialog = new SelectFileOrFolderDialog
                                   {
                                       DataContext = selectDialogViewModel,
                                       Owner = GeneralConfig.MainWindow
                                   };
            selectDialog.ShowDialog();
            if (selectDialog.DialogResult == true)
            {
                MsiRow selectedRow = selectDialogViewModel.SelectedItem;
                if (selectedRow != null)
                {
                    this.CreateShortcut(selectedRow);
                }
            }
        }

        public ICommand AddUrlShortcutCommand
        {
            get
            {
                // Runs the URL dialog on the UI thread, captures the URL, and only then moves the
                // table work to a background busy action under the creation lock; cancelling or a
                // null URL ends the command.
                return new Command(x =>
                {
                    var newUrlShortcutDialog = new NewUrlShortcutDialog { Owner = GeneralConfig.MainWindow };
                    newUrlShortcutDialog.ShowDialog();
                    if (newUrlShortcutDialog.DialogResult != true || newUrlShortcutDialog.ShortcutUrl == null)
                    {
                        return;
                    }

                    string url = newUrlShortcutDialog.ShortcutUrl;
                    Helper.AsyncBusyAction(() =>
                    {
                        lock (this.locOb)
                        {
                            this.CreateUrlShortcut(url);
                        }
                    });
                });
            }
        }

        /// <summary>
        /// Builds an internet shortcut as an IniFile entry in ProgramMenuFolder plus the related
        /// registry, component and feature rows, all undone together as one group operation.
        /// </summary>
        private void CreateUrlShortcut(string url)
        {
            // When the standard folders cannot be checked or created, nothing is added.
            if (!MsiHelper.CheckAndCreateStandartFolders(this.Msi))
            {
                return;
            }

            var operations = new List<BaseUndoRedo>();

            // A GUID in N format is 32 hex digits and can begin with a digit; the leading
            // underscore gives a key such as "_3f2a…" that starts with a non-digit.
            string compomentHash = $"_{Guid.NewGuid():N}";
            TableHelper.CreateComponentTableIfNotExist(this.Msi);
            // The same identifier is passed to the IniFile row and used as the component key in
            // the related operations, which ties the IniFile entry to the new component.
            string shortcutKeyPath = MsiHelper.GetUniqueIdentifier(this.Msi.Tables[MsiStandardTables.ComponentTable].Rows.DictionaryOfRows.Keys, compomentHash);

            List<IniFileMapItem> directorysFiles =
                this.Msi.LookupMaps.IniFileMap.Values.Cast<IniFileMapItem>().Where(x => x.DirectoryId == "ProgramMenuFolder").ToList();
            // Picks the first free name among IniFile items in ProgramMenuFolder: if "New Internet
            // Shortcut.url" is taken it tries "New Internet Shortcut1.url", then "New Internet
            // Shortcut2.url", and so on.
            string newShortcutName = "New Internet Shortcut.url";
            int i = 1;
            while (directorysFiles.FirstOrDefault(x => x.FileName == newShortcutName) != null)
            {
                newShortcutName = "New Internet Shortcut" + i + ".url";
                i++;
            }

            MsiRow iniFileRow = TableHelper.AddRowToIniFileTable(this.currentMsi, compomentHash, "ProgramMenuFolder", newShortcutName, "InternetShortcut", "URL", shortcutKeyPath, url, 0);
            operations.Add(new AddRowOperation(iniFileRow));

            // Here compomentHash is the name that seeds the registry identifiers, and
            // shortcutKeyPath is the component key.
            operations.AddRange(this.GetCreateShortcutRelatedOperations(compomentHash, shortcutKeyPath));

            var intenetShortcutCreationGroupOp = new GroupOperation(operations, this.Msi, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Create_New_Component"), "Shortcut", Enumerable.Empty<string>(), null);
            // Marks the group as running from a non-UI thread, because this method runs inside a
            // busy action.
            intenetShortcutCreationGroupOp.RunFromSeparateThread = true;

            // The pending selection is set before the operation runs, so the next list rebuild
            // selects this IniFile-based entry by its key.
            this.newShortcutToSelect = new ShortcutToSelect { ShortcutId = compomentHash, ShortcutType = ShortcutItemType.Lnk };

            this.Msi.UndoRedoHistory.Do(intenetShortcutCreationGroupOp);
            intenetShortcutCreationGroupOp.Do();
        }

        /// <summary>
        /// Derives the shortcut's target text, target reference and working folder from the chosen
        /// Directory or File row. It then adds the rows on a background thread; any other table
        /// type throws.
        /// </summary>
        private void CreateShortcut(MsiRow selectedItem)
        {
            string target;
            string mapId;
            string wkDir;

            switch (selectedItem.Table.TableType)
            {
                case MsiStandardTables.DirectoryTable:
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    DirectoryMapItem itemCurrItem;
                    // For a directory the reference is its ID in brackets; a directory with ID
                    // INSTALLDIR gives "[INSTALLDIR]", and its current target serves both as the
                    // name seed and the working folder.
                    this.Msi.LookupMaps.DirectoryMap.TryGetValue(selectedItem.GetDictionaryKey(), out itemCurrItem);

                    if (itemCurrItem != null)
                    {
                        target = itemCurrItem.CurrentTarget;
                        mapId = string.Format("[{0}]", itemCurrItem.MapItemId);
                        wkDir = itemCurrItem.CurrentTarget;
                    }
                    else
                    {
                        // A missing map item is logged and creation stops.
                        Logger.Log(LogLevel.Error, "Can not find directory map item");
                        return;
                    }

                    break;
                }

                case MsiStandardTables.FileTable:
                {
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    IFileMapItem fileItem;
                    this.Msi.LookupMaps.FileMap.TryGetValue(selectedItem.GetDictionaryKey(), out fileItem);
                    if (fileItem != null)
                    {
                        // For a file such as "app.exe" in INSTALLDIR, the name seed is "app" and
                        // the reference is "[INSTALLDIR]app.exe"; the working folder is the file's
                        // full target directory.
                        target = Path.GetFileNameWithoutExtension(fileItem.FileName);
                        mapId = string.Format("[{0}]{1}", fileItem.DirectoryMapItem.MapItemId, fileItem.FileName);
                        wkDir = fileItem.FullTargetDirectory;
                    }
                    else
                    {
                        Logger.Log(LogLevel.Error, "Can not find file map item");
                        return;
                    }

                    break;
                }

                default:
                    // Only Directory and File rows can be picked as shortcut targets here.
                    throw new Exception("Unsupported table type!");
            }

            Helper.AsyncBusyAction(() =>
            {
                lock (this.locOb)
                {
                    if (!MsiHelper.CheckAndCreateStandartFolders(this.Msi))
                    {
                        return;
                    }

                    TableHelper.CreateShortcutTableIfNotExist(this.Msi);
                    // The shortcut key is seeded from the target name and computed against the
                    // existing Shortcut keys. The component key is seeded from "Shortcut_" plus
                    // that key and computed against the Component keys.
                    string shortcutMsiId =
                        MsiHelper.GetUniqueIdentifier(this.Msi.Tables[MsiStandardTables.ShortcutTable].Rows.DictionaryOfRows.Keys, target);

                    var operations = new List<BaseUndoRedo>();

                    TableHelper.CreateComponentTableIfNotExist(this.Msi);
                    string compomentHash =
                        MsiHelper.GetUniqueIdentifier(
                            this.Msi.Tables[MsiStandardTables.ComponentTable].Rows.DictionaryOfRows.Keys,
                            "Shortcut_" + shortcutMsiId);

                    MsiRow shortcutMsiRow = TableHelper.AddRowToShortcutTable(
                        this.Msi,
                        shortcutMsiId,
                        "ProgramMenuFolder",
                        MsiHelper.GetComplexFileName(target, null),
                        compomentHash,
                        mapId,
                        string.Empty,
                        string.Empty,
                        0,
                        string.Empty,
                        selectedItem.Table.TableType == MsiStandardTables.FileTable ? 1 : 0,
                        wkDir);
                    operations.Add(new AddRowOperation(shortcutMsiRow));

                    operations.AddRange(this.GetCreateShortcutRelatedOperations(shortcutMsiId, compomentHash));

                    var shortcutCreationGroupOp = new GroupOperation(operations, this.Msi, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Create_New_Component"), "Shortcut", Enumerable.Empty<string>(), null);
                    shortcutCreationGroupOp.RunFromSeparateThread = true;

                    // Records the new Shortcut key as the pending selection before the group runs,
                    // so the refreshed list highlights it.
                    this.newShortcutToSelect = new ShortcutToSelect { ShortcutId = shortcutMsiId, ShortcutType = ShortcutItemType.Msi };

                    this.Msi.UndoRedoHistory.Do(shortcutCreationGroupOp);
                    shortcutCreationGroupOp.Do();
                }
            });
        }

        /// <summary>
        /// Returns, without running them, the operations that add a registry row, a component that
        /// uses that registry entry as its key path, and, when a feature exists, a link from that
        /// feature to the component.
        /// </summary>
        private IEnumerable<BaseUndoRedo> GetCreateShortcutRelatedOperations(string shortcutName, string shortcutComponent)
        {
            var operations = new List<BaseUndoRedo>();

            TableHelper.CreateRegistryTableIfNotExist(this.Msi);
            // Both registry identifiers are computed against the Registry table's current keys
            // with different seeds ("Dummy_Shortcut_" and "Dummy_" plus the shortcut name).
            string dummyRegKeyName =
                MsiHelper.GetUniqueIdentifier(this.Msi.Tables[MsiStandardTables.RegistryTable].Rows.DictionaryOfRows.Keys, "Dummy_Shortcut_" + shortcutName);

            MsiRow dummyRegMsiRow = TableHelper.AddRowToRegistryTable(
                this.Msi,
                dummyRegKeyName,
                1,
                @"Software\[Manufacturer]\[ProductName]\[ProductVersion]\[ProductCode]",
                MsiHelper.GetUniqueIdentifier(this.Msi.Tables[MsiStandardTables.RegistryTable].Rows.DictionaryOfRows.Keys, "Dummy_" + shortcutName),
                "+",
                shortcutComponent);
            operations.Add(new AddRowOperation(dummyRegMsiRow));

            // The component is placed under TARGETDIR, and its key path argument is the registry
            // key name created just above.
            MsiRow componentShortcutRow = TableHelper.AddRowToComponentTable(this.Msi, shortcutComponent, "TARGETDIR", 4, dummyRegKeyName);
            operations.Add(new AddRowOperation(componentShortcutRow));

            var features = this.Msi.LookupMaps.FeatureMap;
            // The component is linked to the first child of the first root in the feature tree; if
            // there is no root or the root has no children, the operations are returned without a
            // feature link.
            FeatureTreeItem rootFeature = features.FeatureTree.FirstOrDefault();
            if (rootFeature == null)
            {
                return operations;
            }

            TreeItemBase item = rootFeature.Children.FirstOrDefault();
            if (item == null)
            {
                return operations;
            }

            FeatureMapItem selectedFeature = this.Msi.LookupMaps.FeatureMap[item.Name];
            if (selectedFeature != null)
            {
                MsiRow featureRow = TableHelper.AddRowToFeatureComponentsTable(this.Msi, selectedFeature.MapItemId, shortcutComponent);
                operations.Add(new AddRowOperation(featureRow));
            }

            return operations;
        }

        /// <summary>
        /// Enabled only outside read-only mode and only once the list has been built and has at
        /// least one selected entry.
        /// </summary>
        private bool CanDelete(object param)
        {
            if (this.IsReadOnly || this.ShortcutList == null)
            {
                return false;
            }

            return this.ShortcutList.FirstOrDefault(x => x.IsSelected) != null;
        }

        private void ImportShortcut(object arg)
        {
            TableHelper.CreateShortcutTableIfNotExist(this.Msi);
            // When the Feature table is missing or empty, a default feature row is added as its
            // own undoable step before the file dialog opens.
            if (this.Msi.Tables["Feature"] == null || this.Msi.Tables["Feature"].Rows.DictionaryOfRows.Count == 0)
            {
                MsiRow featureRow = TableHelper.AddRowToFeatureTable(this.Msi);
                var operation = new AddRowOperation(featureRow);
                this.Msi.UndoRedoHistory.Do(operation);
                operation.Do();
            }

            // Several .lnk and .url files can be chosen at once; the import runs only when the
            // dialog returns true.
            var myDialog = new OpenFileDialog { Title = "Import Shortcut dialog", Multiselect = true, Filter = "Shortcuts| *.lnk;*.url" };
            bool? result = myDialog.ShowDialog();
            if (result == true)
            {
                var locImport = new ImportShortcut(this.Msi);

                Helper.AsyncBusyAction(() =>
                {
                    // A false result from CreateNames is turned into an exception, so the task
                    // faults and the continuation shows the error window instead of the success
                    // one.
                    if (!locImport.CreateNames(myDialog.FileNames))
                    {
                        throw new Exception("Shortcutrs not imported");
                    }

                    if (locImport.SelectedShortcut != null)
                    {
                        // When the importer reports a shortcut to select, the list is rebuilt
                        // right away with it as the pending selection.
                        this.newShortcutToSelect = locImport.SelectedShortcut;
                        this.OnShortcutUpdated(this, EventArgs.Empty);
                    }
                },
                t =>
                {
                    // The continuation picks the window from the task state; on success the
                    // message is formatted with the importer's ShortcutsCount.
                    if (!t.IsFaulted)
                    {
                        Helper.ShowWindowInformation(
                            TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Success"),
                            TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Ok"),
                            string.Format(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("All_shortcuts_imported"), locImport.ShortcutsCount.ToString()),
                            BestInfoWindowWidth,
                            BestInfoWindowHeigth,
                            null,
                            false);
                    }
                    else
                    {
                        Helper.ShowWindowInformation(
                            TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Error"),
                            TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Close"),
                            TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorImprtShortcut"),
                            BestInfoWindowWidth,
                            BestInfoWindowHeigth,
                            null,
                            false);
                    }
                });
            }
        }

        /// <summary>
        /// Removes every selected entry in one undoable group operation built on a background
        /// thread; read-only mode or an empty selection does nothing.
        /// </summary>
        private void DeleteShortcut(object param)
        {
            if (this.IsReadOnly)
            {
                return;
            }

            var selectedShortcutList = this.ShortcutList.Where(x => x.IsSelected).ToArray();
            if (selectedShortcutList.Length <= 0)
            {
                return;
            }

            List<BaseUndoRedo> removeOpList = new List<BaseUndoRedo>();

            Helper.AsyncBusyAction(() =>
            {
                foreach (ShortcutListItemViewModel selectedShortcut in selectedShortcutList)
                {
                    switch (selectedShortcut.ShortcutType)
                    {
                            case ShortcutItemType.Msi:
                            // A Shortcut-table entry maps to a single row.
                            removeOpList.Add(new RemoveRowOperation(selectedShortcut.MapItem.CurrentMsiRow));
                            break;
                            case ShortcutItemType.Lnk:
                            // An IniFile-based entry stands for every IniFile row related to its
                            // map item, so all of them are removed together.
                            removeOpList.AddRange(
                                this.Msi.LookupMaps.IniFileMap.FindAllRelatedIniFileItems(selectedShortcut.MapItem).Select(x => new RemoveRowOperation(x.CurrentMsiRow)));
                            break;
                        default:
                            // Any other shortcut type aborts the whole deletion before the group
                            // is built.
                            throw new Exception("Unknown shortcut type!");
                    }
                }

                var srg = new GroupOperation(removeOpList, this.Msi, "Remove Shortcut Rows", "Shortcut", new List<string>(), null);
                srg.RunFromSeparateThread = true;
                this.Msi.UndoRedoHistory.Do(srg);
                srg.Do();
            });
        }

        /// <summary>
        /// Enabled only when the list exists and has at least one selected entry.
        /// </summary>
        private bool CanExecuteGoToShortcut(object param)
        {
            if (this.ShortcutList != null)
            {
                return this.ShortcutList.FirstOrDefault(x => x.IsSelected) != null;
            }

            return false;
        }

        private void GoToShortcut(object param)
        {
            // With several entries selected, the last selected one in list order is the one
            // opened.
            ShortcutListItemViewModel selectedShortcut = this.ShortcutList.Last(x => x.IsSelected);
            switch (selectedShortcut.ShortcutType)
            {
                case ShortcutItemType.Msi:
                    GeneralConfig.MainWindowViewModel.CurrentView.SelectTableAndRowAndJumpToTablesTab(this.Msi.Tables["Shortcut"], selectedShortcut.MapItem.CurrentMsiRow);
                    break;
                case ShortcutItemType.Lnk:
                    GeneralConfig.MainWindowViewModel.CurrentView.SelectTableAndRowAndJumpToTablesTab(this.Msi.Tables["IniFile"], selectedShortcut.MapItem.CurrentMsiRow);
                    break;
            }
        }
    }
}
