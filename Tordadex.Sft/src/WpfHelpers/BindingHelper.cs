/*
 * Holds one shared set of bindable state for the main window: package settings, the package
 * counters and their display strings, the log list, the option sections and the exclusion list.
 * Every setter raises change notifications through the base class, often for a second, derived
 * property as well, so bound controls re-read both. Log entries are kept twice: a plain list
 * guarded by a lock that any thread may append to, and an observable copy that is changed only on
 * the UI dispatcher. A tree-focus command walks data items up to their root to find the nearest
 * enabled tree container and focus it.
 */
namespace Tordadex.Sft.WpfHelpers {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Controls;

	using System.Windows.Data;
	using System.Windows.Input;

	using Debug;

	using Tordadex.Sft.OptionsExplorer;
	using Tordadex.Sft.Process;
	using Tordadex.Sft.Process.OSD;

	using BusinessLayer.Snapshots;
	using Section = Tordadex.Sft.OptionsExplorer.Section;

	public class BindingHelper : PropertyNotifier {
		/// <summary>
		/// Created eagerly and reached only through Instance, since the constructor is private, so
		/// every binding and caller shares the same collections and flags.
		/// </summary>
		private static readonly BindingHelper _instance = new BindingHelper();

		private string _packageName;
		private string _outputFolder;

		private bool? createMsiPackage;
		private bool? compressPackage;

		private string _assetDir;

		private bool _saveMenuItemEnabled;

		private string _comments;

		private bool _osdExpertMode;
		private bool _expertMode;

		public delegate void ScrollLogToEnd();

		private SoftPkg _selectedOsd;

		public static ScrollLogToEnd ScrollLog;

		private BindingHelper() {
			this._sections = new List<Section>();
			this.Sections = new ListCollectionView(this._sections);
			this._logs = new List<CommonLog>();
			// The observable collection is built from the list's current items, so from here on
			// the two lists change separately: _logs under the lock and Logs on the dispatcher.
			this.Logs = new System.Collections.ObjectModel.ObservableCollection<CommonLog>(this._logs);
			this.canExtract = false;
			this.PropertiesInspectorExclusions = new System.Collections.ObjectModel.ObservableCollection<ExclusionItem>();
			this.LockedFiles = new List<SftFileEntity>();
			this.ExtractedFilesPathes = new List<string>();
		}

		public static BindingHelper Instance {
			get {
				return _instance;
			}
		}

		public string PackageName {
			get {
				return this._packageName;
			}
			set {
				if (this._packageName == value) {
					return;
				}
				// A null and an empty name count as the same value, so switching between them
				// raises no notification.
				if (string.IsNullOrEmpty(this._packageName) && string.IsNullOrEmpty(value)) {
					return;
				}
				this._packageName = value;
				this.RaisePropertyChanged("PackageName");
				// The name feeds the SaveMenuItemEnabled rule, so that property is re-announced
				// too.
				this.RaisePropertyChanged("SaveMenuItemEnabled");
			}
		}

		public string OldPackageName { get; set; }

		public string OutputFolder {
			get {
				return this._outputFolder;
			}
			set {
				if (this._outputFolder == value) {
					return;
				}
				this._outputFolder = value;
				this.RaisePropertyChanged("OutputFolder");
				this.RaisePropertyChanged("SaveMenuItemEnabled");
			}
		}

		public bool? CreateMsiPackage {
			get {
				// A null stored value reads as false, but the setter compares the raw field, so
				// assigning false over null still stores false and raises a change.
				if (this.createMsiPackage.HasValue && this.createMsiPackage.Value) {
					return true;
				}
				else {
					return false;
				}
			}
			set {
				if (this.createMsiPackage == value) {
					return;
				}
				this.createMsiPackage = value;
				this.RaisePropertyChanged("CreateMsiPackage");
			}
		}

		public bool? CompressPackage {
			get {
				if (this.compressPackage.HasValue && this.compressPackage.Value) {
					return true;
				}
				else {
					return false;
				}
			}
			set {
				if (this.compressPackage == value) {
					return;
				}
				this.compressPackage = value;
				this.RaisePropertyChanged("CompressPackage");
			}
		}

