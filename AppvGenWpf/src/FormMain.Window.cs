/*
 * Binds the window's named markup elements to fields and event handlers, and runs the window's
 * start and end: resizing for the log panel, the Loaded start-up sequence and shutdown on close.
 * ConnectNamedElements has to run before the window is shown, because it attaches Window_Loaded,
 * Window_Closing and Window_1_Closed to the window's events. Once attached, showing the window
 * raises Loaded, which refreshes the statistics, sets the licence menu items, puts the wizard tab
 * first and selects it, then loads the settings ruleset and acts on the command line. Closing
 * passes through OnClosed, whose base call raises Closed and so runs Window_1_Closed, which ends
 * the application. Several handlers are shared by many controls (TextBox_KeyUp,
 * dataGrid_DataContextChanged, OsCb_Checked, ExpertMode_Changed), so changing one of them changes
 * the behaviour of every control wired to it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Windows.Resources;
using System.Windows.Media.Imaging;

using Microsoft.Win32;
using System.Reflection;
using System.Windows.Data;
using log4net;
using log4net.Appender;
using AppvGenWpf.Configurations;
using AppvGenWpf.Licensing;


namespace AppvGenWpf
{
	/// <summary>
	/// Interaction logic for FormMain
	/// </summary>
	public partial class FormMain : System.Windows.Window
	{
        Point startPoint;
        double ListViewColumnsWidth = 0;
        double MessageColumnWidth = 0;

        /// <summary>
        /// One log4net logger for the whole class, named after the type that declares this field.
        /// Reflection yields FormMain here, so entries from every method in this partial class
        /// share that logger name.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds a reference to this same window, assigned at the start of ConnectNamedElements, so
        /// the window's own events are wired through the same name pattern as the other elements.
        /// </summary>
        FormMain Window_1;

        /// <summary>
        /// Looks up each named element in this window's name scope with FindName, stores it in its
        /// field and attaches its handlers. FindName only finds names once the markup has been
        /// loaded into the window, so this must run after loading and before the window is shown.
        /// Each cast is a hard cast, so an element of another type throws InvalidCastException. A
        /// name that is not found gives null, which goes unnoticed for elements that only get
        /// stored but throws NullReferenceException where a handler is attached right after.
        /// </summary>
        private void ConnectNamedElements()
        {
            Window_1 = this;
            Window_1.Closing += Window_Closing;
            Window_1.Closed += Window_1_Closed;
            // Loaded is raised only once the window enters the visual tree, so this subscription
            // has to exist before the window is shown; otherwise the start-up sequence in
            // Window_Loaded never runs.
            Window_1.Loaded += Window_Loaded;
            // KeyDown bubbles, so a key press in any focused control inside the window reaches
            // this handler unless a handler nearer the control marks it handled first, for example
            // one of the PreviewKeyDown or KeyDown handlers wired below.
            Window_1.KeyDown += mainTabControl_KeyDown;

            // Containers and labels are only stored and get no handlers; the menu items that
            // follow each get a Click handler, which runs when the item is chosen by mouse or
            // keyboard.
            Grid_4 = (Grid)FindName("Grid_4");
            banner = (Canvas)FindName("banner");
            mainMenu = (Menu)FindName("mainMenu");
            newFileMenuItem = (MenuItem)FindName("newFileMenuItem");
            newFileMenuItem.Click += newFileMenuItem_Click;
            openFileMenuItem = (MenuItem)FindName("openFileMenuItem");
            openFileMenuItem.Click += openFileMenuItem_Click;
            saveMenuItem = (MenuItem)FindName("saveMenuItem");
            saveMenuItem.Click += saveMenuItem_Click;
            saveAsFileMenuItem = (MenuItem)FindName("saveAsFileMenuItem");
            saveAsFileMenuItem.Click += saveAsFileMenuItem_Click;
            closeFileMenuItem = (MenuItem)FindName("closeFileMenuItem");
            closeFileMenuItem.Click += closeFileMenuItem_Click;
            exitFileMenuItem = (MenuItem)FindName("exitFileMenuItem");
            exitFileMenuItem.Click += exitFileMenuItem_Click;
            extractFilesToolsMenuItem = (MenuItem)FindName("extractFilesToolsMenuItem");
            extractFilesToolsMenuItem.Click += extractFilesToolStripMenuItem_Click;
            actionPoolToolsMenuItem = (MenuItem)FindName("actionPoolToolsMenuItem");
            actionPoolToolsMenuItem.Click += actionsPoolToolStripMenuItem_Click;
            specialFolderListMenuItem = (MenuItem)FindName("specialFolderListMenuItem");
            specialFolderListMenuItem.Click += specialFolderListMenuItem_Click;
            optionsToolsMenuItem = (MenuItem)FindName("optionsToolsMenuItem");
            optionsToolsMenuItem.Click += optionsStripMenuItem_Click;
            miAps = (MenuItem)FindName("miAps");
            miAps.Click += miAps_Click;

            mainTabControl = (TabControl)FindName("mainTabControl");
            generalManiTab = (TabItem)FindName("generalManiTab");
            generalManiTab.GotFocus += generalManiTab_GotFocus;
            groupBoxPkgName = (GroupBox)FindName("groupBoxPkgName");
            grid3 = (Grid)FindName("grid3");
            pkgNameTB = (TextBox)FindName("pkgNameTB");
            // TextChanged fires on every change of Text, including assignments from code such as
            // loading a file, not just on typing.
            pkgNameTB.TextChanged += pkgNameTb_TextChanged;
            groupBox3 = (GroupBox)FindName("groupBox3");
            grid4 = (Grid)FindName("grid4");
            commentsTB = (TextBox)FindName("commentsTB");
            groupBox1 = (GroupBox)FindName("groupBox1");
            grid5 = (Grid)FindName("grid5");
            browseOutputFolderBtn = (Button)FindName("browseOutputFolderBtn");
            browseOutputFolderBtn.Click += browseOutputFolderBtn_Click;
            outputFolderTB = (TextBox)FindName("outputFolderTB");
            outputFolderTB.TextChanged += outputFolderTB_TextChanged;
            groupBox4 = (GroupBox)FindName("groupBox4");
            grid6 = (Grid)FindName("grid6");
            browseAssetDirBtn = (Button)FindName("browseAssetDirBtn");
            browseAssetDirBtn.Click += browseAssetDirBtn_Click;
            assetDirTB = (TextBox)FindName("assetDirTB");
            // Two handlers for one box: KeyUp runs only on a key release, while TextChanged also
            // runs for pastes by mouse and for text set from code. A typed character raises
            // TextChanged first and KeyUp when the key is released.
            assetDirTB.KeyUp += assetDirTB_KeyUp;
            assetDirTB.TextChanged += assetDirTB_TextChanged;
            groupBox5 = (GroupBox)FindName("groupBox5");
            packageGuidGrid = (Grid)FindName("packageGuidGrid");
            generateNewGuid = (Button)FindName("generateNewGuid");
            generateNewGuid.Click += generateNewGuid_Click;
            guidTB = (TextBox)FindName("guidTB");
            // Only KeyUp is wired here, so a GUID written into the box from code (for example by
            // the generate button's handler) does not raise this handler.
            guidTB.KeyUp += guidTB_KeyUp;
            generateMsiCB = (CheckBox)FindName("generateMsiCB");
            compressChackBox = (CheckBox)FindName("compressChackBox");
            groupBox6 = (GroupBox)FindName("groupBox6");
            label7 = (Label)FindName("label7");
            labelFilesCount = (Label)FindName("labelFilesCount");
            label9 = (Label)FindName("label9");
            labelFoldersCount = (Label)FindName("labelFoldersCount");
            label11 = (Label)FindName("label11");
            labelServicesCount = (Label)FindName("labelServicesCount");
            label13 = (Label)FindName("label13");
            labelRegKeysCount = (Label)FindName("labelRegKeysCount");
            label15 = (Label)FindName("label15");
            labelSize = (Label)FindName("labelSize");
            label17 = (Label)FindName("label17");
            labelRegValuesCount = (Label)FindName("labelRegValuesCount");
            label19 = (Label)FindName("label19");
            labelOsdScripts = (Label)FindName("labelOsdScripts");
            label21 = (Label)FindName("label21");
            labelDscUsage = (Label)FindName("labelDscUsage");

            osdMainTab = (TabItem)FindName("osdMainTab");
            osdMainTab.GotFocus += osdMainTab_GotFocus;
            userModeOSDToggleButton = (System.Windows.Controls.Primitives.ToggleButton)FindName("userModeOSDToggleButton");
            expertModeOSDToggleButton = (System.Windows.Controls.Primitives.ToggleButton)FindName("expertModeOSDToggleButton");
            topCanvas = (Canvas)FindName("topCanvas");
            OsdTabControl = (TabControl)FindName("OsdTabControl");
            // SelectionChanged is a bubbling routed event, so this handler also runs when a list,
            // combo box or tab control nested inside this tab control changes its selection;
            // e.OriginalSource tells them apart.
            OsdTabControl.SelectionChanged += TabControl_SelectionChanged;
            addOsdBtn = (Button)FindName("addOsdBtn");
            addOsdBtn.Click += addOsdBtn_Click;
            removeOsdBtn = (Button)FindName("removeOsdBtn");
            removeOsdBtn.Click += removeOsdBtn_Click;
            OsdContentPresenterTabControl = (TabControl)FindName("OsdContentPresenterTabControl");
            generalOsdTab = (TabItem)FindName("generalOsdTab");
            stackPanel1 = (StackPanel)FindName("stackPanel1");
            groupBoxOsdSoftPkg = (GroupBox)FindName("groupBoxOsdSoftPkg");
            grid9 = (Grid)FindName("grid9");
            expander3 = (Expander)FindName("expander3");
            softPkgGuidTb = (TextBox)FindName("softPkgGuidTb");
            // TextBox_KeyUp is shared by many text boxes on the OSD tabs; it receives the box in
            // sender, so it must work out from sender which box was edited.
            softPkgGuidTb.KeyUp += TextBox_KeyUp;
            textBlock14 = (TextBlock)FindName("textBlock14");
            softPkgNameTb = (TextBox)FindName("softPkgNameTb");
            // softPkgNameTb and osdName (wired further down) share osdName_TextChanged, so an edit
            // in either box goes through the same code.
            softPkgNameTb.TextChanged += osdName_TextChanged;
            softPkgNameTb.KeyUp += TextBox_KeyUp;
            softPgkVersionTb = (TextBox)FindName("softPgkVersionTb");
            softPgkVersionTb.KeyUp += TextBox_KeyUp;
            textBlock22 = (TextBlock)FindName("textBlock22");
            textBlock31 = (TextBlock)FindName("textBlock31");
            groupBoxOsdCodebase = (GroupBox)FindName("groupBoxOsdCodebase");
            grid7 = (Grid)FindName("grid7");
            fileNameCodebaseTb = (TextBox)FindName("fileNameCodebaseTb");
            parametersCodebaseTb = (TextBox)FindName("parametersCodebaseTb");
            parametersCodebaseTb.KeyUp += TextBox_KeyUp;
            textBlock5 = (TextBlock)FindName("textBlock5");
            textBlock6 = (TextBlock)FindName("textBlock6");
            hrefCodebaseTb = (TextBox)FindName("hrefCodebaseTb");
            hrefCodebaseTb.KeyUp += TextBox_KeyUp;
            textBlock7 = (TextBlock)FindName("textBlock7");
            expander2 = (Expander)FindName("expander2");
            guidCodebaseTb = (TextBox)FindName("guidCodebaseTb");
            guidCodebaseTb.KeyUp += TextBox_KeyUp;
            textBlock4 = (TextBlock)FindName("textBlock4");
            sysguardCodebaseTb = (TextBox)FindName("sysguardCodebaseTb");
            sysguardCodebaseTb.KeyUp += TextBox_KeyUp;
            textBlock8 = (TextBlock)FindName("textBlock8");
            sizeCodebaseTb = (TextBox)FindName("sizeCodebaseTb");
            sizeCodebaseTb.KeyUp += TextBox_KeyUp;
            textBlock9 = (TextBlock)FindName("textBlock9");
            groupBoxOsdClienVersion = (GroupBox)FindName("groupBoxOsdClienVersion");
            grid2 = (Grid)FindName("grid2");
            clientVersionTb = (TextBox)FindName("clientVersionTb");
            clientVersionTb.KeyUp += TextBox_KeyUp;
            textBlock2 = (TextBlock)FindName("textBlock2");
            groupBoxOsdInfo = (GroupBox)FindName("groupBoxOsdInfo");
            grid8 = (Grid)FindName("grid8");
            expander4 = (Expander)FindName("expander4");
            suitNameinfoTb = (TextBox)FindName("suitNameinfoTb");
            suitNameinfoTb.KeyUp += TextBox_KeyUp;
            textBlock10 = (TextBlock)FindName("textBlock10");
            titleInfoTb = (TextBox)FindName("titleInfoTb");
            titleInfoTb.KeyUp += TextBox_KeyUp;
            abstractInfoTb = (TextBox)FindName("abstractInfoTb");
            abstractInfoTb.KeyUp += TextBox_KeyUp;
            textBlock1 = (TextBlock)FindName("textBlock1");
            textBlock3 = (TextBlock)FindName("textBlock3");
            groupBoxOsdAdvancedSettings = (GroupBox)FindName("groupBoxOsdAdvancedSettings");
            expander1 = (Expander)FindName("expander1");
            groupBox14 = (GroupBox)FindName("groupBox14");
            windowsSubsystemRb = (RadioButton)FindName("windowsSubsystemRb");
            // Both subsystem radio buttons raise the handler only on Checked, so it runs for the
            // button that becomes selected and not for the one that is cleared.
            windowsSubsystemRb.Checked += SubsystemRb_CheckedChanged;
            consoleSubsystemRb = (RadioButton)FindName("consoleSubsystemRb");
            consoleSubsystemRb.Checked += SubsystemRb_CheckedChanged;
            groupBox15 = (GroupBox)FindName("groupBox15");
            virtServicesDisabledCb = (CheckBox)FindName("virtServicesDisabledCb");
            vfsDisabledCb = (CheckBox)FindName("vfsDisabledCb");
            vrgDisabledCb = (CheckBox)FindName("vrgDisabledCb");
            localInteractionCb = (CheckBox)FindName("localInteractionCb");
            groupBox10 = (GroupBox)FindName("groupBox10");
            disksizeTb = (TextBox)FindName("disksizeTb");
            disksizeTb.KeyUp += TextBox_KeyUp;
            groupBox16 = (GroupBox)FindName("groupBox16");
            memsizeTb = (TextBox)FindName("memsizeTb");
            memsizeTb.KeyUp += TextBox_KeyUp;
            groupBox13 = (GroupBox)FindName("groupBox13");
            win16VmRb = (RadioButton)FindName("win16VmRb");
            // The three VM radio buttons share one handler, which likewise runs only for the
            // button being checked.
            win16VmRb.Checked += VmRb_CheckedChanged;
            win32VmRb = (RadioButton)FindName("win32VmRb");
            win32VmRb.Checked += VmRb_CheckedChanged;
            win64VmRb = (RadioButton)FindName("win64VmRb");
            win64VmRb.Checked += VmRb_CheckedChanged;
            groupBox17 = (GroupBox)FindName("groupBox17");
            workingDirTb = (TextBox)FindName("workingDirTb");
            workingDirTb.KeyUp += TextBox_KeyUp;
            groupBoxOsdOS = (GroupBox)FindName("groupBoxOsdOS");
            WinXpCb = (CheckBox)FindName("WinXpCb");
            WinXPx64Cb = (CheckBox)FindName("WinXPx64Cb");
            Win2003TSCb = (CheckBox)FindName("Win2003TSCb");
            Win2003TSx64Cb = (CheckBox)FindName("Win2003TSx64Cb");
            WinVistaCb = (CheckBox)FindName("WinVistaCb");
            WinVistax64Cb = (CheckBox)FindName("WinVistax64Cb");
            Win2008TSCb = (CheckBox)FindName("Win2008TSCb");
            Win2008TSx64Cb = (CheckBox)FindName("Win2008TSx64Cb");
            Win2008R2TSx64Cb = (CheckBox)FindName("Win2008R2TSx64Cb");
            Win7Cb = (CheckBox)FindName("Win7Cb");
            win7x64Cb = (CheckBox)FindName("win7x64Cb");
            // Wires all eleven operating system check boxes in one pass. The array is typed as
            // CheckBox[], so a box that FindName did not find is null and throws here on the first
            // subscription.
            foreach (CheckBox osCheckBox in new[] { WinXpCb, WinXPx64Cb, Win2003TSCb, Win2003TSx64Cb, WinVistaCb, WinVistax64Cb, Win2008TSCb, Win2008TSx64Cb, Win2008R2TSx64Cb, Win7Cb, win7x64Cb }) {
                // Checked and Unchecked go to the same handler, so it runs on both ticking and
                // clearing, and has to read IsChecked to tell which happened.
                osCheckBox.Checked += OsCb_Checked;
                osCheckBox.Unchecked += OsCb_Checked;
            }
            terminateChildrenCb = (CheckBox)FindName("terminateChildrenCb");
            label1 = (Label)FindName("label1");
            allOsdRb = (RadioButton)FindName("allOsdRb");
            // Only allOsdRb is wired: the handler runs when it becomes checked, and selecting
            // currOsdRb raises no handler here, so code that needs the current choice has to read
            // the buttons' state.
            allOsdRb.Checked += allOsdRb_Checked;
            currOsdRb = (RadioButton)FindName("currOsdRb");

            scriptsOsdTab = (TabItem)FindName("scriptsOsdTab");
            grid10 = (Grid)FindName("grid10");
            buttonOsdScriptsAdd = (Button)FindName("buttonOsdScriptsAdd");
            buttonOsdScriptsAdd.Click += buttonOsdScriptsAdd_Click;
            buttonOsdActionsPool = (Button)FindName("buttonOsdActionsPool");
            buttonOsdActionsPool.Click += buttonOsdActionsPool_Click;
            buttonOsdScriptsRemove = (Button)FindName("buttonOsdScriptsRemove");
            buttonOsdScriptsRemove.Click += buttonOsdScriptsRemove_Click;
            listBoxScripts = (ListBox)FindName("listBoxScripts");
            ButtonScriptUp = (Button)FindName("ButtonScriptUp");
            ButtonScriptUp.Click += ButtonScriptUp_Click;
            ButtonScriptDown = (Button)FindName("ButtonScriptDown");
            ButtonScriptDown.Click += ButtonScriptDown_Click;

            registryOsdTab = (TabItem)FindName("registryOsdTab");
            treeViewOsdRegistry = (TreeView)FindName("treeViewOsdRegistry");
            treeViewOsdRegistry.MouseRightButtonUp += treeViewOsdRegistry_MouseRightButtonUp;
            treeViewOsdRegistry.KeyDown += treeViewOsdRegistry_KeyDown;
            dataGridOsdRegistry = (DataGrid)FindName("dataGridOsdRegistry");
            // dataGrid_DataContextChanged is shared by nine grids (the six OSD grids, the files
            // grid, the registry grid and the property types grid), so it runs whenever any of
            // them gets a new data context, for example when a different OSD or node is shown.
            dataGridOsdRegistry.DataContextChanged += dataGrid_DataContextChanged;
            // PreviewKeyDown tunnels from the window down to the grid before the grid handles the
            // key itself, so this handler sees keys such as Delete or Enter ahead of the grid's
            // built-in editing and can mark them handled.
            dataGridOsdRegistry.PreviewKeyDown += dataGridOsdRegistry_PreviewKeyDown;

            envVarOsdTab = (TabItem)FindName("envVarOsdTab");
            grid14 = (Grid)FindName("grid14");
            dataGridOsdEnvironmentVariables = (DataGrid)FindName("dataGridOsdEnvironmentVariables");
            dataGridOsdEnvironmentVariables.DataContextChanged += dataGrid_DataContextChanged;
            buttonOsdEnvironmentVariablesAdd = (Button)FindName("buttonOsdEnvironmentVariablesAdd");
            buttonOsdEnvironmentVariablesAdd.Click += buttonOsdEnvironmentVariablesAdd_Click;
            buttonOsdEnvironmentVariablesRemove = (Button)FindName("buttonOsdEnvironmentVariablesRemove");
            buttonOsdEnvironmentVariablesRemove.Click += buttonOsdEnvironmentVariablesRemove_Click;

            hsortcutsOsdTab = (TabItem)FindName("hsortcutsOsdTab");
            dataGridOsdShortcuts = (DataGrid)FindName("dataGridOsdShortcuts");
            dataGridOsdShortcuts.DataContextChanged += dataGrid_DataContextChanged;
            buttonOsdShortcutsAdd = (Button)FindName("buttonOsdShortcutsAdd");
            buttonOsdShortcutsAdd.Click += buttonOsdShortcutsAdd_Click;
            buttonOsdShortcutsRemove = (Button)FindName("buttonOsdShortcutsRemove");
            buttonOsdShortcutsRemove.Click += buttonOsdShortcutsRemove_Click;

            fileExtOsdTab = (TabItem)FindName("fileExtOsdTab");
            dataGridOsdFileExtensions = (DataGrid)FindName("dataGridOsdFileExtensions");
            dataGridOsdFileExtensions.DataContextChanged += dataGrid_DataContextChanged;
            buttonOsdFileExtensionsAdd = (Button)FindName("buttonOsdFileExtensionsAdd");
            buttonOsdFileExtensionsAdd.Click += buttonOsdFileExtensionsAdd_Click;
            buttonOsdFileExtensionsRemove = (Button)FindName("buttonOsdFileExtensionsRemove");
            buttonOsdFileExtensionsRemove.Click += buttonOsdFileExtensionsRemove_Click;
            checkBoxOsdFileExtensionsExpertMode = (CheckBox)FindName("checkBoxOsdFileExtensionsExpertMode");
            // Checked and Unchecked share ExpertMode_Changed, and the ProgID check box below uses
            // the same handler, so it runs for either box in either direction.
            checkBoxOsdFileExtensionsExpertMode.Checked += ExpertMode_Changed;
            checkBoxOsdFileExtensionsExpertMode.Unchecked += ExpertMode_Changed;

            progIdOsdTab = (TabItem)FindName("progIdOsdTab");
            dataGridOsdProgID = (DataGrid)FindName("dataGridOsdProgID");
            dataGridOsdProgID.DataContextChanged += dataGrid_DataContextChanged;
            buttonOsdProgIDAdd = (Button)FindName("buttonOsdProgIDAdd");
            buttonOsdProgIDAdd.Click += buttonOsdProgIDAdd_Click;
            buttonOsdProgIDRemove = (Button)FindName("buttonOsdProgIDRemove");
            buttonOsdProgIDRemove.Click += buttonOsdProgIDRemove_Click;
            checkBoxOsdProgIDExpertMode = (CheckBox)FindName("checkBoxOsdProgIDExpertMode");
            checkBoxOsdProgIDExpertMode.Checked += ExpertMode_Changed;
            checkBoxOsdProgIDExpertMode.Unchecked += ExpertMode_Changed;

            dependenciesOsdTab = (TabItem)FindName("dependenciesOsdTab");
            buttonOsdDependenciesAdd = (Button)FindName("buttonOsdDependenciesAdd");
            buttonOsdDependenciesAdd.Click += buttonOsdDependenciesAdd_Click;
            buttonOsdDependenciesImport = (Button)FindName("buttonOsdDependenciesImport");
            buttonOsdDependenciesImport.Click += buttonOsdDependenciesImport_Click;
            buttonOsdDependenciesRemove = (Button)FindName("buttonOsdDependenciesRemove");
            buttonOsdDependenciesRemove.Click += buttonOsdDependenciesRemove_Click;
            dataGridOsdDependencies = (DataGrid)FindName("dataGridOsdDependencies");
            dataGridOsdDependencies.DataContextChanged += dataGrid_DataContextChanged;

            OsdTabUserMode = (TabControl)FindName("OsdTabUserMode");
            osdName = (TextBox)FindName("osdName");
            osdName.KeyUp += TextBox_KeyUp;
            osdName.TextChanged += osdName_TextChanged;
            osdVersion = (TextBox)FindName("osdVersion");
            osdVersion.KeyUp += TextBox_KeyUp;
            hrefTypeComboBox = (ComboBox)FindName("hrefTypeComboBox");
            hrefTypeComboBox.SelectionChanged += hrefTypeComboBox_SelectionChanged;
            quickLaunchOSDCheckBox = (CheckBox)FindName("quickLaunchOSDCheckBox");
            // Click is used instead of Checked: Click fires only for user clicks or keyboard
            // toggles, so setting IsChecked from code while showing an OSD does not run this
            // handler. All four shortcut check boxes share it.
            quickLaunchOSDCheckBox.Click += userModeShortcutOSDCheckBox_Clicked;
            sendToOSDCheckBox = (CheckBox)FindName("sendToOSDCheckBox");
            sendToOSDCheckBox.Click += userModeShortcutOSDCheckBox_Clicked;
            desktopOSDCheckBox = (CheckBox)FindName("desktopOSDCheckBox");
            desktopOSDCheckBox.Click += userModeShortcutOSDCheckBox_Clicked;
            startMenuOSDCheckBox = (CheckBox)FindName("startMenuOSDCheckBox");
            startMenuOSDCheckBox.Click += userModeShortcutOSDCheckBox_Clicked;
            startMenuOSDTextBox = (TextBox)FindName("startMenuOSDTextBox");
            // A typed character raises TextChanged first, then KeyUp when the key is released, so
            // both handlers run for each typed key, while text set from code raises only
            // TextChanged.
            startMenuOSDTextBox.TextChanged += startMenuOSDTextBox_TextChanged;
            startMenuOSDTextBox.KeyUp += TextBox_KeyUp;

            filesMainTab = (TabItem)FindName("filesMainTab");
            filesMainTab.KeyDown += filesMainTab_KeyDown;
            grid21 = (Grid)FindName("grid21");
            dataGridFiles = (DataGrid)FindName("dataGridFiles");
            // Both Preview handlers run before the grid reacts: keys before the grid's own key
            // handling, and mouse presses before the grid changes its selection or starts an edit.
            dataGridFiles.PreviewKeyDown += dataGridFiles_KeyDown;
            dataGridFiles.PreviewMouseDown += dataGridFiles_PreviewMouseDown;
            dataGridFiles.DataContextChanged += dataGrid_DataContextChanged;
            groupBoxFilesAttributes = (GroupBox)FindName("groupBoxFilesAttributes");
            comboBoxFilesContext = (ComboBox)FindName("comboBoxFilesContext");
            checkBoxFilesOverriden = (CheckBox)FindName("checkBoxFilesOverriden");
            checkBoxFilesArchive = (CheckBox)FindName("checkBoxFilesArchive");
            checkBoxFilesReadOnly = (CheckBox)FindName("checkBoxFilesReadOnly");
            checkBoxFilesHidden = (CheckBox)FindName("checkBoxFilesHidden");
            checkBoxFilesSystem = (CheckBox)FindName("checkBoxFilesSystem");
            textBoxFilesMapTo = (TextBox)FindName("textBoxFilesMapTo");
            textBoxFilesPath = (TextBox)FindName("textBoxFilesPath");
            label2 = (Label)FindName("label2");
            label3 = (Label)FindName("label3");
            treeViewFiles = (TreeView)FindName("treeViewFiles");
            treeViewFiles.KeyDown += treeViewFiles_KeyDown;
            treeViewFiles.MouseLeftButtonUp += treeViewFiles_MouseLeftButtonUp;
            // A mouse click on a new node raises SelectedItemChanged when the node gets selected
            // and MouseLeftButtonUp when the button is released, so both handlers run for that
            // click; moving with the arrow keys raises only SelectedItemChanged.
            treeViewFiles.SelectedItemChanged += treeViewFiles_SelectedItemChanged;
            treeViewFiles.MouseRightButtonUp += treeViewFiles_MouseRightButtonUp_1;

            registryMainTAb = (TabItem)FindName("registryMainTAb");
            registryMainTAb.KeyDown += registryMainTAb_KeyDown;
            grid22 = (Grid)FindName("grid22");
            groupBoxRegistryAttributes = (GroupBox)FindName("groupBoxRegistryAttributes");
            checkBoxRegistryOverride = (CheckBox)FindName("checkBoxRegistryOverride");
            treeViewRegistry = (TreeView)FindName("treeViewRegistry");
            treeViewRegistry.KeyDown += treeViewRegistry_KeyDown;
            treeViewRegistry.MouseRightButtonUp += treeViewRegistry_MouseRightButtonUp;
            treeViewRegistry.MouseLeftButtonUp += treeViewRegistry_MouseLeftButtonUp;
            dataGridRegistry = (DataGrid)FindName("dataGridRegistry");
            // As with the files grid, PreviewKeyDown lets this handler see a key before the
            // registry grid handles it.
            dataGridRegistry.PreviewKeyDown += dataGridRegistry_KeyDown;
            dataGridRegistry.DataContextChanged += dataGrid_DataContextChanged;

            servicesMainTab = (TabItem)FindName("servicesMainTab");
            grid20 = (Grid)FindName("grid20");
            groupBoxServices = (GroupBox)FindName("groupBoxServices");
            buttonServicesAdd = (Button)FindName("buttonServicesAdd");
            buttonServicesAdd.Click += buttonServicesAdd_Click;
            buttonServicesRemove = (Button)FindName("buttonServicesRemove");
            buttonServicesRemove.Click += buttonServicesRemove_Click;
            listViewServices = (ListBox)FindName("listViewServices");
            // Fires whenever the selected service in the list changes, including when the
            // selection is cleared or changed from code.
            listViewServices.SelectionChanged += ListViewServicesSelectionChanged;
            groupBoxServiceProperties = (GroupBox)FindName("groupBoxServiceProperties");
            labelS6 = (Label)FindName("labelS6");
            labelServiceName = (Label)FindName("labelServiceName");
            labelS7 = (Label)FindName("labelS7");
            labelS8 = (Label)FindName("labelS8");
            textBoxServiceDisplayName = (TextBox)FindName("textBoxServiceDisplayName");
            textBoxServiceDescription = (TextBox)FindName("textBoxServiceDescription");
            labelS9 = (Label)FindName("labelS9");
            textBoxServicePathToExecutable = (TextBox)FindName("textBoxServicePathToExecutable");
            labelS10 = (Label)FindName("labelS10");
            comboBoxServiceStartupType = (ComboBox)FindName("comboBoxServiceStartupType");
            groupBoxS5 = (GroupBox)FindName("groupBoxS5");
            radioButtonServiceLocalSystemAccount = (RadioButton)FindName("radioButtonServiceLocalSystemAccount");
            // Each account radio button has its own Checked handler, so each handler runs only
            // when its own button becomes selected.
            radioButtonServiceLocalSystemAccount.Checked += radioButtonServiceLocalSystemAccount_Checked;
            radioButtonServiceUserAccount = (RadioButton)FindName("radioButtonServiceUserAccount");
            radioButtonServiceUserAccount.Checked += radioButtonServiceUserAccount_Checked;
            textBoxServiceUserAccount = (TextBox)FindName("textBoxServiceUserAccount");
            textBoxServiceUserAccount.TextChanged += textBoxServiceUserAccount_TextChanged;

            propertiesMainTab = (TabItem)FindName("propertiesMainTab");
            gridProperties = (Grid)FindName("gridProperties");
            groupBox19 = (GroupBox)FindName("groupBox19");
            textBoxPropertiesRuleset = (TextBox)FindName("textBoxPropertiesRuleset");
            buttonPropertiesRulesetBrowse = (Button)FindName("buttonPropertiesRulesetBrowse");
            buttonPropertiesRulesetBrowse.Click += ButtonPropertiesRulesetBrowseClick;
            buttonPropertiesRulesetEdit = (Button)FindName("buttonPropertiesRulesetEdit");
            buttonPropertiesRulesetEdit.Click += ButtonPropertiesRulesetEditClick;
            btStartPropertiesSearch = (Button)FindName("btStartPropertiesSearch");
            btStartPropertiesSearch.Click += BtStartPropertiesSearchClick;
            ExclusionsBtn = (Button)FindName("ExclusionsBtn");
            // The exclusions button is wired to the handler named Button_Click.
            ExclusionsBtn.Click += Button_Click;
            PropertiesInspectorScrollViewer = (ScrollViewer)FindName("PropertiesInspectorScrollViewer");
            // The cast is to ItemsControl, so it succeeds for any items control, a TreeView
            // included.
            optionExplorerTreeView = (ItemsControl)FindName("optionExplorerTreeView");
            dataGridPropertiesTypes = (DataGrid)FindName("dataGridPropertiesTypes");
            dataGridPropertiesTypes.DataContextChanged += dataGrid_DataContextChanged;

            LogExpander = (Expander)FindName("LogExpander");
            // Expanded and Collapsed resize the window by the same fixed amount (see the two
            // handlers below), so the log list gets room without shrinking the tabs.
            LogExpander.Expanded += LogExpander_Expanded;
            LogExpander.Collapsed += LogExpander_Collapsed;
            logheader = (DockPanel)FindName("logheader");
            GrayLinkText = (TextBlock)FindName("GrayLinkText");
            // Hyperlink is a content element from System.Windows.Documents rather than a control;
            // FindName still finds it because it is named in the same markup.
            logFileLink = (System.Windows.Documents.Hyperlink)FindName("logFileLink");
            logFileLink.Click += logFileLink_Click;
            textBlock = (TextBlock)FindName("textBlock");
            UnderLineRectangle = (System.Windows.Shapes.Rectangle)FindName("UnderLineRectangle");
            debugGroupBox = (GroupBox)FindName("debugGroupBox");
            ListView_1 = (ListView)FindName("ListView_1");
            // The log list's selection handler and the two context menu items below act on the log
            // entries; RemoveLF and JumpToFile each get their own Click handler.
            ListView_1.SelectionChanged += ListView_1_SelectionChanged;
            GridView_1 = (GridView)FindName("GridView_1");
            LogsContextMenu = (ContextMenu)FindName("LogsContextMenu");
            RemoveLF = (MenuItem)FindName("RemoveLF");
            RemoveLF.Click += RemoveLF_Click;
            JumpToFile = (MenuItem)FindName("JumpToFile");
            JumpToFile.Click += JumpToFile_Click;
        }

        /// <summary>
        /// Shrinks the window by 200 device-independent units and hides the log area. Hidden,
        /// unlike Collapsed, keeps the space reserved in the layout; the height change gives the
        /// space back instead.
        /// </summary>
        void LogExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            // Mirrors the 200 added in LogExpander_Expanded, so expanding and then collapsing
            // restores the height: 600 becomes 800 and then 600 again. Resizing the window in
            // between keeps that difference rather than any absolute size.
            this.Height -= 200;
            debugGroupBox.Visibility = Visibility.Hidden;
            ListView_1.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Grows the window by 200 units and then shows the log list and its group box in the added
        /// space.
        /// </summary>
        void LogExpander_Expanded(object sender, RoutedEventArgs e)
        {
            this.Height += 200;
            ListView_1.Visibility = Visibility.Visible;
            debugGroupBox.Visibility = Visibility.Visible;
        }

         /// <summary>
         /// Wraps the base call so that an exception thrown while the window closes is logged
         /// through logger instead of escaping.
         /// </summary>
         protected override void OnClosed(EventArgs e)
         {
            try {
                // The base method raises the Closed event, so Window_1_Closed, and with it
                // Application.Shutdown, runs inside this try.
                base.OnClosed(e);
            }
            catch (Exception exp) {
                logger.Error(exp);
            }
        }

        /// <summary>
        /// Runs the start-up sequence once the window is loaded. Statistics and the licence and
        /// wizard tab setup each sit in their own try, so a failure in one is logged and the next
        /// still runs. The ruleset and command line steps are outside any try, so an exception
        /// there leaves this handler. When the command line asks to resume the snapshot wizard, the
        /// input file is not opened, even if one was given too.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The start is over: the progress window is owned by this window, and a licence form
            // opened from now on (the trial limits) opens no second main window.
            Application.Current.MainWindow = this;
            TordadexLicense.Details.IsShowingOnStart = false;
            // Kept separate from the try below, so a failure counting the package contents still
            // lets the licence menu and the wizard tab be set up.
            try {
                updateStatistics();
            }
            catch (Exception exp) {
                logger.Error(exp);
            }
            try {
                // Both purchase-related menu items follow the licence state: Collapsed takes them
                // out of the menu layout entirely, while Visible shows them for an unlicensed
                // copy.
                if (TordadexLicense.Details.IsLicensed) {
                    EvaluationLicenceMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                    BuyNowMenuItem.Visibility = System.Windows.Visibility.Collapsed;
                }
                else {
                    EvaluationLicenceMenuItem.Visibility = System.Windows.Visibility.Visible;
                    BuyNowMenuItem.Visibility = System.Windows.Visibility.Visible;
                }
                // Inserts the wizard tab at position 0 only when it is missing, so raising Loaded
                // again never adds it twice.
                if (mainTabControl.Items.Contains(wizardTab) == false)
                    mainTabControl.Items.Insert(0, wizardTab);
                // Selects the wizard tab in both cases, so the window always opens on the wizard,
                // whether or not it was just inserted.
                mainTabControl.SelectedItem = wizardTab;
            }
            catch (Exception exp) {
                logger.Error(exp);
            }

            // The Properties tab searches with the ruleset of the settings.
            if (File.Exists(GeneralConfig.AppSettingsRuleset))
                LoadRuleset(GeneralConfig.AppSettingsRuleset, false);

            // The command line: the snapshot wizard resumes after a reboot, or the given file
            // opens (and is saved when /save asks for it, see saveIfArgumentSpec).
            if (CommandLineArguments.ResumeSnapshot)
                ResumeSnapshotWizard();
            else if (CommandLineArguments.InputFile != null)
                OpenFile(CommandLineArguments.InputFile);
        }

        /// <summary>
        /// Called from within OnClosed's try, so an exception thrown during shutdown is logged
        /// there instead of escaping the close.
        /// </summary>
        private void Window_1_Closed(object sender, EventArgs e)
        {
            // The hidden progress window would keep the program running.
            Application.Current.Shutdown();
        }
    }
}
