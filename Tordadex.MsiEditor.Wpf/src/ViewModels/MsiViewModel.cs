/*
 * Backs the editor window for one open MSI package: it wraps a single Msi, listens to its change,
 * status, validation and lookup events, and turns them into property notifications, rebuilt
 * feature and registry trees, and an undo/redo operation list. Commands from the trees and tables
 * build new rows, wrap them in AddRowOperation or GroupOperation, record them in the msi's
 * UndoRedoHistory and run them. The map updates that follow come back through the lookup handlers,
 * which rebuild the trees on the UI thread and reselect the new item by NewTreeItemName. That name
 * and the tree selection are state shared between the create commands and those handlers. New
 * instances come from RefreshMsi, as the constructor is private; it runs Reload before attaching
 * the lookup handlers, and Reload attaches the history handlers before the history reloads.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Exceptions;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Lookup.LookupMaps.Interfaces;
using Tordadex.MsiEditor.Lookup.LookupMaps.Tree;
using Tordadex.MsiEditor.Lookup.MsiStandartTables;
using Tordadex.MsiEditor.Plugins;
using Tordadex.MsiEditor.Plugins.API.Validation;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Controls;
using Tordadex.MsiEditor.Wpf.Converters;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.Notifications;
using Tordadex.MsiEditor.Wpf.PluginHost;
using Tordadex.MsiEditor.Wpf.ViewModels.Tabs;
using Tordadex.MsiEditor.Wpf.ViewModels.Tree;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportMergeModule;
using Tordadex.MsiEditor.Wpf.Views;
using Tordadex.MsiEditor.Wpf.Views.Wizard;
using Microsoft.Win32;

#endregion

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// Property names are passed to OnPropertyChanged as plain strings, so each must match a public
    /// property exactly. For example, "RegistryCustomTable" and "PropertyCustomTable" are raised
    /// from many places to make the bindings read those tables again.
    /// </summary>
    public class MsiViewModel : ViewModelBase
    {
        /// <summary>
        /// Raised through OnTransformChanged, which the IsTransformApplied setter calls only when
        /// the value really flips, e.g. from false to true after SaveTransform succeeds.
        /// </summary>
        public event TransformChangedEventHandler TransformChanged;
        /// <summary>
        /// Raised by OnTitleChanged when IsChanged really changes, when FileName is set, and when
        /// the msi raises IsMstLockedChange, so the window can rebuild its title from the current
        /// state.
        /// </summary>
        public event TitleChangedDelegate TitleChanged;
        public event TableListChangedEventHandler TableListChanged;


        /// <summary>
        /// Set once in the constructor to a view model over the msi's RegistryCustomTable. The rows
        /// it shows are narrowed by FilterRegistryValues when the selected registry key changes.
        /// </summary>
        public MsiTableViewModel FilteredRegistryTableViewModel { get; set; }
        public MsiTableViewModel FilteredPropertyTableViewModel { get; set; }
        /// <summary>
        /// The same instance is given to Msi.PropertyCustomTable.Filters in the constructor, so a
        /// change to any filter raises SomePropertyIsChanged and both this property and
        /// PropertyCustomTable are announced again.
        /// </summary>
        public MsiCustomPropertyTableFilters FiltersForMsiCustomPropertyTable { get; set; }

        #region Private fields

        /// <summary>
        /// Set once in the constructor after the null check, so every member can use Msi without
        /// testing it for null.
        /// </summary>
        private readonly Msi msi;
        /// <summary>
        /// Backing fields for commands that are created on first read and then reused; the command
        /// properties that build a new Command on each read have no field.
        /// </summary>
        private ICommand goToFeatureComponentsTableCommand;
        private Command createNewFeatureCommand;
        /// <summary>
        /// Replaced as a whole by OnFeatureMapsUpdated each time the feature map changes; it is
        /// never edited item by item here.
        /// </summary>
        private ObservableCollection<FeatureTreeItem> featureTree;
        private RegistryTreeItem selectedRegistryInTree;
        private ObservableCollection<RegistryTreeItem> registryTree;
        private Command createKeyCommand;
        private Command renameRegistryKeyCommand;
        private Command renameFeatureComponentCommand;
        private Command cancelRenameFeatureComponentCommand;
        private Command deleteRegistryKeyCommand;
        private Command cancelRenameRegistryKeyCommand;
        private readonly ApplicationTabViewModel applicationTabViewModel;
        private readonly ShortcutTabViewModel shortcutTabViewModel;
        /// <summary>
        /// Holds the last name made by a create command. The OnNew*Created handlers read it to find
        /// the new node among the tree children, so it must not change between the create call and
        /// the handler's match.
        /// </summary>
        private string newTreeItemName;
        /// <summary>
        /// Current node of the feature/component tree. The create, delete, rename, import and go-to
        /// commands all read it, and many of them check its type or TreeItemType first.
        /// </summary>
        private TreeItemBase selectedItemInFeatureComponentTree;
        private Command addPointCommand;
        private Command removePointCommand;
        /// <summary>
        /// The bookmark selected in the Pointers list; AddPoint sets it to the entry it adds, and
        /// RemovePoint removes whatever it refers to.
        /// </summary>
        private OperationInfo selectedPointer;
        private bool startStack;
        /// <summary>
        /// The entry of Operations that stands for the present history position; the history
        /// handlers move it as operations are added, changed or reloaded.
        /// </summary>
        private OperationInfo selectedItem;
        /// <summary>
        /// Mirrors Msi.IsChanged or is set directly through SetIsMsiChanged; the IsChanged setter
        /// ignores writes of the same value.
        /// </summary>
        private bool isChanged;
        private string statusInfo;
        private EditorPluginHost pluginHost;
        /// <summary>
        /// Starts visible; HideGridAndStatusCommand toggles it between Visible and Collapsed.
        /// </summary>
        private Visibility isGridAndStatusVisible = Visibility.Visible;
        private bool showEmptyTables;
        private Command selectValidationResultSourceCommand;
        private Command deleteComponentOnFeatureComponentTreeCommand;
        private Command loadFileCommand;
        private Command saveFileCommand;
        private Command goToConditionCommand;
        private ICommand goToFeatureOrComponentTableCommand = null;
        private Command hideGridAndStatusCommand;
        private TablesTabViewModel tablesTab;
        /// <summary>
        /// Cache of wrapper objects kept in step with Msi.IceValidationResults by the
        /// IceValidationResults getter; it is null until that getter first runs.
        /// </summary>
        private List<MsiIceValidationResultExt> iceValidationResultExts;
        private readonly FilesTabViewModel filesTabViewModel;
        private int selectedTabIndex;
        private CustomActionViewModel customActionViewModel;
        /// <summary>
        /// Starts true, so the validation results panel is open by default.
        /// </summary>
        private bool isValidationResultsExpanded = true;
        private Command clearValidationResultsCommand;
        private Command copyValidationResultsCommand;
        /// <summary>
        /// Set false by every Reload and true after a transform is saved; changes raise
        /// TransformChanged.
        /// </summary>
        private bool isTransformApplied;

        #endregion

        #region Constructor

        /// <summary>
        /// Hooks this view model to the msi's events, builds the operation lists, plugin host and
        /// tables tab, then the other tab view models. A null msi throws ArgumentNullException
        /// before anything is subscribed.
        /// </summary>
        private MsiViewModel(Msi msi)
        {
            if (msi == null)
            {
                throw new ArgumentNullException("msi");
            }

            this.msi = msi;

            // Table list, cell and status changes, validation results and table-selection requests
            // from the msi are routed to the handlers below; MsiSelectTable serves both as this
            // handler and as a public method.
            this.Msi.TableListChanged += OnTableListChanged;
            this.Msi.MsiChanged += OnMsiChanged;
            this.Msi.StatusChanged += OnMsiStatusChanged;
            this.Msi.IceValidationResultsChanged += OnIceValidationResultsChanged;
            this.Msi.SelectTable += this.MsiSelectTable;
            // Operations must exist before Reload runs, since SetNullOperation inside Reload adds
            // the placeholder entry to it.
            Operations = new ObservableCollection<OperationInfo>();
            Pointers = new ObservableCollection<OperationInfo>();
            // Every wizard or import window opened from this view model is added to this list.
            DependentWindows = new List<Window>();

            // The plugin host is given the UI dispatcher so plugins can reach the UI thread.
            pluginHost = new EditorPluginHost(this, this.Msi, Application.Current.Dispatcher);

            // Reload runs before the lookup handlers are attached, so it sees no tree updates from
            // them.
            Reload();

            // Once the msi reports it is fully loaded, the custom tables and CompletelyLoaded are
            // announced again.
            this.Msi.OnCompletelyLoaded += this.OnMsiCompletelyLoaded;
            // Three handlers share LookupsUpdated: the first raises property changes, and the
            // other two rebuild the feature and registry trees. They run in the order they were
            // added.
            this.Msi.LookupMaps.LookupsUpdated += OnLookupsUpdated;
            this.Msi.LookupMaps.LookupsUpdated += OnFeatureMapsUpdated;
            this.Msi.LookupMaps.LookupsUpdated += OnRegistryMapsUpdated;

            // A feature map update also rebuilds the registry tree, since both handlers are
            // attached here as well.
            this.Msi.LookupMaps.FeatureMapUpdated += OnFeatureMapsUpdated;
            this.Msi.LookupMaps.FeatureMapUpdated += OnRegistryMapsUpdated;

            this.Msi.IsMstLockedChange += OnTitleChanged;
            this.Msi.PropertyMapsUpdated += OnPropertyCustomTableChanged;

            // The filters are created after Reload and then shared with the property table, so the
            // table and this view model refer to one instance.
            this.FiltersForMsiCustomPropertyTable = new MsiCustomPropertyTableFilters();
            this.FiltersForMsiCustomPropertyTable.SomePropertyIsChanged += OnPropertyFiltersIsChanged;
            this.Msi.PropertyCustomTable.Filters = this.FiltersForMsiCustomPropertyTable;

            // The tab view models are built last, after the tables tab made by Reload and after
            // all msi handlers are attached.
            this.filesTabViewModel = new FilesTabViewModel(this.Msi);
            this.applicationTabViewModel = new ApplicationTabViewModel(this.Msi);
            // Edits to the summary information do not pass through the table events, so they mark
            // the msi changed here directly.
            this.applicationTabViewModel.MadeChangesToSummaryInfo += (sender, args) => this.SetIsMsiChanged(true);
            this.shortcutTabViewModel = new ShortcutTabViewModel(this.Msi);
            // The registry view model wraps the msi's custom registry table; FilterRegistryValues
            // later narrows its rows by the selected key.
            this.FilteredRegistryTableViewModel = new MsiTableViewModel { Table = this.Msi.RegistryCustomTable };
        }

        /// <summary>
        /// Raises both names so that the filter panel and the property grid re-read their values;
        /// raising only one would leave the grid showing rows filtered by the old settings.
        /// </summary>
        private void OnPropertyFiltersIsChanged(object sender, EventArgs arg)
        {
            OnPropertyChanged("FiltersForMsiCustomPropertyTable");
            OnPropertyChanged("PropertyCustomTable");
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Written by the create commands with each candidate name; the setter raises a change for
        /// every candidate, including the ones already taken.
        /// </summary>
        public string NewTreeItemName
        {
            get
            {
                return newTreeItemName;
            }
            set
            {
                newTreeItemName = value;
                this.OnPropertyChanged("NewTreeItemName");
            }
        }

        /// <summary>
        /// Raising FilteredTableForComponentChild makes the binding read it again, which builds a
        /// new filtered table view model. Any exception thrown by the handlers of that notification
        /// is swallowed.
        /// </summary>
        public void UpdateSelectedItemInFeatureComponentTree()
        {
            try
            {
                this.OnPropertyChanged("FilteredTableForComponentChild");
            }
            catch { }
        }

        /// <summary>
        /// Announces RegistryCustomTable again; any exception thrown by the handlers is swallowed,
        /// as in the other Update methods.
        /// </summary>
        public void UpdateCustomRegistryTable()
        {
            try
            {
                this.OnPropertyChanged("RegistryCustomTable");
            }
            catch { }
        }

        /// <summary>
        /// Announces PropertyCustomTable again; any exception thrown by the handlers is swallowed.
        /// </summary>
        public void UpdateCustomPropertiesTable()
        {
            try
            {
                this.OnPropertyChanged("PropertyCustomTable");
            }
            catch { }
        }

        /// <summary>
        /// A new Command is built on every read. Its CanExecute ignores the parameter and only
        /// checks that lookups are loaded, the msi is writable and the main window is not busy.
        /// </summary>
        public ICommand CreateNewChildFeatureCommmand
        {
            get
            {
                return new Command(
                    CreateNewChildFeature,
                    canExecute => CanCreateNewChildFeature());
            }
        }

        /// <summary>
        /// A new Command on every read; it is enabled only when a tree item with a parent is
        /// selected and that item is not a component's child.
        /// </summary>
        public ICommand CreateNewComponentCommmand
        {
            get
            {
                return new Command(
                    CreateNewComponent,
                    canExecute => CanCreateNewComponent());
            }
        }

        /// <summary>
        /// Each read builds a new table view model and queues a filter change on the dispatcher, so
        /// reading this property has side effects and is done only through the binding.
        /// </summary>
        public MsiTableViewModel FilteredTableForComponentChild
        {
            get
            {
                return this.GetFilteredTableForCurrentComponentChild();
            }
        }

        /// <summary>
        /// Returns null unless a component's child is selected. For such a child, the table named
        /// by the child item is shown, filtered to rows whose column, named by the first linked
        /// row's Target, matches the parent component's name. For example, a child named "File"
        /// under "Comp1" shows the File table filtered to "Comp1".
        /// </summary>
        private MsiTableViewModel GetFilteredTableForCurrentComponentChild()
        {
            if (this.SelectedItemInFeatureComponentTree == null ||
                this.SelectedItemInFeatureComponentTree.TreeItemType != TreeItemType.ComponentChild)
            {
                return null;
            }

            string columnName = string.Empty;
            var compChild = this.SelectedItemInFeatureComponentTree as ComponentChildTreeItem;
            if (compChild != null && compChild.LinkedRows != null && compChild.LinkedRows.Any())
            {
                // The column filtered on is the target of the first linked row; with no linked
                // rows the name stays empty.
                columnName = compChild.LinkedRows.FirstOrDefault().Target;
            }

            // The table is looked up by the child item's name, so that name must be a table name.
            // HideTableCommand comes from TablesTab, which Reload has already created.
            var filteredTable = new MsiTableViewModel
                                    {
                                        Table =
                                            this.Msi.Tables[this.SelectedItemInFeatureComponentTree.Name],
                                        HideTableCommand = this.TablesTab.HideTableCommand
                                    };

            // The filter holds the parent's name as a single selected item of type Other;
            // ColumnName is empty when the child has no linked rows.
            var filterParamentres = new FilterBindingParamters
            {
                FilterItem = new FilterItem(this.SelectedItemInFeatureComponentTree.Parent.Name, FilterItemType.Other) { IsSelected = true },
                ColumnName = columnName
            };

            // The filter is applied later on the dispatcher, after the table view model is
            // returned and bound. The user's checked filters (back from an earlier child first)
            // are saved so they can be restored, then replaced by a single filter on the parent
            // name.
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(() =>
                {
                    this.UpdateFiltersCheckedByUser();
                    // Setting the flag here arms UpdateFiltersCheckedByUser, so the next call,
                    // from the next child selection or elsewhere, restores the filters saved on
                    // the following line.
                    this.NeedToUpdateFiltersCheckedByUser = true;
                    filteredTable.Table.DefaultView.SaveCurrentFiltersCheckedByUser();
                    filteredTable.Table.DefaultView.RemoveFilters();
                    filteredTable.Table.DefaultView.AddFilter(filterParamentres.FilterItem, columnName);
                }));

            return filteredTable;
        }

        /// <summary>
        /// True while a component's child has replaced a table's user filters with its own;
        /// UpdateFiltersCheckedByUser clears it when it restores them.
        /// </summary>
        public bool NeedToUpdateFiltersCheckedByUser { get; set; }

        /// <summary>
        /// Puts back the filters the user checked, where a component's child of the features tab
        /// put its own in their place.
        /// </summary>
        public void UpdateFiltersCheckedByUser()
        {
            if (!this.NeedToUpdateFiltersCheckedByUser)
            {
                return;
            }

            // The flag is cleared before the loop, so a call made while the filters are being
            // restored returns at once.
            this.NeedToUpdateFiltersCheckedByUser = false;
            // The filtered table is not remembered, so the saved filters are restored on every
            // table of the msi.
            foreach (var table in this.Msi.Tables)
            {
                table.DefaultView.RestoreFiltersCheckedByUser();
            }
        }

        public FilesTabViewModel FilesTabViewModel
        {
            get
            {
                return this.filesTabViewModel;
            }
        }

        /// <summary>
        /// Enabled at all times. The parameter may be a table view model, whose selected row is
        /// used, or anything else, which is treated as no row.
        /// </summary>
        public ICommand GoToTableCommand
        {
            get
            {
                return new Command(this.GoToTable);
            }
        }

        /// <summary>
        /// Runs GoToTable as well, but is enabled only while the msi has a Registry table.
        /// </summary>
        public ICommand GoToRegistryTableCommand
        {
            get
            {
                return new Command(
                    this.GoToTable,
                    canExecute => CanGoToRegistryTable());
            }
        }

        /// <summary>
        /// The ?? pattern creates the command on first read and returns the same instance
        /// afterward, unlike the properties above that build a new Command on each read. It is
        /// enabled when the FeatureComponents table exists and a tree item is selected.
        /// </summary>
        public ICommand GoToFeatureComponentsTableCommand
        {
            get
            {
                return this.goToFeatureComponentsTableCommand ??
                       (this.goToFeatureComponentsTableCommand =
                        new Command(
                            this.GoToFeatureComponentsTable,
                            canExecute => CanGoToFeatureComponentsTable()));
            }
        }

        /// <summary>
        /// Enabled when the msi has a Condition table and a tree item is selected; the row jumped
        /// to is the first condition of the selected feature.
        /// </summary>
        public Command GoToConditionCommand
        {
            get
            {
                return this.goToConditionCommand ??
                       (this.goToConditionCommand =
                        new Command(
                            this.GoToConditionTable,
                            canExecute => this.CanExecuteGoToConditionCommand()));
            }
        }

        /// <summary>
        /// Enabled only when the selected tree item is a component or a feature.
        /// </summary>
        public ICommand GoToFeatureOrComponentTableCommand
        {
            get
            {
                return this.goToFeatureOrComponentTableCommand ??
                       (this.goToFeatureOrComponentTableCommand =
                        new Command(
                            this.GoToFeatureOrComponentTable,
                            canExecute => this.CanGoToFeatureOrComponentTable()));
            }
        }

        /// <summary>
        /// Enabled for a selected component or feature that has a parent, while the msi is writable
        /// and the main window is not busy.
        /// </summary>
        public Command DeleteFeatureComponentOnFeatureComponentTreeCommand
        {
            get
            {
                return this.deleteComponentOnFeatureComponentTreeCommand ??
                       (this.deleteComponentOnFeatureComponentTreeCommand =
                        new Command(
                            this.DeleteFeatureComponentOnFeatureComponentTree,
                            canExecute => this.CanDeleteFeatureComponentOnFeatureComponentTree()));
            }
        }

        /// <summary>
        /// Created with no CanExecute, so the button does not depend on the tree selection; a new
        /// feature is always placed at the top level.
        /// </summary>
        public Command CreateNewFeatureCommand
        {
            get
            {
                return this.createNewFeatureCommand ??
                       (this.createNewFeatureCommand = new Command(this.CreateNewFeature));
            }
        }

        /// <summary>
        /// Enabled when lookups are loaded and the msi is writable; the parameter is the registry
        /// key to create a child under.
        /// </summary>
        public Command CreateKeyCommand
        {
            get
            {
                return this.createKeyCommand ??
                       (this.createKeyCommand =
                        new Command(
                            this.CreateRegistryKey,
                            canExecute => this.CanCreateSubItemInTree()));
            }
        }

        /// <summary>
        /// Enabled only for a selected registry key below the hive level, that is with Depth above
        /// zero, while the msi is writable and not busy.
        /// </summary>
        public Command DeleteRegistryKeyCommand
        {
            get
            {
                return this.deleteRegistryKeyCommand ??
                       (this.deleteRegistryKeyCommand =
                        new Command(
                            this.DeleteRegistryKey,
                            canExecute => this.CanDeleteRegistryKey()));
            }
        }

        /// <summary>
        /// Enabled when lookups are loaded, the msi is writable and not busy; RenameRegistryKey
        /// itself ignores the hive nodes, where Depth is zero.
        /// </summary>
        public Command RenameRegistryKeyCommand
        {
            get
            {
                return this.renameRegistryKeyCommand ??
                       (this.renameRegistryKeyCommand =
                        new Command(
                            this.RenameRegistryKey,
                            canExecute => this.CanRenameRegistryKey()));
            }
        }

        /// <summary>
        /// Enabled for any selected tree item that has a parent; RenameFeatureComponent then acts
        /// only on components and features.
        /// </summary>
        public Command RenameFeatureComponentCommand
        {
            get
            {
                return this.renameFeatureComponentCommand ??
                       (this.renameFeatureComponentCommand =
                        new Command(
                            this.RenameFeatureComponent,
                            canExecute => this.CanRenameFeatureComponent()));
            }
        }

        /// <summary>
        /// CanCancelRenameFeatureComponent always returns true, so cancelling is never blocked.
        /// </summary>
        public Command CancelRenameFeatureComponentCommand
        {
            get
            {
                return this.cancelRenameFeatureComponentCommand ??
                       (this.cancelRenameFeatureComponentCommand =
                        new Command(
                            this.CancelRenameFeatureComponent,
                            canExecute => this.CanCancelRenameFeatureComponent()));
            }
        }

        /// <summary>
        /// Enabled under the same condition as renaming a registry key.
        /// </summary>
        public Command CancelRenameRegistryKeyCommand
        {
            get
            {
                return this.cancelRenameRegistryKeyCommand ??
                       (this.cancelRenameRegistryKeyCommand =
                        new Command(
                            this.CancelRenameRegistryKey,
                            canExecute => this.CanRenameRegistryKey()));
            }
        }

        /// <summary>
        /// Setting this replaces the whole collection bound to the feature tree, and the change is
        /// announced.
        /// </summary>
        public ObservableCollection<FeatureTreeItem> FeatureTree
        {
            get
            {
                return this.featureTree;
            }
            set
            {
                this.featureTree = value;
                this.OnPropertyChanged("FeatureTree");
            }
        }

        /// <summary>
        /// Setting this replaces the whole collection bound to the registry tree, and the change is
        /// announced.
        /// </summary>
        public ObservableCollection<RegistryTreeItem> RegistryTree
        {
            get
            {
                return this.registryTree;
            }
            set
            {
                this.registryTree = value;
                this.OnPropertyChanged("RegistryTree");
            }
        }

        /// <summary>
        /// The new key's sub-key items decide which rows the registry table shows. Filtering runs
        /// before RegistryCustomTable is announced, so the binding reads the table with the new
        /// selection already applied. Setting the same item again does nothing.
        /// </summary>
        public RegistryTreeItem SelectedRegistryInTree
        {
            get
            {
                return this.selectedRegistryInTree;
            }
            set
            {
                if (this.selectedRegistryInTree == value)
                {
                    return;
                }

                this.selectedRegistryInTree = value;
                this.FilterRegistryValues();
                this.OnPropertyChanged("SelectedRegistryInTree");
                this.OnPropertyChanged("RegistryCustomTable");
            }
        }

        public ApplicationTabViewModel ApplicationTabViewModel
        {
            get
            {
                return this.applicationTabViewModel;
            }
        }

        public ShortcutTabViewModel ShortcutTabViewModel
        {
            get
            {
                return shortcutTabViewModel;
            }
        }

        /// <summary>
        /// There is no equality check, so setting even the same item announces the change and
        /// rebuilds the filtered table for a component's child.
        /// </summary>
        public TreeItemBase SelectedItemInFeatureComponentTree
        {
            get
            {
                return this.selectedItemInFeatureComponentTree;
            }
            set
            {
                this.selectedItemInFeatureComponentTree = value;
                this.OnPropertyChanged("SelectedItemInFeatureComponentTree");
                this.UpdateSelectedItemInFeatureComponentTree();
            }
        }

        /// <summary>
        /// Adds the current history entry as a bookmark; it is enabled whenever an entry is
        /// current.
        /// </summary>
        public Command AddPointCommand
        {
            get
            {
                return addPointCommand ??
                       (addPointCommand = new Command(param => AddPoint(), canExecute => CanAddPoint()));
            }
        }

        /// <summary>
        /// Enabled while a bookmark is selected; removing one that is not in the list does nothing.
        /// </summary>
        public Command RemovePointCommand
        {
            get
            {
                return removePointCommand ??
                       (removePointCommand = new Command(param => RemovePoint(), canExecute => CurrentPointer != null));
            }
        }

        /// <summary>
        /// Both import commands share CanImportFiles, so they are enabled only for a tree item with
        /// a parent that is not a component's child.
        /// </summary>
        public ICommand ImportFilesCommand
        {
            get
            {
                return new Command(
                    ImportFiles,
                    o => CanImportFiles());
            }
        }

        /// <summary>
        /// A new Command on each read, enabled under the same condition as ImportFilesCommand.
        /// </summary>
        public ICommand ImportRegFilesCommand
        {
            get
            {
                return new Command(
                    ImportRegFiles,
                    o => CanImportFiles());
            }
        }

        /// <summary>
        /// Always enabled; the merge module wizard asks for its target itself.
        /// </summary>
        public ICommand ImportMergeModulesCommand
        {
            get
            {
                return new Command(ImportMergeModules);
            }
        }

        /// <summary>
        /// The parameter is cast to PluginListItem, so any other type throws InvalidCastException
        /// when the command runs.
        /// </summary>
        public ICommand LoadPluginCommand
        {
            get
            {
                return new Command(plugin => LoadPlugin((PluginListItem)plugin));
            }
        }

        /// <summary>
        /// The selected bookmark; AddPoint sets it to the entry it has just added.
        /// </summary>
        public OperationInfo CurrentPointer
        {
            get
            {
                return selectedPointer;
            }
            set
            {
                selectedPointer = value;

                OnPropertyChanged("CurrentPointer");
            }
        }

        public EditorPluginHost PluginHost
        {
            get
            {
                return this.pluginHost;
            }
        }

        /// <summary>
        /// Operations holds the history as shown, with the zero-state placeholder at index 0 and
        /// one entry per operation after it. Pointers holds the bookmarks taken from it.
        /// </summary>
        public ObservableCollection<OperationInfo> Operations { get; set; }
        public ObservableCollection<OperationInfo> Pointers { get; set; }

        /// <summary>
        /// The selected history entry. The history handlers set it to match the operation reported
        /// by UndoRedoHistory.
        /// </summary>
        public OperationInfo Current
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;

                OnPropertyChanged("Current");
            }
        }

        public bool IsValidationResultsExpanded
        {
            get
            {
                return this.isValidationResultsExpanded;
            }
            set
            {
                this.isValidationResultsExpanded = value;
                this.OnPropertyChanged("IsValidationResultsExpanded");
            }
        }

        /// <summary>
        /// Bound to the tab control; the setter announces every write, even of the same index.
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return this.selectedTabIndex;
            }
            set
            {
                selectedTabIndex = value;
                OnPropertyChanged("SelectedTabIndex");
            }
        }

        /// <summary>
        /// Saving a transform sets this to true and Reload sets it to false; only a real change of
        /// value is announced.
        /// </summary>
        public bool IsTransformApplied
        {
            get
            {
                return this.isTransformApplied;
            }
            set
            {
                if (isTransformApplied == value)
                {
                    return;
                }

                  // Every change raises TransformChanged.
                  isTransformApplied = value;
                  OnPropertyChanged("IsTransformApplied");
                  this.OnTransformChanged();
            }
        }

        /// <summary>
        /// Reads and writes go straight to the msi; a write updates the title before it announces
        /// FileName.
        /// </summary>
        public string FileName
        {
            get { return this.Msi.FileName; }
            set
            {
                this.Msi.FileName = value;
                this.OnTitleChanged();
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// The path of the msi file that was opened; SaveMsi announces it again after saving.
        /// </summary>
        public string FilePath { get { return this.Msi.OriginalMsiFilePath; } }

        /// <summary>
        /// The private setter keeps outside code on SetIsMsiChanged; the title is refreshed before
        /// IsChanged is announced.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                return isChanged;
            }
            private set
            {
                if (isChanged == value)
                {
                    return;
                }

                // Each real change also refreshes the window title.
                isChanged = value;
                OnTitleChanged();
                OnPropertyChanged("IsChanged");
            }
        }

        /// <summary>
        /// Written only through UpdateMsiStatus, which OnMsiStatusChanged queues on the dispatcher.
        /// </summary>
        public string StatusInfo
        {
            get
            {
                return statusInfo;
            }
            private set
            {
                statusInfo = value;
                OnPropertyChanged("StatusInfo");
            }
        }

        /// <summary>
        /// Toggled between Visible and Collapsed by ChangeControlsVisibility; other values are not
        /// used here.
        /// </summary>
        public Visibility IsGridAndStatusVisible
        {
            get
            {
                return isGridAndStatusVisible;
            }

            set
            {
                isGridAndStatusVisible = value;
                this.OnPropertyChanged("IsGridAndStatusVisible");
            }
        }

        /// <summary>
        /// Set to true by SelectTableAndRowAndJumpToTablesTab when it jumps to an empty table, so
        /// that table appears in the list.
        /// </summary>
        public bool ShowEmptyTables
        {
            get
            {
                return showEmptyTables;
            }
            set
            {
                showEmptyTables = value;
                this.OnPropertyChanged("ShowEmptyTables");
            }
        }

        /// <summary>
        /// The wrapper list grows incrementally: when the msi has more results, only the new tail
        /// is wrapped, e.g. 3 cached and 5 source wraps items 3 and 4. When the source was emptied
        /// it is cleared; a source that shrank but is not empty keeps its longer cached list.
        /// </summary>
        public List<MsiIceValidationResultExt> IceValidationResults
        {
            get
            {
                try
                {
                    if (iceValidationResultExts == null)
                    {
                        this.iceValidationResultExts = new List<MsiIceValidationResultExt>();
                    }

                    // When the counts match, the cached list is returned as is, without checking
                    // that the items are the same.
                    if (iceValidationResultExts.Count == this.Msi.IceValidationResults.Count)
                    {
                        return iceValidationResultExts;
                    }

                    var start = iceValidationResultExts.Count;
                    var finish = this.Msi.IceValidationResults.Count;

                    if (start < finish)
                    {
                        for (var i = start; i < finish; i++)
                        {
                            iceValidationResultExts.Add(new MsiIceValidationResultExt(this.Msi.IceValidationResults[i]));
                        }
                    }
                    else if (finish == 0)
                    {
                        iceValidationResultExts.Clear();

                        for (var i = 0; i < this.Msi.IceValidationResults.Count; i++)
                        {
                            var elem = this.Msi.IceValidationResults[i];
                            iceValidationResultExts.Add(new MsiIceValidationResultExt(elem));
                        }
                    }

                    return iceValidationResultExts;
                }
                catch (Exception e)
                {
                    // On any error the message is logged and the getter returns null instead of
                    // throwing to the binding.
                    Logger.Log(LogLevel.Error, "Unable get validation list: {0}", e.Message);
                }

                return null;
            }
        }

        /// <summary>
        /// Created by the first Reload and kept for later reloads; setting it announces the change.
        /// </summary>
        public TablesTabViewModel TablesTab
        {
            get
            {
                return tablesTab;
            }

            set
            {
                tablesTab = value;
                this.OnPropertyChanged("TablesTab");
            }
        }

        /// <summary>
        /// Created on first read with this msi and kept after that.
        /// </summary>
        public CustomActionViewModel CustomActionViewModel
        {
            get
            {
                return customActionViewModel ??
                       (customActionViewModel = new CustomActionViewModel(this.Msi));
            }
        }

        /// <summary>
        /// True while the msi is in read-only mode; the null test only matters if Msi could be
        /// null, and the constructor does not allow that.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.Msi == null || this.Msi.IsReadOnlyMode;
            }
        }

        /// <summary>
        /// Created once with no CanExecute delegate; SelectValidationResultSource checks its own
        /// parameter.
        /// </summary>
        public Command SelectValidationResultSourceCommand
        {
            get
            {
                if (selectValidationResultSourceCommand == null)
                {
                    selectValidationResultSourceCommand = new Command(SelectValidationResultSource, null);
                }

                return selectValidationResultSourceCommand;
            }
        }

        /// <summary>
        /// Created once with no CanExecute delegate; the parameter must be CellParameters or the
        /// command does nothing.
        /// </summary>
        public Command LoadBinaryFromFileCommand
        {
            get
            {
                if (loadFileCommand == null)
                {
                    loadFileCommand = new Command(LoadBinaryFromFile, null);
                }

                return loadFileCommand;
            }
        }

        /// <summary>
        /// Created once; each run flips IsGridAndStatusVisible.
        /// </summary>
        public Command HideGridAndStatusCommand
        {
            get
            {
                if (this.hideGridAndStatusCommand == null)
                {
                    this.hideGridAndStatusCommand = new Command(this.ChangeControlsVisibility, null);
                }

                return hideGridAndStatusCommand;
            }
        }

        /// <summary>
        /// Created once with no CanExecute delegate; the parameter must be CellParameters or the
        /// command does nothing.
        /// </summary>
        public Command SaveBinaryToFileCommand
        {
            get
            {
                if (saveFileCommand == null)
                {
                    saveFileCommand = new Command(SaveBinaryToFile, null);
                }

                return saveFileCommand;
            }
        }

        /// <summary>
        /// Clear and copy share CanUseClearValidation, so both are enabled only when results exist
        /// and no validation is running.
        /// </summary>
        public Command ClearValidationResultsCommand
        {
            get
            {
                if (clearValidationResultsCommand == null)
                {
                    clearValidationResultsCommand = new Command(ClearValiadtion, CanUseClearValidation);
                }

                return clearValidationResultsCommand;
            }
        }

        /// <summary>
        /// False during validation, so results cannot be cleared or copied while they are still
        /// being filled. Also false when the list is null or has no items.
        /// </summary>
        private bool CanUseClearValidation(object o)
        {
            return this.Msi != null && this.Msi.IceValidationResults != null &&
                   !this.Msi.IsValidating && this.Msi.IceValidationResults.Count > 0;
        }

        /// <summary>
        /// Created once; it uses the same enabling rule as clearing.
        /// </summary>
        public Command CopyValidationResultsCommand
        {
            get
            {
                if (this.copyValidationResultsCommand == null)
                {
                    this.copyValidationResultsCommand = new Command(CopyValidationResults, param => this.CanUseClearValidation(param));
                }

                return this.copyValidationResultsCommand;
            }
        }

        #endregion

        public List<Window> DependentWindows { get; set; }

        /// <summary>
        /// The results selected in the grid; CopyValidationResults copies only these, and only when
        /// more than one is selected.
        /// </summary>
        public List<MsiIceValidationResultExt> SelectedResultItems { get; set; }

        /// <summary>
        /// Null until the msi's lookup maps report they are loaded, so bindings show nothing rather
        /// than half-built maps.
        /// </summary>
        public LookupMaps LookupMaps
        {
            get
            {
                if (this.Msi == null || !this.Msi.LookupMaps.IsLoaded)
                {
                    return null;
                }

                return this.Msi.LookupMaps;
            }
        }

        /// <summary>
        /// False while the msi is still loading. It is true only when both the lookup helper and
        /// the lookup maps exist and report loaded. The create commands loop on this value.
        /// </summary>
        public bool CompletelyLoaded
        {
            get
            {
                if (this.Msi.IsLoading)
                {
                    return false;
                }

                if (this.Msi.LookupHelper != null && this.Msi.LookupMaps != null && this.Msi.LookupHelper.IsLoaded &&
                    this.Msi.LookupMaps.IsLoaded)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Passes the msi's table through; OnMsiCompletelyLoaded, OnLookupsUpdated and the
        /// SelectedRegistryInTree setter raise it again.
        /// </summary>
        public MsiCustomRegistryTable RegistryCustomTable
        {
            get
            {
                return this.Msi.RegistryCustomTable;
            }
        }

        /// <summary>
        /// Passes the msi's table through; the filters, property map updates and load events raise
        /// it again.
        /// </summary>
        public MsiCustomPropertyTable PropertyCustomTable
        {
            get
            {
                return this.Msi.PropertyCustomTable;
            }
        }

        /// <summary>
        /// Handler for Msi.PropertyMapsUpdated; the arguments are not used.
        /// </summary>
        private void OnPropertyCustomTableChanged(object obj, UpdateEventArgs args)
        {
            this.OnPropertyChanged("PropertyCustomTable");
        }

        #region Props and Methods

        public Msi Msi
        {
            get
            {
                return this.msi;
            }
        }

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the test and the
        /// call cannot cause a null call.
        /// </summary>
        private void OnTitleChanged()
        {
            TitleChangedDelegate handler = TitleChanged;
            if (handler != null) 
            {
                handler();
            }
        }

        /// <summary>
        /// With no current view a new view model is made for this msi; otherwise the existing view
        /// is reloaded with its own msi and the argument is not used.
        /// </summary>
        public static void RefreshMsi(Msi msi)
        {
            // Does nothing while the main window view model has not been set in GeneralConfig.
            var mainWindowViewModel = GeneralConfig.MainWindowViewModel;
            if (mainWindowViewModel == null)
            {
                return;
            }

            if (mainWindowViewModel.CurrentView == null)
            {
                mainWindowViewModel.CurrentView = new MsiViewModel(msi);
            }
            else
            {
                mainWindowViewModel.CurrentView.Reload();
            }
        }      

        /// <summary>
        /// A null destination is passed through unchanged to Msi.Save and to the mutex change.
        /// </summary>
        public void SaveMsi(string destinationFilePath = null)
        {
            try
            {
                this.Msi.Save(destinationFilePath);
                // After a save the current history position becomes the zero state, so
                // SwitchOperation treats it as unchanged until another operation is done.
                Msi.UndoRedoHistory.ReloadZeroIndex();
                // The mutex is moved to the path just saved to.
                GeneralConfig.ChangeMutex(destinationFilePath);
                this.OnPropertyChanged("FileName");
                this.OnPropertyChanged("FilePath");
                // Setting false refreshes the title only if the msi was marked changed.
                IsChanged = false;
            }
            catch (MsiOriginalFileIOException)
            {
                // Only MsiOriginalFileIOException is caught; the msi stays marked changed and the
                // user sees an error box owned by the main window. Other exceptions go to the
                // caller.
                IsChanged = true;
                MessageBox.Show(
                    GeneralConfig.MainWindow,
                    Properties.Resources.ErrorOnSaveMsi,
                    Properties.Resources.MessageTitleError,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// The main window is marked busy while the results are removed from the msi and its list
        /// is emptied.
        /// </summary>
        public void ClearValiadtion(object o)
        {
            var msi = Msi;
                GeneralConfig.MainWindowViewModel.IsBusy = true;

                msi.UnsetValidationResults();
                msi.IceValidationResults.Clear();

                GeneralConfig.MainWindowViewModel.IsBusy = false;

            // After the clear the msi holds 0 results while the cache still holds, say, 5. The
            // counts differ, so IceValidationResults is announced, and its getter takes the finish
            // == 0 branch and empties the cache.
            UpdateIceValidationResults();
        }

        public void ClearOperations()
        {
            // The history stack is emptied before the list, so no history event refers to an entry
            // that is being removed.
            Msi.UndoRedoHistory.ClearStack();
            Operations.Clear();
            SetNullOperation();
            // SetNullOperation queues the placeholder through the dispatcher helper, so
            // Operations[0] exists here only when that call ran inline on the UI thread.
            JumpToSelected(Operations[0]);
            OnPropertyChanged("Operations");
        }

        public void CopyValidationResults(object o)
        {
            if (this.Msi == null || this.IceValidationResults == null || this.IceValidationResults.Count == 0)
            {
                return;
            }

            // Starts as the full wrapped list; reading IceValidationResults also brings the cache
            // up to date.
            var sequenceToAdd = this.IceValidationResults;

            // The selection replaces the full list only when more than one item is selected; a
            // single selection copies everything.
            if (this.SelectedResultItems != null && this.SelectedResultItems.Count > 1)
            {
                sequenceToAdd = this.SelectedResultItems;
            }

            var strBuider = new StringBuilder();
            foreach (var item in sequenceToAdd)
            {
                // One tab-separated line per result: file name, ICE, type, description, help,
                // table, column, keys joined by "|", then the cub. For example, keys "A" and "B"
                // become "A|B", and null keys become an empty field.
                strBuider.AppendFormat(
                    "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}{9}",
                    this.Msi.FileName,
                    item.Ice,
                    item.Type,
                    item.Description,
                    item.Help,
                    item.Table,
                    item.Column,
                    item.Key != null ? String.Join("|", item.Key) : string.Empty,
                    item.Cub,
                    Environment.NewLine);
            }

            var sequenceString = strBuider.ToString();
            // With nothing formatted, the clipboard is left untouched.
            if (String.IsNullOrEmpty(sequenceString))
            {
                return;
            }

            try
            {
                // The clipboard can be held by another process; a failure is logged and the copy
                // is dropped.
                Clipboard.Clear();
                Clipboard.SetText(sequenceString, TextDataFormat.UnicodeText);
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Warning, e, "Attemp to set clipboard text, while it's bussy");
            }
        }

        #endregion

        void CreateNewFeature(object o)
        {
            // The Feature table's row dictionary is keyed by feature name, so its Keys are the
            // names already taken.
            MsiTable msiTable = Msi.Tables[MsiStandardTables.Feature];
            ConcurrentDictionary<string, MsiRow> rowDictionary = Msi.Tables[MsiStandardTables.Feature].Rows.DictionaryOfRows;
            ICollection<string> featureNames = rowDictionary.Keys;
            
            string prefix = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("DefaultFeatureName");

            // Suffixes count up from 1 until a free feature key is found, e.g. prefix1 and prefix2
            // taken gives prefix3.
            int i = 1;
            while (true)
            {
                NewTreeItemName = string.Format("{0}{1}", prefix, i);
                if (!featureNames.Contains(NewTreeItemName))
                {
                    break;
                }

                i++;
            }

            // The new row carries the free name and the defaults set below; Feature_Parent is left
            // as NewRow gives it, so the feature sits at the top level.
            MsiRow row = msiTable.NewRow();
            row["Feature"] = NewTreeItemName;
            row["Level"] = 1;
            row["Attributes"] = 0;
            // New features are visible, at level 1, and installed under TARGETDIR.
            row["Display"] = 1;
            row["Directory_"] = "TARGETDIR";

            // The handler is attached before the row is added, so the feature map update caused by
            // the add reaches it; the handler detaches itself once it has found and selected the
            // new node.
            this.Msi.LookupMaps.FeatureMapUpdated += OnNewFeatureCreated;
            Helper.AsyncBusyAction(
                () =>
                    {
                        // The operation is recorded in the table's history and then run, so it
                        // shows in the operation list and can be undone.
                        var operation = new AddRowOperation(row);
                        msiTable.UndoRedoHistory.Do(operation);
                        operation.Do();
                    });

            // The row is added on a background busy action, so this loop keeps retrying selection
            // of the new tree node until the msi and its lookup maps report loaded; the handler
            // runs on every pass, not once.
            while (!this.CompletelyLoaded)
            {
                OnNewFeatureCreated(this, new UpdateEventArgs());
            }
        }

        /// <summary>
        /// Adds a feature under the selected tree item. It does nothing with no selection or when a
        /// component is selected, since a feature cannot sit under a component.
        /// </summary>
        void CreateNewChildFeature(object o)
        {
            if (this.SelectedItemInFeatureComponentTree == null ||
                this.SelectedItemInFeatureComponentTree.GetType() == typeof(ComponentTreeItem))
            {
                return;
            }

            // The existing feature names come from the Feature table's row keys, the same as for
            // top-level features.
            MsiTable msiTable = this.Msi.Tables[MsiStandardTables.Feature];
            ConcurrentDictionary<string, MsiRow> rowDictionary =
                this.Msi.Tables[MsiStandardTables.Feature].Rows.DictionaryOfRows;
            ICollection<string> featureNames = rowDictionary.Keys;

            string prefix =
                TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource(
                    "DefaultChildFeatureName");

            int i = 1;
            do
            {
                // The do-while always tries suffix 1 first; i is incremented after use.
                this.NewTreeItemName = string.Format("{0}{1}", prefix, i++);
            }
            while (featureNames.Contains(this.NewTreeItemName));

            MsiRow row = msiTable.NewRow();
            row["Feature"] = this.NewTreeItemName;
            // The parent is the selected item's name, which is the key of the parent feature's
            // row.
            row["Feature_Parent"] = this.SelectedItemInFeatureComponentTree.Name;
            row["Level"] = 1;
            row["Attributes"] = 0;
            row["Display"] = 1;
            row["Directory_"] = "TARGETDIR";

            // OnNewChildFeatureCreated searches the children of the selected node, which is where
            // the new child feature appears.
            this.Msi.LookupMaps.FeatureMapUpdated += OnNewChildFeatureCreated;
            Helper.AsyncBusyAction(
                () =>
                    {
                        var operation = new AddRowOperation(row);
                        msiTable.UndoRedoHistory.Do(operation);
                        operation.Do();
                    });

            // As with a top-level feature, the handler is called again on every pass until the msi
            // and its maps report loaded.
            while (!this.CompletelyLoaded)
            {
                this.OnNewChildFeatureCreated(this, new UpdateEventArgs());
            }
        }

        /// <summary>
        /// Makes a component and the FeatureComponents row that links it to a feature. A selected
        /// feature gets the component directly; a selected component has its owning feature, taken
        /// from the tree path, get the new component beside it. Other item types do nothing.
        /// </summary>
        void CreateNewComponent(object o)
        {
            if (this.SelectedItemInFeatureComponentTree == null)
            {
                return;
            }

            MsiTable msiTable;
            ConcurrentDictionary<string, MsiRow> rowDictionary;
            // The exact runtime type is compared, so only a FeatureTreeItem itself takes this
            // branch.
            if (this.SelectedItemInFeatureComponentTree.GetType() == typeof(FeatureTreeItem))
            {
                msiTable = this.Msi.Tables[MsiStandardTables.Component];
                rowDictionary =
                    this.Msi.Tables[MsiStandardTables.Component].Rows.DictionaryOfRows;
                ICollection<string> componentNames = rowDictionary.Keys;

                string prefix =
                    TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource(
                        "DefaultComponentName");

                int i = 1;
                do
                {
                    this.NewTreeItemName = string.Format("{0}{1}", prefix, i++);
                }
                while (componentNames.Contains(this.NewTreeItemName));

                // The component is placed in TARGETDIR with attributes 0.
                MsiRow componentRow = msiTable.NewRow();
                componentRow["Component"] = this.NewTreeItemName;
                // ComponentId is a new GUID in braces and upper case, e.g. "{0A1B...}".
                componentRow["ComponentId"] = Guid.NewGuid().ToString("B").ToUpperInvariant();
                componentRow["Directory_"] = "TARGETDIR";
                componentRow["Attributes"] = 0;

                MsiTable featureComponentTable = this.Msi.Tables[MsiStandardTables.FeatureComponents];
                MsiRow featureComponentRow = featureComponentTable.NewRow();
                // The link row ties the new component to the selected feature by name.
                featureComponentRow["Feature_"] = this.SelectedItemInFeatureComponentTree.Name;
                featureComponentRow["Component_"] = this.NewTreeItemName;

                // The new component appears directly under the selected feature, so the
                // child-feature handler, which searches the selected node's children, finds it.
                this.Msi.LookupMaps.FeatureMapUpdated += OnNewChildFeatureCreated;
                Helper.AsyncBusyAction(
                    () =>
                        {
                            var operationComponent = new AddRowOperation(componentRow);
                            var operationFeatureComponent = new AddRowOperation(featureComponentRow);
                            // Both rows go into one group operation so one undo removes the
                            // component and its link to the feature together.
                            var operations = new List<BaseUndoRedo>() { operationComponent, operationFeatureComponent };

                            var newOperation =
                                new GroupOperation(
                                    operations,
                                    this.Msi,
                                    "Create New Component",
                                    featureComponentTable.TableName,
                                    new List<string>() { TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Create_New_Component"), TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("link_component_to_feature") })
                                    {
                                        // The group operation is marked to run from a separate
                                        // thread, matching the busy action it runs in.
                                        RunFromSeparateThread = true
                                    };

                            this.Msi.UndoRedoHistory.Do(newOperation);
                            newOperation.Do();
                        });

                while (!this.CompletelyLoaded)
                {
                    this.OnNewChildFeatureCreated(this, new UpdateEventArgs());
                }
            }

            // The exact runtime type is compared, so only a ComponentTreeItem itself takes this
            // branch.
            if (this.SelectedItemInFeatureComponentTree.GetType() == typeof(ComponentTreeItem))
            {
                // FullPathInTree is split on backslashes. The second last segment is the feature
                // that owns the component, e.g. "Features\\F1\\Comp1" gives "F1".
                string[] splitedTreeItem = this.SelectedItemInFeatureComponentTree.FullPathInTree.Split('\\');
                // This needs at least two path segments.
                string parentComponentName = splitedTreeItem[splitedTreeItem.Count() - 2];

                string path = null;
                for (int j = 1; j <= splitedTreeItem.Count() - 2; j++)
                {
                    path = string.Format("{0}\\{1}", path, splitedTreeItem[j]);
                }

                msiTable = this.Msi.Tables[MsiStandardTables.Component];
                rowDictionary =
                    this.Msi.Tables[MsiStandardTables.Component].Rows.DictionaryOfRows;
                ICollection<string> componentNames = rowDictionary.Keys;

                string prefix =
                    TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource(
                        "DefaultComponentName");

                int i = 1;
                do
                {
                    this.NewTreeItemName = string.Format("{0}{1}", prefix, i++);
                }
                while (componentNames.Contains(this.NewTreeItemName));

                MsiRow componentRow = msiTable.NewRow();
                componentRow["Component"] = this.NewTreeItemName;
                componentRow["ComponentId"] = Guid.NewGuid().ToString("B").ToUpperInvariant();
                componentRow["Directory_"] = "TARGETDIR";
                componentRow["Attributes"] = 0;

                MsiTable featureComponentTable = this.Msi.Tables[MsiStandardTables.FeatureComponents];
                MsiRow featureComponentRow = featureComponentTable.NewRow();
                // The link uses the owning feature's name from the tree path, not the selected
                // component's name.
                featureComponentRow["Feature_"] = parentComponentName;
                featureComponentRow["Component_"] = this.NewTreeItemName;

                // OnNewComponentCreated searches the children of the selected component's parent,
                // where the new component sits next to the selected one.
                this.Msi.LookupMaps.FeatureMapUpdated += OnNewComponentCreated;
                Helper.AsyncBusyAction(
                    () =>
                        {
                            var operationComponent = new AddRowOperation(componentRow);
                            var operationFeatureComponent = new AddRowOperation(featureComponentRow);
                            var operations = new List<BaseUndoRedo>() { operationComponent, operationFeatureComponent };

                            var newOperation =
                                new GroupOperation(
                                    operations,
                                    this.Msi,
                                    "Create New Component",
                                    featureComponentTable.TableName,
                                    new List<string>() { TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Create_New_Component"), TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("link_component_to_feature") })
                                    {
                                        RunFromSeparateThread = true
                                    };

                            this.Msi.UndoRedoHistory.Do(newOperation);
                            newOperation.Do();
                        });

                while (!this.CompletelyLoaded)
                {
                    this.OnNewComponentCreated(this, new UpdateEventArgs());
                }
            }
        }

        /// <summary>
        /// Looks up the tree item for an empty path and checks only its direct children for the new
        /// name. It stays attached until a match is found, so later map updates keep calling it
        /// until then.
        /// </summary>
        private void OnNewFeatureCreated(object sender, UpdateEventArgs updateEventArgs)
        {
            TreeItemBase rootNode = TreeItemBase.FindTreeItem(this.Msi.LookupMaps.FeatureMap.FeatureTree, string.Empty, false);

            TreeItemBase foundedItem =
                rootNode.Children.FirstOrDefault(it => it.Name.Equals(NewTreeItemName));
            if (foundedItem != null)
            {
                // Only top-level children of the root are searched, since a new feature has no
                // parent.
                foundedItem.IsSelected = true;
                this.Msi.LookupMaps.FeatureMapUpdated -= OnNewFeatureCreated;
            }

            return;
        }

        /// <summary>
        /// Looks up the selected item's node by its path and checks its direct children for the new
        /// name. Once it finds the node it selects it and detaches itself; while nothing matches,
        /// it stays attached.
        /// </summary>
        private void OnNewChildFeatureCreated(object sender, UpdateEventArgs updateEventArgs)
        {
            if (this.SelectedItemInFeatureComponentTree != null && this.SelectedItemInFeatureComponentTree.FullPathInTree != null)
            {
                TreeItemBase parentNode = TreeItemBase.FindTreeItem(
                this.Msi.LookupMaps.FeatureMap.FeatureTree, this.SelectedItemInFeatureComponentTree.FullPathInTree, false);
                TreeItemBase foundedItem =
                    parentNode.Children.FirstOrDefault(it => it.Name.Equals(NewTreeItemName));
                if (foundedItem != null)
                {
                    foundedItem.IsSelected = true;
                    this.Msi.LookupMaps.FeatureMapUpdated -= OnNewChildFeatureCreated;
                }
            }
        }

        /// <summary>
        /// Looks up the node of the selected item's parent and checks that node's children for the
        /// new name, which finds a component created beside the selected one. It detaches itself
        /// after the match.
        /// </summary>
        private void OnNewComponentCreated(object sender, UpdateEventArgs updateEventArgs)
        {
            if (this.SelectedItemInFeatureComponentTree != null && 
                this.SelectedItemInFeatureComponentTree.Parent != null &&
                this.SelectedItemInFeatureComponentTree.Parent.FullPathInTree != null)
            {
                TreeItemBase parentNode = TreeItemBase.FindTreeItem(
                    this.Msi.LookupMaps.FeatureMap.FeatureTree, this.SelectedItemInFeatureComponentTree.Parent.FullPathInTree, false);
                TreeItemBase foundedItem =
                    parentNode.Children.FirstOrDefault(it => it.Name.Equals(NewTreeItemName));
                if (foundedItem != null)
                {
                    foundedItem.IsSelected = true;
                    this.Msi.LookupMaps.FeatureMapUpdated -= OnNewComponentCreated;
                }
            }
        }

        /// <summary>
        /// The delegate is copied to a local before the null test, so an unsubscribe in between
        /// cannot cause a null call.
        /// </summary>
        void OnTransformChanged()
        {
            var transformChanged = this.TransformChanged;
            if (transformChanged != null)
            {
                transformChanged();
            }
        }

        /// <summary>
        /// The TableAdded handler is removed before it is added back so that repeated reloads do
        /// not stack it. The history is reloaded last, after its handlers are attached, so the
        /// reload reaches the operation list.
        /// </summary>
        private void Reload()
        {
            if (this.TablesTab == null)
            {
                this.TablesTab = new TablesTabViewModel(this.Msi);
            }
            else
            {
                this.OnPropertyChanged("TablesTab");
                this.TablesTab.TableAdded -= this.OnTableAdded;
            }

            // This raises TransformChanged only when a transform had been applied before the
            // reload.
            this.IsTransformApplied = false;
            this.TablesTab.TableAdded += this.OnTableAdded;
            this.TablesTab.Reload();
            SetNullOperation();
            UpdateEvents();
            this.Msi.UndoRedoHistory.Reload();
        }

        /// <summary>
        /// The Condition table must exist and a tree item must be selected; the item's type is not
        /// checked.
        /// </summary>
        private bool CanExecuteGoToConditionCommand()
        {
            return this.Msi != null &&
                   this.Msi.Tables[MsiStandardTables.Condition] != null &&
                   this.SelectedItemInFeatureComponentTree != null;
        }

        void GoToConditionTable(object param)
        {
            var conditionTable = this.Msi.Tables[MsiStandardTables.Condition];
            // Condition rows are matched on Feature_ against the selected item's name. When none
            // matches, the row is null and only the table is selected.
            var conditionRow = conditionTable.Rows.FirstOrDefault(x => x["Feature_"].ToString() == this.SelectedItemInFeatureComponentTree.Name);
            this.SelectTableAndRowAndJumpToTablesTab(conditionTable, conditionRow);
        }

        /// <summary>
        /// Deletes the map items linked to the selected component or feature in a busy action. For
        /// a nested item, it then selects the parent again by its tree path, starting from the
        /// first root of FeatureTree.
        /// </summary>
        void DeleteFeatureComponentOnFeatureComponentTree(object param)
        {
            if (this.SelectedItemInFeatureComponentTree == null
                || (this.SelectedItemInFeatureComponentTree.TreeItemType != TreeItemType.Component
                    && this.SelectedItemInFeatureComponentTree.TreeItemType != TreeItemType.Feature))
            {
                return;
            }

            // Stays null for a top-level item, so nothing is reselected after deleting it.
            string selectedItemParent = null;
            // A top-level item sits under the "Features" root; only a nested item gets its parent
            // selected again after the delete.
            if (!this.selectedItemInFeatureComponentTree.Parent.Name.Equals("Features"))
            {
                selectedItemParent = this.selectedItemInFeatureComponentTree.Parent.FullPathInTree;
            }

            Helper.AsyncBusyAction(
                () =>
                    {
                        // The delete runs inside the busy action so the main window reports busy
                        // during it; the parent is reselected only after the delete.
                        this.selectedItemInFeatureComponentTree.DeleteLinkedMapItems();
                        if (selectedItemParent != null)
                        {
                            TreeItemBase.SelectTreeItem(FeatureTree[0], selectedItemParent);
                        }
                    });
        }

        bool CanDeleteFeatureComponentOnFeatureComponentTree()
        {
            return
                !this.Msi.IsReadOnlyMode &&
                !GeneralConfig.MainWindowViewModel.IsBusy &&
                this.SelectedItemInFeatureComponentTree != null &&
                this.SelectedItemInFeatureComponentTree.Parent != null &&
                (this.SelectedItemInFeatureComponentTree.TreeItemType == TreeItemType.Component 
                || this.SelectedItemInFeatureComponentTree.TreeItemType == TreeItemType.Feature);
        }

        /// <summary>
        /// Opens the Component or Feature table at the row whose key is the selected item's name.
        /// If no row has that key, the table is opened with no row selected.
        /// </summary>
        private void GoToFeatureOrComponentTable(object param)
        {
            var treeItem = this.SelectedItemInFeatureComponentTree;
            if (treeItem == null || (treeItem.TreeItemType != TreeItemType.Component &&
                                    treeItem.TreeItemType != TreeItemType.Feature))
            {
                return;
            }

            MsiTable treeTable = null;
            switch (treeItem.TreeItemType)
            {
                case TreeItemType.Component:
                    treeTable = this.Msi.Tables[MsiStandardTables.Component];
                    break;
                case TreeItemType.Feature:
                    treeTable = this.Msi.Tables[MsiStandardTables.Feature];
                    break;
            }

            if (treeTable == null)
            {
                return;
            }

            // The lookup is by primary key; both outcomes go to the same method, and a null row
            // means only the table is selected.
            var foundedRow = treeTable.Rows.GetByKeys(treeItem.Name);
            if (foundedRow == null)
            {
                this.SelectTableAndRowAndJumpToTablesTab(treeTable, null);
            }
            else
            {
                this.SelectTableAndRowAndJumpToTablesTab(treeTable, foundedRow);
            }
        }

        bool CanGoToFeatureOrComponentTable()
        {
            var treeItem = this.SelectedItemInFeatureComponentTree;
            if (treeItem == null)
            {
                return false;
            }

            if (treeItem.TreeItemType == TreeItemType.Component ||
                  treeItem.TreeItemType == TreeItemType.Feature)
            {
                return true;
            }

            return false;
        }

        public bool CanGoToRegistryTable()
        {
            return this.Msi.Tables[MsiStandardTables.Registry] != null;
        }

        /// <summary>
        /// Opens FeatureComponents at the first link row for the selected component or feature; for
        /// other item types the row stays null and only the table is opened.
        /// </summary>
        void GoToFeatureComponentsTable(object param)
        {
            MsiTable table = this.Msi.Tables[MsiStandardTables.FeatureComponents];
            MsiRow rowToSelect = null;

            switch (this.SelectedItemInFeatureComponentTree.TreeItemType)
            {
                case TreeItemType.Component:
                    rowToSelect =
                        table.Rows.FirstOrDefault(
                            x => x["Component_"].ToString() == this.SelectedItemInFeatureComponentTree.Name);
                    break;
                case TreeItemType.Feature:
                    rowToSelect =
                        table.Rows.FirstOrDefault(
                            x => x["Feature_"].ToString() == this.SelectedItemInFeatureComponentTree.Name);
                    break;
            }

            SelectTableAndRowAndJumpToTablesTab(table, rowToSelect);
        }

        bool CanGoToFeatureComponentsTable()
        {
            return this.Msi != null && 
                   this.Msi.Tables[MsiStandardTables.FeatureComponents] != null && 
                   this.SelectedItemInFeatureComponentTree != null;
        }

        /// <summary>
        /// Finds the real msi row behind what a tab shows and opens it in the tables tab. The files
        /// and registry tabs show custom rows, so their OriginalTableName and OriginalKeys are
        /// mapped back to the real row through the lookup maps. Other tabs use the row view's own
        /// row and table.
        /// </summary>
        public void GoToTable(object param)
        {
            var tableViewModel = param as MsiTableViewModel;
            MsiRowView rowView = tableViewModel != null ? tableViewModel.SelectedRowView : null;
            
            MsiRow rowToSelect = null;
            MsiTable tableToSelect = null;
            if (GeneralConfig.MainWindowViewModel.SelectedTabType == EditorTabType.FilesTab)
            {
                if (rowView == null || rowView.Row == null)
                {
                    // With no file row selected on the files tab, the Directory row of the
                    // selected directory is opened instead.
                    var treeItem = this.FilesTabViewModel.SelectedDirectoryInTree;
                    if (treeItem == null)
                    {
                        return;
                    }

                    var selectedDirectory = treeItem.CurrentItem as DirectoryTreeItem;
                    if (selectedDirectory == null)
                    {
                        return;
                    }

                    tableToSelect = this.Msi.Tables[MsiStandardTables.Directory];
                    // The dictionary indexer needs the directory id to be a key of the Directory
                    // table.
                    rowToSelect = tableToSelect.Rows.DictionaryOfRows[selectedDirectory.DirectoryId];
                    SelectTableAndRowAndJumpToTablesTab(tableToSelect, rowToSelect);
                    return;
                }

                var selectedFileRow = rowView.Row as MsiCustomFileRow;
                if (selectedFileRow == null)
                {
                    return;
                }

                tableToSelect = this.Msi.Tables[selectedFileRow.OriginalTableName];
                // The first original key is the file's id, which is the key used in FileMap and
                // IniFileMap.
                string originalFileId = selectedFileRow.OriginalKeys.Keys.First();

                // Only File and IniFile rows are mapped; for other source tables the row stays
                // null and the fallback below uses the row view's own row.
                if (selectedFileRow.OriginalTableName == MsiStandardTables.File.ToString())
                {
                    rowToSelect = ((IMapItem)this.Msi.LookupMaps.FileMap[originalFileId]).CurrentMsiRow;
                }

                if (selectedFileRow.OriginalTableName == MsiStandardTables.IniFile.ToString())
                {
                    rowToSelect = ((IMapItem)this.Msi.LookupMaps.IniFileMap[originalFileId]).CurrentMsiRow;
                }
            }

            if (GeneralConfig.MainWindowViewModel.SelectedTabType == EditorTabType.RegistryTab)
            {
                // With no row selected on the registry tab, the Registry table is opened with no
                // row selected.
                if (rowView == null || rowView.Row == null)
                {
                    this.SelectTableAndRowAndJumpToTablesTab(this.Msi.Tables[MsiStandardTables.Registry], null);
                    return;
                }

                var selectedRegistryRow = rowView.Row as MsiCustomRegistryRow;
                if (selectedRegistryRow == null)
                {
                    return;
                }
                                
                string rgistryId = selectedRegistryRow.OriginalKeys.Keys.First();
                // The registry map gives the current row for that id, and its table becomes the
                // target.
                rowToSelect = this.Msi.LookupMaps.RegistryMap[rgistryId].CurrentMsiRow;

                if (rowToSelect != null)
                {
                    tableToSelect = rowToSelect.Table;
                }
            }

            // With no row, only the given table view model's table is opened, and a non-table
            // parameter does nothing.
            if (rowView == null || rowView.Row == null)
            {
                if (tableViewModel != null)
                {
                    this.SelectTableAndRowAndJumpToTablesTab(tableViewModel.Table, null);
                }

                return;
            }

            // When no tab-specific mapping gave a row and a table, the row view's own row and its
            // table are used.
            if (tableToSelect == null || rowToSelect == null)
            {
                rowToSelect = rowView.Row;
                tableToSelect = rowToSelect.Table;
            }

            if (tableToSelect == null || rowToSelect == null)
            {
                return;
            }

            this.SelectTableAndRowAndJumpToTablesTab(tableToSelect, rowToSelect);
        }

        bool CanAddPoint()
        {
            return Current != null;
        }

        /// <summary>
        /// An entry that is already bookmarked is not added again, and CurrentPointer then keeps
        /// its old value.
        /// </summary>
        void AddPoint()
        {
            if (!Pointers.Contains(Current))
            {
                Pointers.Add(Current);
                CurrentPointer = Current;
            }
        }

        /// <summary>
        /// Does nothing when the selected bookmark is not in the list, including when it is null.
        /// </summary>
        void RemovePoint()
        {
            if (Pointers.Contains(CurrentPointer))
            {
                Pointers.Remove(CurrentPointer);
            }
        }

        /// <summary>
        /// The placeholder entry undoes the whole history; any other entry replays the history up
        /// to and including that operation.
        /// </summary>
        public void JumpToSelected(OperationInfo op)
        {
            if (op == null)
            {
                return;
            }

            if (!op.IsNullOperation)
            {
                Msi.UndoRedoHistory.ReloadTill(op.Operation);
            }
            else
            {
                Msi.UndoRedoHistory.UndoHistory();
            }
        }
        /// <summary>
        ///  Switch Opearation and firing Unde/Redo
        /// </summary>
        internal void SwitchOperation(OperationInfo op, OperationInfo previousValue = null)
        {
            // Selecting the same entry again does nothing, which keeps the history from replaying
            // on a repeated selection.
            if (Current == previousValue)
            {
                return;
            }

            // The history is moved before the changed state is checked, so IsZeroState reflects
            // the entry just selected.
            JumpToSelected(op);

            //Change main window Title
            if (!IsChanged && !Msi.UndoRedoHistory.IsZeroState)
            
            {
                SetIsMsiChanged(true);
            }
            else if (IsChanged && Msi.UndoRedoHistory.IsZeroState)
            {
                SetIsMsiChanged(false);
            }
        }

        /// <summary>
        /// Handler for OperationChanged; it is attached by UpdateEvents.
        /// </summary>
        void UndoRedoHistoryOperationChanged(BaseUndoRedo baseUndoRedo)
        {
            if (Operations == null)
            {
                return;
            }

            bool isFound = false;
            // The matching entry is looked up on the UI thread. When the operation is not in the
            // list, the history jumps to the placeholder, which undoes everything.
            DispatcherHelper.CheckBeginInvokeOnUI(
                () =>
                {
                    foreach (OperationInfo info in Operations)
                    {
                        // Entries are matched by reference to the operation object they wrap.
                        if (info.Operation == baseUndoRedo)
                        {
                            Current = info;
                            isFound = true;
                            break;
                        }
                    }
                    //Get null OperationInfo
                    if (!isFound)
                    {
                        JumpToSelected(Operations[0]);
                    }
                });
        }

        /// <summary>
        /// Rebuilds Operations from the history's full list on the UI thread. The placeholder comes
        /// first, then one entry per operation, and Current is set to the entry wrapping the given
        /// current operation.
        /// </summary>
        void UndoRedoHistoryOperationReload(List<BaseUndoRedo> sender, BaseUndoRedo current)
        {
            if (sender == null || sender.Count < 0)
            {
                return;
            }

            DispatcherHelper.CheckBeginInvokeOnUI(
                () =>
                {
                    // Bookmarks are cleared too, since they refer to entries from the old list.
                    Operations.Clear();
                    Pointers.Clear();
                    SetNullOperation();

                    OperationInfo operation;
                    foreach (BaseUndoRedo baseOperation in sender)
                    {
                        operation = new OperationInfo(baseOperation) { TableName = baseOperation.TableName, };
                        Operations.Add(operation);
                        // The current operation is matched by reference as the list is rebuilt.
                        if (baseOperation == current)
                        {
                            Current = operation;
                        }
                    }

                    // A null current means the history sits at its zero state, so the placeholder
                    // at index 0 is selected.
                    if (current == null)
                    {
                        Current = Operations[0];
                    }

                    // The startStack check guards against reselecting forever; Current ends up on
                    // the last operation only when no reloaded operation matched and a current
                    // operation was given.
                    if (Current == null && !startStack) //endless loop guard
                    {
                        Current = Operations.Count > 0 ? Operations[Operations.Count - 1] : null;
                        startStack = false;
                    }
                });
        }

        /// <summary>
        /// Every new operation becomes the current entry.
        /// </summary>
        void UndoRedoHistoryOperationAdded(BaseUndoRedo sender)
        {
            if (Operations != null)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                    {
                        // The entry is added at the end and selected, so the list follows the
                        // newest operation.
                        Operations.Add(new OperationInfo(sender) { TableName = sender.TableName });
                        Current = Operations[Operations.Count - 1];
                    });
            }
        }

        /// <summary>
        /// Index 0 of Operations is always meant to be the placeholder for the zero state that
        /// JumpToSelected turns into a full undo; callers clear the list before calling this so the
        /// placeholder lands first.
        /// </summary>
        private void SetNullOperation()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(
                () =>
                {
                    Operations.Add(new OperationInfo(null));
                    Operations[0].TableName = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("OperationHistoryWindowClearSol");
                    Operations[0].IsNullOperation = true;
                });
        }

        /// <summary>
        /// Reads the name from the tables tab, which the first Reload creates.
        /// </summary>
        internal string GetSelectedTableName()
        {
            return this.TablesTab.SelectedTableName;
        }

        /// <summary>
        /// Selects a table in the tables tab by name; when no table has that name, the first one in
        /// the list is selected.
        /// </summary>
        internal void SelectTableByName(string tableName)
        {
            TableViewModel selectedTable = this.TablesTab.TableList.Tables.FirstOrDefault(x => x.TableName == tableName);
            if (selectedTable != null)
            {
                this.TablesTab.SelectedTable = selectedTable;
            }
            else
            {
                // An unknown name falls back to the first table in the list.
                this.TablesTab.SelectedTable = this.TablesTab.TableList.Tables[0];
            }
        }

        /// <summary>
        /// Opens a table in the tables tab and selects the row with the given key strings, then
        /// focuses the given column when one is named. A negative rowIndex looks the row up by keys
        /// alone. A wrong number of keys is logged and leaves only the table selected.
        /// </summary>
        internal void SelectTableRow(string tableName, string[] keys, string column, int rowIndex)
        {
            if (this.Msi == null || this.Msi.Tables == null)
            {
                return;
            }

            // The column mark on the row selected before is removed first, so the old cell does
            // not stay marked.
            if (this.TablesTab.SelectedTableViewModel.SelectedRowView != null)
            {
                this.TablesTab.SelectedTableViewModel.SelectedRowView.SelectedColumn = null;
            }

            // A table name that the msi does not know is logged, and nothing is selected.
            MsiTable msiTable = this.Msi.Tables[tableName];
            if (msiTable == null)
            {
                Tordadex.Common.Logging.Logger.Log(Tordadex.Common.Logging.LogLevel.Warning, "Unable to track validation result. Table '{0}' not found.", tableName);
                return;
            }

            this.SelectTableByName(tableName);

            // With no keys only the table is selected.
            if (keys.Length <= 0)
            {
              return;
            }

            MsiRowView rowView = null;
            try
            {
                // A negative rowIndex means the row is found by keys alone; otherwise the index
                // picks among rows that share the same keys.
                rowView = rowIndex < 0 ? msiTable.DefaultView.GetRowView(keys) : msiTable.DefaultView.GetRowViewWithIndex(keys, rowIndex);
            }
            catch (System.ArgumentException)
            {
                Tordadex.Common.Logging.Logger.Log(Tordadex.Common.Logging.LogLevel.Error, "Unable to track validation result. Error getting row by primary keys - primary keys count mismatch.");
                return;
            }

            if (column != null && rowView != null)
            {
                rowView.SelectedColumn = column;
                try
                {
                    // The cell is focused in the table the msi marks as selected, using the row's
                    // index and the column's index.
                    var selectedTable = this.Msi.Tables[this.Msi.SelectedTable];
                    // Failing to focus the cell leaves the row selection in effect.
                    selectedTable.SetCellFocus(rowView.Row.IndexOf, selectedTable.Columns[column].IndexOf);
                }
                catch (System.Exception)
                {
                }
            }

            // The row view is assigned even when it is null, which clears the row selection.
            this.TablesTab.SelectedTableViewModel.SelectedRowView = rowView;
        }

        /// <summary>
        /// Writes the changes as a transform and returns true on success. An MsiException shows an
        /// error in the status text and returns false, leaving the changed state and history as
        /// they were.
        /// </summary>
        internal bool SaveTransform(string fileName)
        {
            try
            {
                Msi.SaveTransform(fileName);

                // After a transform is saved the current history state becomes the new zero state,
                // so it counts as unchanged.
                Msi.UndoRedoHistory.ReloadZeroIndex();

                IsChanged = false;
                // Raises TransformChanged when no transform was applied before.
                IsTransformApplied = true;
                // The mutex name joins the transform path and the msi path with "|".
                GeneralConfig.ChangeMutex(string.Format("{0}|{1}", fileName, Msi.OriginalMsiFilePath));
            }
            catch (MsiException)
            {
                this.Msi.SetStatus(
                    TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorApplyTransformEmpty"));

                return false;
            }

            return true;
        }

        internal void LoadPlugin(PluginListItem plugin)
        {
            pluginHost.LoadPlugin(plugin);
        }

        /// <summary>
        /// Passes the cub file path straight to the msi; results come back through
        /// IceValidationResultsChanged.
        /// </summary>
        internal void Validate(string cubFile)
        {
            Msi.Validate(cubFile);
        }

        /// <summary>
        /// Jumps from a validation result to its source. Results with no table are ignored, and a
        /// result with no key or no column only opens its table. Otherwise the row is found by keys
        /// alone, as rowIndex is -1.
        /// </summary>
        private void SelectValidationResultSource(object parameter)
        {
            if (parameter == null)
            {
                return;
            }

            MsiIceValidationResult validation = parameter as MsiIceValidationResult;
            if (validation == null)
            {
                Logger.Log(LogLevel.Warning, "Unable to select validation result source. Received object is not MsiIceValidationResult");
                return;
            }

            if (string.IsNullOrEmpty(validation.Table))
            {
                return;
            }

            if (validation.Key == null || validation.Column == null)
            {
                SelectTableByName(validation.Table);
            }
            else
            {
                this.SelectTableRow(validation.Table, validation.Key, validation.Column, -1);
            }
        }

        /// <summary>
        /// Needs loaded lookups, a writable msi, a main window that is not busy, and a selected
        /// tree item with a parent that is not a component's child.
        /// </summary>
        bool CanImportFiles()
        {
            return
                this.Msi.LookupHelper != null &&
                this.Msi.LookupHelper.IsLoaded && 
                !this.Msi.IsReadOnlyMode &&
                !GeneralConfig.MainWindowViewModel.IsBusy &&
                this.SelectedItemInFeatureComponentTree != null &&
                this.SelectedItemInFeatureComponentTree.Parent != null &&
                this.SelectedItemInFeatureComponentTree.TreeItemType != TreeItemType.ComponentChild;
        }

        /// <summary>
        /// Opens the import wizard for the selected component or feature. For a component it passes
        /// the component's directory, feature and name; for a feature it passes empty directory and
        /// component. ShowDialog blocks, so the reselection after it runs once the wizard closes.
        /// </summary>
        void ImportFiles(object o)
        {
            if (selectedItemInFeatureComponentTree != null && selectedItemInFeatureComponentTree.GetType() == typeof(ComponentTreeItem))
            {
                // The target directory is the Directory_ value of the selected component's row.
                MsiRow tableRow = Msi.Tables[MsiStandardTables.Component].Rows.GetByKeys(SelectedItemInFeatureComponentTree.Name);
                string targetDirectory = tableRow["Directory_"].ToString();
                string parentComponentFeature = SelectedItemInFeatureComponentTree.Parent.Name;
                string parentComponentName = SelectedItemInFeatureComponentTree.Name;
                var importFileWizardModel = new ImportFilesWizard(
                    this.Msi,
                    targetDirectory,
                    parentComponentFeature,
                    parentComponentName);

                var wizard = new WizardWindow { Owner = GeneralConfig.MainWindow, DataContext = importFileWizardModel };
                // The wizard is added to DependentWindows before it is shown.
                DependentWindows.Add(wizard);

                wizard.ShowDialog();

                // After the wizard the component is found again by path because the tree may have
                // been rebuilt, and its "File" child is selected.
                var file = TreeItemBase.FindTreeItem(this.Msi.LookupMaps.FeatureMap.FeatureTree, SelectedItemInFeatureComponentTree.FullPathInTree, false).Children.FirstOrDefault(it => it.Name.Equals("File"));
                if (file != null)
                {
                    file.IsSelected = true;
                }
            }

            if (selectedItemInFeatureComponentTree != null && selectedItemInFeatureComponentTree.GetType() == typeof(FeatureTreeItem))
            {
                string nameOfParentFeature = SelectedItemInFeatureComponentTree.Name;
                // For a feature, empty directory and component names are passed, so the wizard
                // asks for them.
                var importFileWizardModel = new ImportFilesWizard(
                  this.Msi,
                  string.Empty,
                  nameOfParentFeature,
                  string.Empty);
                var wizard = new WizardWindow { Owner = GeneralConfig.MainWindow, DataContext = importFileWizardModel };
                DependentWindows.Add(wizard);
                wizard.ShowDialog();
                        
                // The feature is found again by path after the wizard, then selected and expanded
                // so the imported items show.
                TreeItemBase newComponent = TreeItemBase.FindTreeItem(this.Msi.LookupMaps.FeatureMap.FeatureTree, SelectedItemInFeatureComponentTree.FullPathInTree, false);

                if (newComponent != null)
                {
                    newComponent.IsSelected = true;
                    newComponent.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// The merge module wizard of the Tools menu: its settings step asks for the directory
        /// and the feature.
        /// </summary>
        void ImportMergeModules(object o)
        {
            // The wizard gets no directory or feature up front; its settings step asks for them.
            var wizard = new WizardWindow { Owner = GeneralConfig.MainWindow, DataContext = new ImportMergeModuleWizard(this.Msi, null, null) };
            DependentWindows.Add(wizard);
            wizard.ShowDialog();
        }

        void ImportRegFiles(object o)
        {
            // Reg import needs a feature-level parent: the selected item must be a feature's
            // child, i.e. a component or a nested feature.
            if (selectedItemInFeatureComponentTree == null || selectedItemInFeatureComponentTree.Parent.GetType() != typeof(FeatureTreeItem))
            {
                return;
            }

            // The title joins the translated window caption with the msi file name.
            string winTitle = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("WindowImportRegFile") + " " + Path.GetFileName(this.Msi.OriginalMsiFileName);

            // The window is found by its title, which holds the msi file name, so only one import
            // window per msi is open.
            var window = Application.Current.Windows.Cast<Window>().FirstOrDefault(x => x.Title == winTitle);
            if (window != null)
            {
                window.Activate();
                return;
            }

            try
            {
                var importFileWizardModel = new ImportRegFileViewModel(this.Msi);
                // The wizard starts by running the command that selects the .reg files.
                importFileWizardModel.ExecutedCommandOnShowForm = importFileWizardModel.SelectRegFileCommand;

                // The feature list entry matching the selected item's parent is preselected, or
                // null when none matches.
                importFileWizardModel.SelectedNewFeature = importFileWizardModel.FeatureList.FirstOrDefault(x => x.Name.Equals(selectedItemInFeatureComponentTree.Parent.Name));

                // For a feature, the feature is set; for a component, its parent feature and the
                // component itself are set as defaults.
                if (selectedItemInFeatureComponentTree.GetType() == typeof(FeatureTreeItem))
                {
                    importFileWizardModel.IsNoFeatureSelected = false;
                    importFileWizardModel.Feature = SelectedItemInFeatureComponentTree.Name;
                }
                else if (selectedItemInFeatureComponentTree.GetType() == typeof(ComponentTreeItem))
                {
                    importFileWizardModel.IsNoFeatureSelected = false;
                    importFileWizardModel.IsNoComponentSelected = false;
                    importFileWizardModel.Feature = SelectedItemInFeatureComponentTree.Parent.Name;
                    importFileWizardModel.DefaultComponent = selectedItemInFeatureComponentTree.Name;
                }
                
                // Several .reg files may be picked; a cancelled or closed dialog ends the import
                // with nothing changed.
                var openFileDialog = new OpenFileDialog { Filter = "Registry file (.reg)|*.reg", Multiselect = true };
                var result = openFileDialog.ShowDialog();
                if (result == false || result == null)
                {
                    return;
                }

                importFileWizardModel.FileNamesForParsing = openFileDialog.FileNames;
                var importWindow = new ImportRegFileWindow { Owner = GeneralConfig.MainWindow, DataContext = importFileWizardModel, Title = winTitle };
                importFileWizardModel.Window = importWindow;
                DependentWindows.Add(importWindow);
                importWindow.ShowDialog();

                // update trees to get all changes made by the import
                this.Msi.LookupMaps.FeatureMap.UpdateMap();
                // The feature map is updated and its tree rebuilt after the import window closes,
                // so the lookups below see the new items.
                this.Msi.LookupMaps.FeatureMap.UpdateTree(true);

                if (selectedItemInFeatureComponentTree.GetType() == typeof(FeatureTreeItem))
                {
                    TreeItemBase newFeature = TreeItemBase.FindTreeItem(this.Msi.LookupMaps.FeatureMap.FeatureTree, SelectedItemInFeatureComponentTree.FullPathInTree, false);

                    if (newFeature != null)
                    {
                        newFeature.IsSelected = true;
                        newFeature.IsExpanded = true;
                    }
                }
                if (selectedItemInFeatureComponentTree.GetType() == typeof(ComponentTreeItem))
                {
                    TreeItemBase newComponent = TreeItemBase.FindTreeItem(this.Msi.LookupMaps.FeatureMap.FeatureTree, SelectedItemInFeatureComponentTree.FullPathInTree, false);
                    // The selected component is found again by path and its "Registry" child is
                    // selected to show the imported values.
                    var regFile = newComponent.Children.FirstOrDefault(it => it.Name.Equals("Registry"));
                    if (regFile != null)
                    {
                        regFile.IsSelected = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during the import is logged, and the tree selection is left as it
                // was.
                Logger.Log(LogLevel.Error, e, string.Format("Error while import REG file "));
            }
        }

        /// <summary>
        /// Adds one registry row under the given key and records it for undo. The component comes
        /// from the argument, then from an existing row under the key, or else from a new component
        /// linked to a feature. With a new component, all new rows form one group operation. Any
        /// exception is logged, and a null key does nothing.
        /// </summary>
        public void AddRegistryValue(RegistryTreeItem treeKey, string name, string value, string component, string key = null)
        {
            try
            {
                if (treeKey == null)
                {
                    return;
                }

                AddRowOperation operation1 = null;
                AddRowOperation operation2 = null;
                MsiRow rfs = null;

                // A missing Registry table is created from the predefined schema first.
                MsiTable regTable = this.Msi.Tables["Registry"];
                if (regTable == null)
                {
                    regTable = this.Msi.AddPredefinedTable(MsiStandardTables.Registry);
                }

                MsiRow reg = regTable.NewRow();
                // The registry key id is "reg" followed by the 32 hex digits of a GUID with its
                // dashes removed. When a component is created it reuses this id as its own key and
                // key path.
                string regId = "reg" + Guid.NewGuid().ToString().Replace("-", string.Empty);
                reg["Registry"] = regId;
                // Root stores the hive as a short.
                reg["Root"] = (short)(int)treeKey.RegistryHive;
                if (key == null)
                {
                    // The key is the tree path without the hive name and its separator, e.g.
                    // "HKLM\\Software\\X" with hive HKLM gives "Software\\X"; an item with no
                    // separator is the hive itself and gives an empty key.
                    key = treeKey.FullPathInTree.Contains('\\')
                              ? treeKey.FullPathInTree.Substring(treeKey.RegistryHive.ToString().Length + 1)
                              : string.Empty;
                }
                reg["Key"] = key;
                reg["Name"] = name;
                reg["Value"] = value;

                if (!string.IsNullOrEmpty(component))
                {
                    reg["Component_"] = component;
                }
                else
                {
                    // When no component is given, one is borrowed from an existing registry row
                    // under this key with the same root. Only when there is none is a new
                    // component created.
                    var rs = treeKey.FindMapItemsInSubKeys().FirstOrDefault(
                        el => (short)el.CurrentMsiRow["Root"] == (short)(int)treeKey.RegistryHive);

                    if (rs != null)
                    {
                        reg["Component_"] = rs.CurrentMsiRow["Component_"];
                    }
                    else
                    {
                        // The Component table is looked up by name and used as is.
                        MsiTable componentTable = this.Msi.Tables["Component"];
                        MsiRow componentRow = componentTable.NewRow();
                        componentRow["Component"] = regId;
                        componentRow["ComponentId"] = Guid.NewGuid().ToString("B").ToUpper();
                        componentRow["Directory_"] = "TARGETDIR";
                        // Attributes 4 and KeyPath set to the registry row id make the registry
                        // entry the component's key path.
                        componentRow["Attributes"] = (short)4; 
                        componentRow["KeyPath"] = regId; 
                        operation1 = new AddRowOperation(componentRow);

                        MsiTable featureTable = this.Msi.Tables["Feature"];
                        // The new component is linked to the lowest-level top-level feature with a
                        // level above zero. Failing that, any feature with a level above zero is
                        // used, then the first feature. With no features at all the component
                        // stays unlinked.
                        IList<MsiRow> featureRows =
                            featureTable.Rows.Cast<MsiRow>().OrderBy(el => (short)el["Level"]).ToList();
                        // Features are sorted by level before choosing. For example, A at level 3
                        // with no parent, B at level 1 under A and C at level 0 sort as C, B, A;
                        // the first with a level above zero and no parent is A.
                        MsiRow optionalFeature =
                            featureRows.FirstOrDefault(
                                el => (short)el["Level"] > 0 && string.IsNullOrEmpty(el["Feature_Parent"].ToString()));
                        if (optionalFeature == null)
                        {
                            optionalFeature = featureRows.FirstOrDefault(el => (short)el["Level"] > 0) ??
                                              featureRows.FirstOrDefault();
                        }
                        if (optionalFeature != null)
                        {
                            MsiTable featureComponent = this.Msi.Tables["FeatureComponents"];
                            rfs = featureComponent.NewRow();
                            rfs["Feature_"] = optionalFeature["Feature"];
                            rfs["Component_"] = regId;
                            operation2 = new AddRowOperation(rfs);
                        }

                        reg["Component_"] = regId;
                    }
                }

                // The registry row's own operation is made in every case; it joins a group only
                // when a component was created.
                var operation = new AddRowOperation(reg);

                // Component, registry and feature link rows are grouped so that one undo reverts
                // all of them. The component is listed first so it exists before the registry row
                // that points to it.
                if (operation1 != null)
                {
                    var suboperations = new List<BaseUndoRedo> { operation1, operation };
                    var suboperationstring = new List<string>
                                                 {
                                                     string.Format("Registry: {0}", regId),
                                                     string.Format("Component: {0}", regId)
                                                 };

                    if (operation2 != null)
                    {
                        suboperations.Add(operation2);
                        suboperationstring.Add(string.Format("FeatureComponents: {0}; {1}", rfs[0], regId));
                    }

                    var groupOperation =
                        new GroupOperation(
                            suboperations,
                            this.Msi,
                            string.Format("Create Registry Key '{0}'. Suboperations:", key),
                            "Registry",
                            suboperationstring);

                    // The group is recorded in the Registry table's history and then run.
                    regTable.UndoRedoHistory.Do(groupOperation);
                    groupOperation.Do();
                }
                else
                {
                    // With an existing or given component, only the registry row is added, as a
                    // single operation.
                    regTable.UndoRedoHistory.Do(operation);
                    operation.Do();
                }
            }
            catch (Exception e)
            {
                Logger.Log(LogLevel.Error, e, "MsiViewModel class, AddRegistryValue method");
            }
        }

        /// <summary>
        /// Adds a child key under the given registry item with the first free name. A registry row
        /// for the key itself is added, then the new child is selected and put in edit mode so the
        /// user can rename it.
        /// </summary>
        void CreateRegistryKey(object param)
        {
            RegistryTreeItem treeItem = param as RegistryTreeItem;
            if (treeItem == null)
            {
                return;
            }

            // Names go "newKey", "newKey1", "newKey2" until no sibling has the name; the Substring
            // keeps the base of 6 characters.
            string newKeyName = "newKey";
            int lenght = newKeyName.Length;
            int i = 0;
            // A key with no children skips the loop, so the first name is "newKey".
            while (treeItem.Children != null &&
                   treeItem.Children.FirstOrDefault(el => string.Equals(el.Name, newKeyName)) != null)
            {
                i++;
                newKeyName = newKeyName.Substring(0, lenght) + i;
            }

            // The hive name is stripped, leaving either empty for the hive itself or a leading
            // separator that Substring(1) drops.
            string shortPath = treeItem.FullPathInTree.Substring(treeItem.RegistryHive.ToString().Length);

            // For the hive itself the key is just the new name. Otherwise, for "HKLM\\Software",
            // the short path "\\Software" gives "Software\\newKey".
            var key = shortPath.Length == 0 ? newKeyName : shortPath.Substring(1) + "\\" + newKeyName;

            // A name of "+" with no value makes the row stand for the key alone.
            AddRegistryValue(treeItem, "+", null, null, key);

            // The new child is selected only if the tree already holds it under the parent item
            // when AddRegistryValue returns.
            var newKey = treeItem.Children.FirstOrDefault(el => string.Equals(el.Name, newKeyName));
            if (newKey != null)
            {
                newKey.IsSelected = true;
                newKey.IsInEdit = true;
            }
        }

        /// <summary>
        /// Deletes the map items of the given key inside a busy action; a parameter that is not a
        /// RegistryTreeItem does nothing.
        /// </summary>
        void DeleteRegistryKey(object param)
        {
            RegistryTreeItem treeItem = param as RegistryTreeItem;
            if (treeItem == null)
            {
                return;
            }

            Helper.AsyncBusyAction(treeItem.DeleteLinkedMapItems);
        }

        /// <summary>
        /// Puts a registry key into edit mode and clears any cancel flag; hive nodes, where Depth
        /// is zero, cannot be renamed.
        /// </summary>
        void RenameRegistryKey(object param)
        {
            var registryTreeItem = param as RegistryTreeItem;
            if (registryTreeItem != null && registryTreeItem.Depth > 0)
            {
                registryTreeItem.IsInEdit = true;
                registryTreeItem.IsCancelEdit = false;
            }
        }

        /// <summary>
        /// Sets the cancel flag before leaving edit mode, so ending the edit is seen as a cancel
        /// rather than a rename.
        /// </summary>
        void CancelRenameRegistryKey(object param)
        {
            var registryTreeItem = param as RegistryTreeItem;
            if (registryTreeItem != null && registryTreeItem.Depth > 0)
            {
                registryTreeItem.IsCancelEdit = true;
                registryTreeItem.IsInEdit = false;
            }
        }

        /// <summary>
        /// Needs loaded lookups, a writable msi, a main window that is not busy, and a selected
        /// item with a parent.
        /// </summary>
        bool CanRenameFeatureComponent()
        {
            return this.Msi.LookupHelper != null &&
                   this.Msi.LookupHelper.IsLoaded &&
                   !this.Msi.IsReadOnlyMode &&
                   !GeneralConfig.MainWindowViewModel.IsBusy &&
                   this.SelectedItemInFeatureComponentTree != null &&
                   this.SelectedItemInFeatureComponentTree.Parent != null;
        }

        /// <summary>
        /// Depends only on loaded lookups, a writable msi and a main window that is not busy; the
        /// selection is checked by CreateNewChildFeature itself.
        /// </summary>
        bool CanCreateNewChildFeature()
        {
            return this.Msi.LookupHelper != null &&
                   this.Msi.LookupHelper.IsLoaded &&
                   !this.Msi.IsReadOnlyMode &&
                   !GeneralConfig.MainWindowViewModel.IsBusy;
        }

        bool CanCreateNewComponent()
        {
            return this.Msi.LookupHelper != null &&
                   this.Msi.LookupHelper.IsLoaded &&
                   !this.Msi.IsReadOnlyMode &&
                   !GeneralConfig.MainWindowViewModel.IsBusy &&
                   this.SelectedItemInFeatureComponentTree != null &&
                   this.SelectedItemInFeatureComponentTree.Parent != null &&
                   this.SelectedItemInFeatureComponentTree.TreeItemType != TreeItemType.ComponentChild;
        }

        /// <summary>
        /// Only components and features enter edit mode; other tree items are left as they are.
        /// </summary>
        void RenameFeatureComponent(object param)
        {
            var treeItem = param as TreeItemBase;
            if (treeItem != null)
            {
                if (treeItem.TreeItemType == TreeItemType.Component ||
                    treeItem.TreeItemType == TreeItemType.Feature)
                {
                    treeItem.IsInEdit = true;
                    treeItem.IsCancelEdit = false;
                }
            }
        }

        /// <summary>
        /// Stores a file chosen by the user in a binary cell as an undoable edit. The cell gets an
        /// MsiBinary with the file's path and size, not its bytes.
        /// </summary>
        void LoadBinaryFromFile(object parameter)
        {
            var cellParameters = parameter as CellParameters;
            if (cellParameters == null)
            {
                return;
            }

            var ofd = new OpenFileDialog { Filter = "All files (*.*)|*.*" };

            bool? result = ofd.ShowDialog();
            // A null dialog result is not caught here, so only an explicit false cancels.
            if (result == false)
            {
                return;
            }

            // A table name the msi does not know ends the command after the dialog.
            MsiTable selectedTable = Msi.Tables[cellParameters.TableName];

            if (selectedTable == null)
            {
                return;
            }

            var inputFileInfo = new FileInfo(ofd.FileName);
            // The file is opened with no sharing only to check that it can be read; it is closed
            // at once and the cell keeps just the path and size.
            FileStream fs = null;
            try
            {
                fs = inputFileInfo.Open(System.IO.FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException e)
            {
                NotificationSupervisor.ShowCommonNotification(
                               TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorBinaryReading"),
                               e.Message,
                               IconType.Error,
                               false);

                return;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }

            var msiBind = new MsiBinary
                           {
                               FilePath = ofd.FileName,
                               Size = inputFileInfo.Length
                           };
            // The row is taken by index and the column by name; the old cell value is passed to
            // the edit so undo can restore it.
            MsiRow row = selectedTable.Rows[cellParameters.RowIndex];
            MsiColumn column = selectedTable.Columns[cellParameters.ColumnName];
            var operation = new EditCellOperation(row, column, row[column.IndexOf], msiBind);
            // Here the edit is run first and then recorded in the history.
            operation.Do();
            this.Msi.UndoRedoHistory.Do(operation);
        }

        /// <summary>
        /// Writes a binary cell to a file the user chooses. The suggested name and extension come
        /// from the row's Name column, and the extension also picks the matching filter.
        /// </summary>
        void SaveBinaryToFile(object parameter)
        {
            var cellParameters = parameter as CellParameters;
            if (cellParameters == null)
            {
                return;
            }

            string defaultExtension = string.Empty;
            // The row is taken by index from the named table, and it must have a Name column.
            MsiRow row = Msi.Tables[cellParameters.TableName].Rows[cellParameters.RowIndex];
            // The suggested file name comes from the row's Name column, and "file" is used when
            // that is empty.
            string extension = Path.GetExtension(row["Name"].ToString());
            string fileName = Path.GetFileNameWithoutExtension(row["Name"].ToString());
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "file";
            }

            if (!string.IsNullOrEmpty(extension))
            {
                defaultExtension = extension;
            }

            var sfd = new SaveFileDialog
                          {
                              FileName = fileName,
                              DefaultExt = defaultExtension,
                              Filter =
                                  "All files(*.*)|*.*|Executable files(*.exe)|*.exe|VBScript file(*.vbs)|*.vbs|" +
                                  "JScript file(*.js)|*.js|Dynamic library(*.dll)|*.dll|Icon file(*.ico)|*.ico"
                          };

            if (!string.IsNullOrEmpty(defaultExtension))
            {
                // These indexes are 1-based and follow the order of the filter string above, so a
                // change to either must be mirrored in the other.
                switch (defaultExtension.ToLower())
                {
                    case ".exe":
                        sfd.FilterIndex = 2;
                        break;
                    case ".vbs":
                        sfd.FilterIndex = 3;
                        break;
                    case ".js":
                        sfd.FilterIndex = 4;
                        break;
                    case ".dll":
                        sfd.FilterIndex = 5;
                        break;
                    case ".ico":
                        sfd.FilterIndex = 6;
                        break;
                    default:
                        sfd.FilterIndex = 1;
                        break;
                }
            }

            // Only an explicit false cancels; the msi then writes the cell's data to the chosen
            // path.
            bool? result = sfd.ShowDialog();
            if (result == false)
            {
                return;
            }

            try
            {
                this.Msi.SaveBinaryToFile(
                    cellParameters.TableName,
                    cellParameters.RowIndex,
                    cellParameters.ColumnName,
                    sfd.FileName);
            }
            catch (IOException e)
            {
                // Write errors are shown as a notification, and nothing else is changed.
                NotificationSupervisor.ShowCommonNotification(
                               TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorBinaryWriting"),
                               e.Message,
                               IconType.Error,
                               false);
            }
        }

        /// <summary>
        /// Flips between Visible and Collapsed; any other value becomes Visible.
        /// </summary>
        private void ChangeControlsVisibility(object parameter)
        {
            IsGridAndStatusVisible = IsGridAndStatusVisible == Visibility.Visible
                                         ? Visibility.Collapsed
                                         : Visibility.Visible;
        }

        /// <summary>
        /// Target of the dispatcher call queued by OnMsiStatusChanged.
        /// </summary>
        private void UpdateMsiStatus(string status)
        {
            this.StatusInfo = status;
        }

        internal void UpdateIceValidationResults()
        {
            // Property change is raised only when the counts differ, which matches the incremental
            // rebuild in IceValidationResults.
            if (iceValidationResultExts != null &&
                this.Msi.IceValidationResults.Count == iceValidationResultExts.Count)
            {
                return;
            }

            this.OnPropertyChanged("IceValidationResults");
        }

        /// <summary>
        /// Takes the changed state from the msi that raised the event, so the sender must be an
        /// Msi.
        /// </summary>
        void OnTableListChanged(object sender, TableListChangedEventArgs e)
        {
            // Validation changes tables but should not mark the package as changed.
            if (this.Msi.IsValidating)
            {
                return;
            }

            IsChanged = ((Msi)sender).IsChanged;
        }

        /// <summary>
        /// Cell edits, added or deleted rows and the tabs' edits reach the title and the close
        /// question here.
        /// </summary>
        void OnMsiChanged(MsiTable table, MsiRow row, MsiColumn column, MsiChangeType changeType)
        {
            // The changed state is read from the msi, so an edit that brings it back to unchanged
            // also clears the flag.
            IsChanged = this.Msi.IsChanged;
        }

        /// <summary>
        /// Returns early when there is no running application, for example while it shuts down.
        /// </summary>
        private void OnMsiStatusChanged(string status)
        {
            if (Application.Current == null)
            {
                return;
            }

            // The comparing error is shown both as a notification and as the status text.
            if (status.Equals(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ComparingError")))
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                NotificationSupervisor.ShowCommonNotification(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("MessageTitleError"), TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ComparingError"), IconType.Error, false));
            }

            // Status changes may come from worker threads, so the status text is set through the
            // dispatcher at DataBind priority.
            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action<string>(UpdateMsiStatus), status);
            }
        }

        /// <summary>
        /// Queues UpdateIceValidationResults on the UI dispatcher at DataBind priority, since
        /// results may arrive from a worker thread.
        /// </summary>
        void OnIceValidationResultsChanged(Msi sender)
        {
            if (Application.Current == null)
            {
                return;
            }

            if (Application.Current.Dispatcher != null)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(UpdateIceValidationResults));
            }
        }

        /// <summary>
        /// Adding a table marks the msi changed without asking the msi.
        /// </summary>
        void OnTableAdded(object sender, EventArgs e)
        {
            IsChanged = true;
        }

        void OnFeatureMapsUpdated(object sender, EventArgs e)
        {
            // The feature tree is not rebuilt until the directory tree exists.
            if (this.Msi == null || this.Msi.LookupMaps.DirectoryMap.DirectoryTree == null)
            {
                return;
            }

            // The tree is read here, on the caller's thread, and the copy is built on the UI
            // thread.
            var features = this.Msi.LookupMaps.FeatureMap.FeatureTree;
            DispatcherHelper.CheckBeginInvokeOnUI(
                () =>
                {
                    if (features == null)
                    {
                        return;
                    }

                    // The bound collection is replaced with a new one holding the map's top-level
                    // features.
                    FeatureTree = new ObservableCollection<FeatureTreeItem>(features);

                    // An empty feature tree clears the selection so no command acts on a stale
                    // item.
                    if (FeatureTree == null || !FeatureTree.Any())
                    {
                        SelectedItemInFeatureComponentTree = null;
                    }
                });
        }

        /// <summary>
        /// The registry tab lists the values of the selected key and the keys below it.
        /// </summary>
        void FilterRegistryValues()
        {
            // For example, selecting "HKLM\\Software" collects the ids of the map items in that
            // key and its sub-keys, and the custom table shows only rows with those ids. A null
            // selection sets the ids to null.
            this.Msi.RegistryCustomTable.SelectedItemIDs = this.selectedRegistryInTree == null ? null : new HashSet<string>(this.selectedRegistryInTree.FindMapItemsInSubKeys().Select(item => item.MapItemId));
        }

        /// <summary>
        /// Handler for lookup and feature map updates; it does nothing until the registry tree
        /// exists.
        /// </summary>
        void OnRegistryMapsUpdated(object sender, EventArgs e)
        {
            if (this.Msi == null || this.Msi.LookupMaps.RegistryMap.RegistryTree == null)
            {
                return;
            }

            var registry = this.Msi.LookupMaps.RegistryMap.RegistryTree;
            DispatcherHelper.CheckBeginInvokeOnUI(
                () =>
                {
                    RegistryTree = new ObservableCollection<RegistryTreeItem>(registry);
                    // The filter is applied again on the new tree, since the selected key's map
                    // items may have changed.
                    this.FilterRegistryValues();
                    // The first hive is selected only when nothing is selected yet.
                    if (SelectedRegistryInTree == null && RegistryTree.Count > 0)
                    {
                        RegistryTreeItem firstNode = RegistryTree.FirstOrDefault();
                        if (firstNode != null)
                        {
                            firstNode.IsSelected = true;
                        }
                    }
                });
        }

        public void SelectTableAndRowAndJumpToTablesTab(MsiTable tableToSelect, MsiRow row)
        {
            // An empty target table is shown only when empty tables are visible.
            if (tableToSelect.IsEmpty)
            {
                this.ShowEmptyTables = true;
            }

            // The name is read before any change, so the checks below compare against the table
            // that was selected when the call began.
            string selectedTableName = this.GetSelectedTableName();
            // When no row is asked for and the table is already selected, only the tab changes.
            if (row == null && selectedTableName == tableToSelect.TableName)
            {
                GeneralConfig.MainWindowViewModel.SelectedTabType = EditorTabType.TablesTab;
                return;
            }
            
            // The flag on the table's view asks for the tables tab to be shown once the selection
            // of this table is done.
            tableToSelect.DefaultView.NeedToSelectTablesTab = true;
            // When the table was already selected, the tab is switched here, since selecting it
            // again changes nothing.
            this.MsiSelectTable(tableToSelect, row, null);
            if (selectedTableName == tableToSelect.TableName)
            {
                GeneralConfig.MainWindowViewModel.SelectedTabType = EditorTabType.TablesTab;
            }
        }

        /// <summary>
        /// Sets the cancel flag before leaving edit mode, so the edit ends without renaming.
        /// </summary>
        void CancelRenameFeatureComponent(object param)
        {
            var treeItem = param as TreeItemBase;
            if (treeItem != null)
            {
                treeItem.IsCancelEdit = true;
                treeItem.IsInEdit = false;
            }
        }

        bool CanCancelRenameFeatureComponent()
        {
            return true;
        }

        /// <summary>
        /// Shared by the rename and cancel-rename commands for registry keys.
        /// </summary>
        bool CanRenameRegistryKey()
        {
            return this.Msi.LookupHelper != null &&
                   this.Msi.LookupHelper.IsLoaded &&
                   !this.Msi.IsReadOnlyMode &&
                   !GeneralConfig.MainWindowViewModel.IsBusy;
        }

        bool CanDeleteRegistryKey()
        {
            return this.Msi.LookupHelper != null &&
                   this.Msi.LookupHelper.IsLoaded &&
                   !this.Msi.IsReadOnlyMode &&
                   this.SelectedRegistryInTree != null &&
                   !GeneralConfig.MainWindowViewModel.IsBusy &&
                   this.SelectedRegistryInTree.Depth > 0;
        }

        /// <summary>
        /// Creating a key does not check the busy state, unlike deleting or renaming one.
        /// </summary>
        bool CanCreateSubItemInTree()
        {
            return this.Msi.LookupHelper != null &&
                   this.Msi.LookupHelper.IsLoaded &&
                   !this.Msi.IsReadOnlyMode;
        }

        /// <summary>
        /// Opens a table, and a row or cell when given, in the tables tab. It is both the handler
        /// for the msi's SelectTable event and the public way to do this. It does nothing until the
        /// tables tab has a selected table, and it records the table name as the msi's selected
        /// table.
        /// </summary>
        public void MsiSelectTable(MsiTable sender, MsiRow row, MsiColumn column = null)
        {
            if (sender != null)
            {
                // With no table selected yet, nothing is done.
                if (string.IsNullOrEmpty(this.TablesTab.SelectedTableName))
                {
                    return;
                }

                if (this.TablesTab.SelectedTableName.Equals(sender.TableName))
                {
                    // The table that is already shown has its layout updated.
                    sender.UpdateLayout();
                }

                if (row == null && column == null)
                {
                    this.SelectTableByName(sender.TableName);
                }
                else
                {
                    // Row keys are turned into strings in column order for the lookup by keys.
                    string[] keys = new string[row.Keys.Length];
                    for (var i = 0; i < row.Keys.Length; i++)
                    {
                        keys[i] = row.Keys[i].ToString();
                    }

                    if (column != null)
                    {
                        // The row's index is passed, which is zero or more, so the row is found by
                        // keys and index among rows with the same keys.
                        this.SelectTableRow(sender.TableName, keys, column.ColumnName, row.IndexOf);
                    }
                    else
                    {
                        this.SelectTableRow(sender.TableName, keys, null, row.IndexOf);
                    }
                }
            }

            if (sender != null)
            {
                this.Msi.SelectedTable = sender.TableName;
            }
        }

        /// <summary>
        /// Gives code outside this class a way to set IsChanged, whose setter is private.
        /// </summary>
        internal void SetIsMsiChanged(bool p)
        {
            this.IsChanged = p;
        }

        #region MSI CHANGES

        /// <summary>
        /// Handler for OnCompletelyLoaded; the custom tables and CompletelyLoaded are read again
        /// once loading ends.
        /// </summary>
        public void OnMsiCompletelyLoaded(object sender, EventArgs e)
        {   
            this.OnPropertyChanged("RegistryCustomTable");
            this.OnPropertyChanged("PropertyCustomTable");
            this.OnPropertyChanged("CompletelyLoaded");
        }

        /// <summary>
        /// Handler for LookupsUpdated; LookupMaps is announced so bindings see the maps once they
        /// report loaded.
        /// </summary>
        public void OnLookupsUpdated(object sender, EventArgs e)
        {
            this.OnPropertyChanged("RegistryCustomTable");
            this.OnPropertyChanged("PropertyCustomTable");
            this.OnPropertyChanged("LookupMaps");
        }

        #endregion

        public string FirstAppliedTransfrom { get; set; }
        public string PathToSaveTransform { get; set; }

        /// <summary>
        /// Each handler is removed before it is added, so calling this from every Reload leaves
        /// exactly one of each on the history.
        /// </summary>
        public void UpdateEvents()
        {
            Msi.UndoRedoHistory.OperationAdded -= UndoRedoHistoryOperationAdded;
            Msi.UndoRedoHistory.OperationAdded += UndoRedoHistoryOperationAdded;

            Msi.UndoRedoHistory.OperationReload -= UndoRedoHistoryOperationReload;
            Msi.UndoRedoHistory.OperationReload += UndoRedoHistoryOperationReload;

            Msi.UndoRedoHistory.OperationChanged -= UndoRedoHistoryOperationChanged;
            Msi.UndoRedoHistory.OperationChanged += UndoRedoHistoryOperationChanged;
        }

        public delegate void TransformChangedEventHandler();

        public delegate void TitleChangedDelegate();

        public delegate void TableListChangedEventHandler();
    }
}