		public string AssetDir {
			get {
				return this._assetDir;
			}
			set {
				if (this._assetDir == value) {
					return;
				}
				this._assetDir = value;
				this.RaisePropertyChanged("AssetDir");
				this.RaisePropertyChanged("SaveMenuItemEnabled");
			}
		}

		public void RefreshSaveMenuItemEnabled() {
			this.RaisePropertyChanged("SaveMenuItemEnabled");
		}

		public bool SaveMenuItemEnabled
		{
			get {
				// The getter recomputes the value on every read and overwrites the field, so a
				// value assigned through the setter only lasts until the next read. Saving needs
				// an output folder and at least one OSD file, and a package name as well whenever
				// EntitiesContainer.Entities is set.
				this._saveMenuItemEnabled = !string.IsNullOrEmpty(this._outputFolder) &&
					EntitiesContainer.OsdFiles != null &&
					EntitiesContainer.OsdFiles.Count > 0;

				if (EntitiesContainer.Entities != null) {
					this._saveMenuItemEnabled &= !string.IsNullOrEmpty(this._packageName);
				}

				return this._saveMenuItemEnabled;
			}
			set {
				if (this._saveMenuItemEnabled == value) {
					return;
				}
				this._saveMenuItemEnabled = value;
				this.RaisePropertyChanged("SaveMenuItemEnabled");
			}
		}

		public string Comments {
			get {
				return this._comments;
			}
			set {
				if (this._comments == value) {
					return;
				}
				this._comments = value;
				this.RaisePropertyChanged("Comments");
			}
		}

		public bool OsdExpertMode {
			get {
				return this._osdExpertMode;
			}
			set {
				if (this._osdExpertMode == value) {
					return;
				}
				this._osdExpertMode = value;
				this.RaisePropertyChanged("OsdExpertMode");
				this.RaisePropertyChanged("OsdExpertModeInverted");
			}
		}

		public bool OsdExpertModeInverted {
			get {
				// Both properties share _osdExpertMode, and each setter raises both names so
				// controls bound to either one stay in step.
				return !this._osdExpertMode;
			}
			set {
				if (this._osdExpertMode == !value) {
					return;
				}
				this._osdExpertMode = !value;
				this.RaisePropertyChanged("OsdExpertMode");
				this.RaisePropertyChanged("OsdExpertModeInverted");
			}
		}

		public bool ExpertMode {
			get {
				return this._expertMode;
			}
			set {
				if (this._expertMode == value) {
					return;
				}
				this._expertMode = value;
				this.RaisePropertyChanged("ExpertMode");
			}
		}

		public SoftPkg SelectedOsd {
			get {
				// On first read with no selection, the first OSD file becomes the selection and a
				// change is raised from inside the getter.
				if (this._selectedOsd == null
					&& EntitiesContainer.OsdFiles != null
					&& EntitiesContainer.OsdFiles.Count > 0
					) {
					this._selectedOsd = EntitiesContainer.OsdFiles[0];
					this.RaisePropertyChanged("SelectedOsd");
				}

				return this._selectedOsd;
			}
			set {
				if (EntitiesContainer.OsdFiles != null
					&& EntitiesContainer.OsdFiles.Count > 0
					&& value != null
					) {
					this._selectedOsd = value;
				}
				else {
					this._selectedOsd = value;
				}

				// The change is raised even when the same value is assigned again.
				this.RaisePropertyChanged("SelectedOsd");
			}
		}

		private bool _debugAutoScroll = true;
		public bool DebugAutoScroll {
			get {
				return this._debugAutoScroll;
			}
			set {
				if (this._debugAutoScroll == value) {
					return;
				}
				this._debugAutoScroll = value;
				// Turning auto-scroll on scrolls to the end at once; ScrollLog is invoked
				// directly, so it must be assigned before this becomes true.
				if (this._debugAutoScroll) {
					ScrollLog();
				}
				this.RaisePropertyChanged("DebugAutoScroll");
			}
		}

		private bool _logExpanded = true;
		public bool LogExpanded {
			get {
				return this._logExpanded;
			}
			set {
				if (this._logExpanded == value) {
					return;
				}
				this._logExpanded = value;
				this.RaisePropertyChanged("LogExpanded");
			}
		}

		private List<CommonLog> _logs { get; set; }
		private readonly object _logsLock = new object();
		public System.Windows.Threading.Dispatcher AppDispatcher { get; set; }
		public System.Collections.ObjectModel.ObservableCollection<CommonLog> Logs { get; set; }

		/// <summary>
		/// Safe to call from any thread: the plain list is appended under the lock, and the
		/// observable copy is updated asynchronously on AppDispatcher, which must be set first.
		/// Entries are added to Logs in the order the dispatcher runs the queued actions.
		/// </summary>
		public void AddLog(CommonLog item) {
			if (this._logs != null) {
				lock (this._logsLock) {
					this._logs.Add(item);
				}

				// BeginInvoke returns at once, so the caller never waits for the UI to render the
				// new entry.
				this.AppDispatcher.BeginInvoke(
					System.Windows.Threading.DispatcherPriority.Render,
					(Action)(() => {
						this.Logs.Add(item);

						if (this.DebugAutoScroll) {
							ScrollLog();
						}
					})
				);
			}
		}

		/// <summary>
		/// Unlike AddLog this waits for the UI. Because Background runs below Render, entries
		/// already queued by AddLog are added to Logs before the clear runs, so they are removed as
		/// well.
		/// </summary>
		public void ClearLog() {
			lock (this._logsLock) {
				this._logs.Clear();
			}

			this.AppDispatcher.Invoke(
				System.Windows.Threading.DispatcherPriority.Background,
				(Action)(() => {
					this.Logs.Clear();

					if (this.DebugAutoScroll) {
						ScrollLog();
					}
				})
			);
		}
		/// <summary>
		/// Re-announces every counter and its display string in one go, for when the values behind
		/// them changed without their setters being called.
		/// </summary>
		public void UpdateProperties() {
			this.RaisePropertyChanged("ServicesCount");
			this.RaisePropertyChanged("ServicesCountStr");
			this.RaisePropertyChanged("Size");
			this.RaisePropertyChanged("SizeStr");
			this.RaisePropertyChanged("RegKeys");
			this.RaisePropertyChanged("RegKeysStr");
			this.RaisePropertyChanged("FilesCount");
			this.RaisePropertyChanged("FilesCountStr");
			this.RaisePropertyChanged("RegValues");
			this.RaisePropertyChanged("RegValuesStr");
			this.RaisePropertyChanged("FoldersCount");
			this.RaisePropertyChanged("FoldersCountStr");
			this.RaisePropertyChanged("DscCount");
			this.RaisePropertyChanged("DscCountStr");
			this.RaisePropertyChanged("ScriptCount");
			this.RaisePropertyChanged("ScriptCountStr");
			this.RaisePropertyChanged("ServicesCount");
			this.RaisePropertyChanged("ServicesCountStr");
		}

		private CommonLog _selectedLog;
		public CommonLog SelectedLog {
			get {
				return this._selectedLog;
			}
			set {
				if (this._selectedLog == value) {
					return;
				}
				this._selectedLog = value;
				this.RaisePropertyChanged("SelectedLog");
			}
		}

		private bool canExtract;

		public bool CanExtract {
			get {
				return this.canExtract;
			}
			set {
				if (this.canExtract == value) {
					return;
				}
				this.canExtract = value;
				this.RaisePropertyChanged("CanExtract");
			}
		}


		private bool? _optExplAllGroupsSelector;

		public bool? OptExplAllGroupsSelector {
			get {
				return this._optExplAllGroupsSelector;
			}
			// The selector is tri-state: null means the sections disagree. A non-null value is
			// pushed into every section's Mode, while assigning null leaves the sections as they
			// are.
			set {
				bool? oldValue = this._optExplAllGroupsSelector;
				bool? newValue = value;

				if (oldValue != newValue) {
					this._optExplAllGroupsSelector = value;
					if (this._optExplAllGroupsSelector != null) {
						foreach (Section s in this._sections) {
							s.Mode = (bool)value;
						}
					}
					this.RaisePropertyChanged("OptExplAllGroupsSelector");
				}
			}
		}

		/// <summary>
		/// Called after a single section changes. If any Mode differs from the first section's, the
		/// selector becomes null; otherwise it takes that shared value, which is also written back
		/// to every section. With no sections nothing changes.
		/// </summary>
		public void CheckAllBoxesInSameState() {
			if (this._sections.Count > 0) {
				foreach (Section s in this._sections) {
					if (s.Mode != this._sections[0].Mode) {
						this.OptExplAllGroupsSelector = null;
						this.RaisePropertyChanged("OptExplAllGroupsSelector");
						return;
					}
				}
				this.OptExplAllGroupsSelector = this._sections[0].Mode;
				this.RaisePropertyChanged("OptExplAllGroupsSelector");
			}
		}

		private List<Section> _sections {
			get;
			set;
		}
		/// <summary>
		/// A view over _sections; because a List raises no change events, AddSection must call
		/// Refresh after each add.
		/// </summary>
		public ListCollectionView Sections { get; set; }

		public void AddSection(Section sec) {
			this._sections.Add(sec);
			this.Sections.Refresh();
		}

		public Section FindSection(Func<Section, bool> p) {
			// Returns the first match, or the default value when none matches.
			return this._sections.FirstOrDefault<Section>(p);
		}

		private ulong _regkeys;

		public ulong RegKeys {
			get {
				return this._regkeys;
			}
			set {
				if (this._regkeys != value) {
					this._regkeys = value;
					this.RaisePropertyChanged("RegKeys");
					this.RaisePropertyChanged("RegKeysStr");
				}
			}
		}

		public string RegKeysStr {
			get {
				// The count is unsigned, so this branch is taken only at zero and shows the
				// translated resource text in place of the number.
				if (this._regkeys <= 0) {
					return TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("FormMainGeneralTabGenInfoNA");
				}
				return this._regkeys.ToString();
			}
		}

		private ulong _regvalues;

		public ulong RegValues {
			get {
				return this._regvalues;
			}
			set {
				if (this._regvalues != value) {
					this._regvalues = value;
					this.RaisePropertyChanged("RegValues");
					this.RaisePropertyChanged("RegValuesStr");
				}
			}
		}

		public string RegValuesStr {
			get {
				if (this._regvalues <= 0) {
					return TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("FormMainGeneralTabGenInfoNA");
				}
				return this._regvalues.ToString();
			}
		}

		private ulong _foldersCount;

		public ulong FoldersCount {
			get {
				return this._foldersCount;
			}
			set {
				if (this._foldersCount != value) {
					this._foldersCount = value;
					this.RaisePropertyChanged("FoldersCount");
					this.RaisePropertyChanged("FoldersCountStr");
				}
			}
		}

		public string FoldersCountStr {
			get {
				if (this._foldersCount <= 0) {
					return TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("FormMainGeneralTabGenInfoNA");
				}
				return this._foldersCount.ToString();
			}
		}

		private ulong _filesCount;

		public ulong FilesCount {
			get {
				return this._filesCount;
			}
			set {
				if (this._filesCount != value) {
					this._filesCount = value;
					this.RaisePropertyChanged("FilesCount");
					this.RaisePropertyChanged("FilesCountStr");
				}
			}
		}

		public string FilesCountStr {
			get {
				if (this._filesCount <= 0) {
					return TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("FormMainGeneralTabGenInfoNA");
				}
				return this._filesCount.ToString();
			}
		}

		private int _dscCount;

		public int DscCount {
			get {
				return this._dscCount;
			}
			set {
				if (this._dscCount != value) {
					this._dscCount = value;
					this.RaisePropertyChanged("DscCount");
					this.RaisePropertyChanged("DscCountStr");
				}
			}
		}

		public string DscCountStr {
			get {
				// Zero or a negative count shows the translated resource text.
				if (this._dscCount <= 0) {
					return TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("FormMainGeneralTabGenInfoNU");
				}
				return this._dscCount.ToString();
			}
		}

		private int _scriptCount;

		public int ScriptCount {
			get {
				return this._scriptCount;
			}
			set {
				if (this._scriptCount != value) {
					this._scriptCount = value;
					this.RaisePropertyChanged("ScriptCount");
					this.RaisePropertyChanged("ScriptCountStr");
				}
			}
		}

		public string ScriptCountStr {
			get {
				if (this._scriptCount <= 0) {
					return TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("FormMainGeneralTabGenInfoNU");
				}
				return this._scriptCount.ToString();
			}
		}

		private int _servicesCount;

		public int ServicesCount {
			get {
				return this._servicesCount;
			}
			set {
				if (this._servicesCount != value) {
					this._servicesCount = value;
					this.RaisePropertyChanged("ServicesCount");
					this.RaisePropertyChanged("ServicesCountStr");
				}
			}
		}

		public string ServicesCountStr {
			get {
				var clean = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("FormMainGeneralTabGenInfoNU");
				if (this._servicesCount <= 0) {
					return TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("FormMainGeneralTabGenInfoNU");
				}
				return this._servicesCount.ToString();
			}
		}

		long _size;

		public long Size {
			get {
				return this._size;
			}

			set {
				if (this._size != value) {
					this._size = value;
					this.RaisePropertyChanged("Size");
					this.RaisePropertyChanged("SizeStr");
				}
			}
		}

		/// <summary>
		/// Picks the largest unit the size reaches, using powers of 1024, and shows up to three
		/// decimals. For 1,572,864 it gives "~ 1.5 MB"; for 1,500 it gives 1.46484375, shown as "~
		/// 1.465 KB"; for 500 it gives "~ 500 Bytes". Zero or a negative size gives "~ 0 Bytes".
		/// </summary>
		public string SizeStr {
			get {
				var p1 = this._size >= 1073741824 ? decimal.Divide(this._size, 1073741824) :
					this._size >= 1048576 ? decimal.Divide(this._size, 1048576) :
					this._size >= 1024 ? decimal.Divide(this._size, 1024) : this._size > 0 && this._size < 1024 ? this._size : 0;

				var p2 = this._size >= 1073741824 ? "GB" :
					this._size >= 1048576 ? "MB" :
					this._size >= 1024 ? "KB" : "Bytes";

				return string.Format("~ {0:0.###} ", p1) + p2;
			}
		}

		private bool _cancelEnabled;
		public bool CancelEnabled {
			get {
				return this._cancelEnabled;
			}

			set {
				if (this._cancelEnabled == value) {
					return;
				}
				this._cancelEnabled = value;
				this.RaisePropertyChanged("CancelEnabled");
			}
		}

		public EventHandler Logs_CurrentChanged { get; set; }
		public bool FilterButtonEnabled {
			get {
				// The filter button is enabled while at least one exclusion is listed.
				return this.PropertiesInspectorExclusions.Count > 0;
			}
		}
		public System.Collections.ObjectModel.ObservableCollection<ExclusionItem> PropertiesInspectorExclusions { get; set; }
		private ExclusionItem selectedExclusionItem;
		public ExclusionItem SelectedExclusionItem {
			get {
				return this.selectedExclusionItem;
			}
			set {
				if (this.selectedExclusionItem == value) {
					return;
				}
				this.selectedExclusionItem = value;
				this.RaisePropertyChanged("SelectedExclusionItem");
				// The delete button depends on the selection, so it is re-announced with it.
				this.RaisePropertyChanged("DelBtnEnabled");
			}
		}
		public bool DelBtnEnabled {
			get {
				bool ret = this.selectedExclusionItem != null;
				return ret;
			}
		}

		public string OpenedFileName { get; set; }
		public string SftName { get; set; }
		public ExclusionList ParsedExclusionList;
		public List<SftFileEntity> LockedFiles;
		public List<string> ExtractedFilesPathes;
		public string PathToFilters { get; set; }
		public string PathToDefaultSchema { get; set; }

		public ICommand GetTreeListFocusCommand {
			// A new command object is created on every read of the property.
			get { return new BaseCommand(GetTreeListFocus); }
		}

		/// <summary>
		/// Runs only when the selected node has no child directories (or no child keys) and is not
		/// being edited. The nearest enabled container along its path receives keyboard focus.
		/// </summary>
		private void GetTreeListFocus(object args)
		{
			TreeView tree = args as TreeView;

			if (tree != null && tree.SelectedItem != null) {
				if (tree.SelectedItem is SftDirEntity) {
					if ((tree.SelectedItem as SftDirEntity).Directories.Count == 0) {
						TreeViewItem item = GetNearestEnabledContainerFromItem(tree, tree.SelectedItem as SftDirEntity);

						if (item != null && !(tree.SelectedItem as SftDirEntity).EditingMode) {
							item.Focus();
						}
					}
				}
				else if (tree.SelectedItem is SftKeyEntity) {
					if ((tree.SelectedItem as SftKeyEntity).Keys.Count == 0) {
						TreeViewItem item = GetNearestEnabledContainerFromItem(tree, tree.SelectedItem as SftKeyEntity);

						if (item != null && !(tree.SelectedItem as SftKeyEntity).EditingMode) {
							item.Focus();
						}
					}
				}
			}
		}

		/// <summary>
		/// Recurses to the root, whose container comes from the tree's own generator, then works
		/// back down one level at a time. If the parent container's header is a directory that does
		/// not list this item, the parent is returned. If no container exists for this item, for
		/// example because it has not been generated, the result is null. A disabled container
		/// returns its parent. A disabled ancestor therefore carries down through every later
		/// level, because its header does not list the deeper items, so the nearest enabled
		/// ancestor wins.
		/// </summary>
		private TreeViewItem GetNearestEnabledContainerFromItem(TreeView tree, SftDirEntity item) {
			if (item.Parent == null) {
				return tree.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
			}
			else {
				TreeViewItem parentItem = GetNearestEnabledContainerFromItem(tree, item.Parent);

				if (parentItem == null) {
					return null;
				}

				SftDirEntity dir = parentItem.Header as SftDirEntity;

				if (dir != null && !dir.Directories.Contains(item)) {
					return parentItem;
				}

				TreeViewItem tvi = parentItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

				if (tvi == null) {
					return null;
				}

				if (!tvi.IsEnabled) {
					return parentItem;
				}

				return tvi;
			}
		}

		/// <summary>
		/// Same walk for registry keys. The header check applies only when the parent container's
		/// header is an SftDirEntity; otherwise the method goes straight to the container lookup
		/// for the item.
		/// </summary>
		private TreeViewItem GetNearestEnabledContainerFromItem(TreeView tree, SftKeyEntity item) {
			if (item.Parent == null) {
				return tree.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
			}
			else {
				TreeViewItem parentItem = GetNearestEnabledContainerFromItem(tree, item.Parent);

				if (parentItem == null) {
					return null;
				}

				SftDirEntity dir = parentItem.Header as SftDirEntity;

				if (dir != null && !dir.Directories.Contains(item)) {
					return parentItem;
				}

				TreeViewItem tvi = parentItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;

				if (tvi == null) {
					return null;
				}

				if (!tvi.IsEnabled) {
					return parentItem;
				}

				return tvi;
			}
		}

		public string IconExtractedPath { get; set; }
		public bool IsSilenceMode { get; set; }
		/// <summary>
		/// True sorts ascending and false descending. The sort and the swap happen under the log
		/// lock, so AddLog cannot append to the list while it is being replaced.
		/// </summary>
		public void SortLogs(bool flag) {
			lock (this._logsLock) {
				if (flag) {
					// Sorting uses CommonLog's own ordering. Logs is replaced by a new collection, and
					// its change is raised so that bindings read it again.
					this._logs = this._logs.OrderBy(x => x).ToList();
				}
				else {
					this._logs = this._logs.OrderByDescending(x => x).ToList();
				}
				this.Logs = new System.Collections.ObjectModel.ObservableCollection<CommonLog>(this._logs);
			}
			this.RaisePropertyChanged("Logs");
		}

		bool sortDesc = false;
		/// <summary>
		/// Alternates direction on each call. The flag starts false, so the first call sorts
		/// descending, the second ascending, the third descending again.
		/// </summary>
		public void SortLogs() {
			if (!sortDesc) {
				this.SortLogs(sortDesc);
				sortDesc = true;
			}
			else {
				this.SortLogs(sortDesc);
				sortDesc = false;
			}
		}
		public List<MachineVRDEntry> TestEntries;

		Guid packageGuid;
		public Guid PackageGuid {
			get {
				return this.packageGuid;
			}
			set {
				// No equality check here, so every assignment raises a change, even with the same
				// GUID.
				this.packageGuid = value;
				this.RaisePropertyChanged("PackageGuid");
			}
		}
		public bool SaveNewInstance { get; set; }
	}
}
