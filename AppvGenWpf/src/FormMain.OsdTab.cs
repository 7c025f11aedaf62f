/*
 * Drives the OSD tab of the main window. It removes packages, shows the selected package's OS
 * list, VM, subsystem, registry tree and shortcut check boxes, finds OSD files that point at an
 * opened package file, and edits registry keys and script order. Most handlers act on
 * OsdTabControl.SelectedItem cast to SoftPkg and mark the project unsaved through IsSaved.
 * Registry data has two forms. CreateOsdRegStructure builds a tree from the flat Registry list for
 * the tree view. After an edit, buildRegistryXmlFromTree clears that list and refills it from the
 * tree by recursing through addRegistrySubItem.
 */
#region Using

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using AppvGenWpf.AdditionalForms;
using AppvGenWpf.Configurations;
using BusinessLayer.Common.Messaging;
using Tordadex.Sft;
using Tordadex.Sft.Helpers;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.Utils;
using Tordadex.Sft.WpfHelpers;
using log4net;
using Microsoft.Win32;
using Application = System.Windows.Application;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using TabControl = System.Windows.Controls.TabControl;
using TextBox = System.Windows.Controls.TextBox;

#endregion

namespace AppvGenWpf
{
    /// <summary>
    /// Interaction logic for Main.xaml
    /// </summary>
    public partial class FormMain : Window
    {
        #region Methods

        private void removeOsdBtn_Click(object sender, RoutedEventArgs e)
        {
            if (OsdTabControl.SelectedItem != null)
            {
                // The prompt names the selected package's file, so the selected item must be a
                // SoftPkg here.
                var messageDelOsd = String.Format(Messages.GetText("DIAL_DEL_SOM_OSD"), ((SoftPkg)OsdTabControl.SelectedItem).FileName);
                var captionDelOsd = String.Format(Messages.GetText("DIAL_DEL"), new object[0]);

                deleteDialogBox = new DeleteDialogBox(captionDelOsd, messageDelOsd, string.Empty, DeleteType.Osd)
                                      {
                                          Owner = this,
                                          WindowStartupLocation = WindowStartupLocation.CenterOwner
                                      };

                // Once the user has answered Yes with the remember option set, later removals skip
                // the dialog entirely. The remembered flag is stored only on a Yes answer.
                if (osdRememberAnswer)
                {
                    RemoveSelectedOSD();
                }
                else
                {
                    deleteDialogBox.ShowDialog();

                    if (deleteDialogBox.DialogResult == true)
                    {
                        var answer = deleteDialogBox.GetAnswerType();

                        if (answer == DeleteAnswerType.Yes)
                        {
                            osdRememberAnswer = deleteDialogBox.OsdRememberAnswer;
                            RemoveSelectedOSD();
                        }
                    }
                }
            }
            // The project is marked unsaved whenever the button is clicked, whatever the dialog
            // answer.
            IsSaved = false;
        }

        private void RemoveSelectedOSD()
        {
            var osdForRemove = (SoftPkg)OsdTabControl.SelectedItem;
            // The package leaves the shared collection first. Its generated file in the output
            // folder is then deleted if it exists.
            EntitiesContainer.OsdFiles.Remove(osdForRemove);

            if (!string.IsNullOrEmpty(BindingHelper.Instance.OutputFolder) && File.Exists(Path.Combine(BindingHelper.Instance.OutputFolder, osdForRemove.FileName)))
            {
                try
                {
                    File.Delete(Path.Combine(BindingHelper.Instance.OutputFolder, osdForRemove.FileName));
                }
                catch (Exception ex)
                {
                    // A failed delete is only logged at debug level; the package stays removed
                    // from the list.
                    Log.Debug(ex.Message, ex);
                }
            }

            int selectedIndex = OsdTabControl.SelectedIndex;
            // With no packages left, the remove button and the general and advanced OSD controls
            // are disabled.
            if (EntitiesContainer.OsdFiles.Count == 0)
            {
                removeOsdBtn.IsEnabled = false;
                ChangeEnableOSDGeneralAdvanced(false);
            }
            else
            {
                // The previous tab is selected when the index is above zero, so 3 becomes 2. At 0
                // the index stays 0, so the next remaining package takes the first place.
                OsdTabControl.SelectedIndex = selectedIndex > 0 ? selectedIndex - 1 : selectedIndex;
            }

            OsdTabControl.Items.Refresh();
        }

        private void CreateOsdRegStructure(SoftPkg Osd)
        {
            // Both HKCU and HKLM root entries are ensured, with an empty key and no values, so the
            // tree always shows both hives. Hive names are compared in upper case, so "hkcu"
            // counts as present.
            var HkcuIdx = Osd.Implementation.VirtualEnv.Registry.FindIndex(r => r.Hive.ToUpper().Equals("HKCU"));
            if (HkcuIdx < 0)
            {
                Osd.Implementation.VirtualEnv.Registry.Add(new RegKey() { Hive = "HKCU", Key = "", RegValue = new List<RegValue>() });
            }

            var HklmIdx = Osd.Implementation.VirtualEnv.Registry.FindIndex(r => r.Hive.ToUpper().Equals("HKLM"));
            if (HklmIdx < 0)
            {
                Osd.Implementation.VirtualEnv.Registry.Add(new RegKey() { Hive = "HKLM", Key = "", RegValue = new List<RegValue>() });
            }

            // The flat Registry list is turned into a tree and keeps the registry data for the next
            // showing and the save; only the empty hive keys, which carry nothing, leave it again.
            // buildRegistryXmlFromTree fills the list again from the tree after each edit.
            Osd.Implementation.VirtualEnv.RegistryTree = RegistryParser.buildTree(Osd.Implementation.VirtualEnv.Registry, Osd.Name);
            Osd.Implementation.VirtualEnv.Registry.RemoveAll(r => string.IsNullOrEmpty(r.Key) && (r.RegValue == null || r.RegValue.Count == 0));
        }

        private void OsdAddRegKey_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewOsdRegistry.SelectedItem != null)
            {
                SftKeyEntity parent = (SftKeyEntity)treeViewOsdRegistry.SelectedItem;
                string newKName = "New Key #";

                int num = 1;
                // Finds the lowest free name from 1 to 9999; HasKey returns a negative result when
                // the name is absent. With "New Key 1" and "New Key 2" present, the loop stops at
                // 3. If all are taken, num ends at 10000 and that name is used.
                for (num = 1; num < 10000; num++)
                {
                    if (parent.HasKey(newKName.Replace("#", num.ToString())) < 0)
                        break;
                }


                SftKeyEntity newKey = new SftKeyEntity();
                newKey.ShortName = newKName.Replace("#", num.ToString());
                newKey.entryType = RegistryEntryType.RegistryKey;
                newKey.attributes = VRDAttribs.KeyExplicit;              

                parent.AddKey(newKey, true);
                parent.IsExpanded = true;
                parent.IsSelected = false;

                // The new key is selected and put into editing mode so the user can rename it in
                // place.
                newKey.IsSelected = true;
                newKey.EditingMode = true;
                // Rebuilds the package's flat registry list so the new key is kept in the saved
                // data.
                if (OsdTabControl.SelectedItem != null)
                    buildRegistryXmlFromTree(((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.RegistryTree);
            }
            IsSaved = false;
        }

        /// <summary>
        /// Resets the shortcut controls before DisplayOsd sets them from the next package, because
        /// the same controls serve every package.
        /// </summary>
        private void cleanOSDShortcutsSectionUserMode()
        {
            startMenuOSDTextBox.Text = "";
            startMenuOSDCheckBox.IsChecked = false;
            desktopOSDCheckBox.IsChecked = false;
            sendToOSDCheckBox.IsChecked = false;
            quickLaunchOSDCheckBox.IsChecked = false;
        }

        private void DisplayOsd(SoftPkg osdFile)
        {
            // Each section is read in its own try block; a failing section appends its name here
            // and the remaining sections still display.
            StringBuilder errMsgCollection = new StringBuilder();

            #region Implementation block.OSList
            try
            {
                // All OS boxes are cleared first, then only those named in the OS list are
                // checked. Values outside the listed cases are ignored.
                WinXpCb.IsChecked = false;
                WinXPx64Cb.IsChecked = false;
                Win2003TSCb.IsChecked = false;
                Win2003TSx64Cb.IsChecked = false;
                WinVistaCb.IsChecked = false;
                WinVistax64Cb.IsChecked = false;
                Win2008TSCb.IsChecked = false;
                Win2008TSx64Cb.IsChecked = false;
                Win2008R2TSx64Cb.IsChecked = false;
                Win7Cb.IsChecked = false;
                win7x64Cb.IsChecked = false;

                foreach (OS os in osdFile.Implementation.OSList)
                {
                    switch (os.Value)
                    {
                        case "WinXP":
                            WinXpCb.IsChecked = true;
                            break;
                        case "WinXP64":
                            WinXPx64Cb.IsChecked = true;
                            break;
                        case "Win2003TS":
                            Win2003TSCb.IsChecked = true;
                            break;
                        case "Win2003TS64":
                            Win2003TSx64Cb.IsChecked = true;
                            break;
                        case "WinVista":
                            WinVistaCb.IsChecked = true;
                            break;
                        case "WinVista64":
                            WinVistax64Cb.IsChecked = true;
                            break;
                        case "Win2008TS":
                            Win2008TSCb.IsChecked = true;
                            break;
                        case "Win2008TS64":
                            Win2008TSx64Cb.IsChecked = true;
                            break;
                        case "Win2008R2TS64":
                            Win2008R2TSx64Cb.IsChecked = true;
                            break;
                        case "Win7":
                            Win7Cb.IsChecked = true;
                            break;
                        case "Win764":
                            win7x64Cb.IsChecked = true;
                            break;
                    }
                }
            }
            catch (Exception)
            {
                errMsgCollection.AppendLine("OSList");
            }
            #endregion

            #region Virtual Machine settings block.VM
            try
            {
                // The VM and subsystem are read from the selected tab item, which the selection
                // handler passes in as osdFile. Values other than those listed leave the radio
                // buttons as they were.
                switch (((SoftPkg)OsdTabControl.SelectedItem).Implementation.VM.Value.ToLower())
                {
                    case "win16":
                        win16VmRb.IsChecked = true;
                        break;
                    case "win32":
                        win32VmRb.IsChecked = true;
                        break;
                    case "win64":
                        win64VmRb.IsChecked = true;
                        break;
                }
            }
            catch (Exception)
            {
                errMsgCollection.AppendLine("VM");
            }
            #endregion

            #region Subsystem block.VM.Subsystem
            try
            {
                switch (((SoftPkg)OsdTabControl.SelectedItem).Implementation.VM.SubSystem.Value.ToLower())
                {
                    case "console":
                        consoleSubsystemRb.IsChecked = true;
                        break;
                    case "windows":
                        windowsSubsystemRb.IsChecked = true;
                        break;
                }
            }
            catch (Exception)
            {
                errMsgCollection.AppendLine("Subsystem");
            }
            #endregion

            #region Registry block
            CreateOsdRegStructure(osdFile);
            // Clearing ItemsSource first drops the previous package's items before the new tree is
            // bound.
            treeViewOsdRegistry.ItemsSource = null;
            treeViewOsdRegistry.ItemsSource = osdFile.Implementation.VirtualEnv.RegistryTree.RegisterEntities;
            #endregion

            #region Management

            string errMessageOsdDisplay = string.Empty;
            if (errMsgCollection.Length > 0)
            {
                errMessageOsdDisplay = string.Format(Messages.GetText("OSD_FIL_CON_ERR_IN_THE_FOL_SEC"), osdFile.Name, errMsgCollection.ToString());
            }

            #region Shortcuts and virtual enviroment

            cleanOSDShortcutsSectionUserMode();

            // A start menu location keeps the text after its first backslash, so
            // "%CSIDL_STARTMENU%\Tools\App" shows "Tools\App". With no backslash, or one only at
            // the end, the box is checked and the text stays empty.
            var startMenu = osdFile.MgmtShortcutList.ToList().Find(item => item.Location.Contains("%CSIDL_STARTMENU%") || item.Location.Contains("%CSIDL_COMMON_STARTMENU%"));
            if (startMenu != null)
            {
                startMenuOSDCheckBox.IsChecked = true;
                var slashindx = startMenu.Location.IndexOf("\\");
                if (slashindx != -1 && slashindx != startMenu.Location.Length - 1)
                {
                    var startmenuPath = startMenu.Location.Substring(slashindx+ 1);
                    startMenuOSDTextBox.Text = startmenuPath;
                }
            }

            // Program-folder shortcuts get a "Programs\" prefix, so "%CSIDL_PROGRAMS%\Tools" shows
            // "Programs\Tools". This block and the next run after the start menu one, so a later
            // match overwrites the text.
            var startProg = osdFile.MgmtShortcutList.ToList().Find(item => item.Location.Contains("%CSIDL_PROGRAMS%"));
            if (startProg != null)
            {
                startMenuOSDCheckBox.IsChecked = true;
                var slashindx = startProg.Location.IndexOf("\\");
                if (slashindx != -1 && slashindx != startProg.Location.Length - 1)
                {
                    var startmenuPath = startProg.Location.Substring(slashindx + 1);
                    startMenuOSDTextBox.Text = "Programs\\" + startmenuPath;
                }
            }

            var startProgComm = osdFile.MgmtShortcutList.ToList().Find(item => item.Location.Contains("%CSIDL_COMMON_PROGRAMS%"));
            if (startProgComm != null)
            {
                startMenuOSDCheckBox.IsChecked = true;
                var slashindx = startProgComm.Location.IndexOf("\\");
                if (slashindx != -1 && slashindx != startProgComm.Location.Length - 1)
                {
                    var startmenuPath = startProgComm.Location.Substring(slashindx + 1);
                    startMenuOSDTextBox.Text = "Programs\\" + startmenuPath;
                }
            }

            // Quick launch, send-to and desktop need an exact location match, ignoring case, so a
            // subfolder of these locations does not check the box.
            if (osdFile.MgmtShortcutList.Any(item => item.Location.Equals(@"%CSIDL_APPDATA%\Microsoft\Internet Explorer\Quick Launch", StringComparison.CurrentCultureIgnoreCase)))
            {
                quickLaunchOSDCheckBox.IsChecked = true;
            }

            if (osdFile.MgmtShortcutList.Any(item => item.Location.Equals(@"%CSIDL_SENDTO%", StringComparison.CurrentCultureIgnoreCase)))
            {
                sendToOSDCheckBox.IsChecked = true;
            }

            if (osdFile.MgmtShortcutList.Any(item => item.Location.Equals(@"%CSIDL_DESKTOPDIRECTORY%", StringComparison.CurrentCultureIgnoreCase)) ||
                osdFile.MgmtShortcutList.Any(item => item.Location.Equals(@"%CSIDL_COMMON_DESKTOPDIRECTORY%", StringComparison.CurrentCultureIgnoreCase)))
            {
                desktopOSDCheckBox.IsChecked = true;
            }

            #endregion

            #endregion
        }

        private void listBoxOsdFiles_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Non-package selections and a cleared selection are ignored.
            SoftPkg softPkg = OsdTabControl.SelectedItem as SoftPkg;

            if (softPkg != null)
            {
                DisplayOsd(softPkg);
            }
        }

        /// <summary>
        /// The name comes from the shared binding helper, not from the sender text box.
        /// </summary>
        private void pkgNameTb_TextChanged(object sender, EventArgs e)
        {
            if (OsdTabControl.SelectedItem != null)
            {
                var osd = (SoftPkg)OsdTabControl.SelectedItem;
                if (osd != null) osd.Name = BindingHelper.Instance.PackageName;
            }
            // Marked unsaved even when no package is selected.
            IsSaved = false;
        }

        public void findLinkedOsd(string sftFullName, List<SoftPkg> osdList, string fullFileName, bool isReload = false)
        {
            //based on pkg file name find all linked osd file
            if (!string.IsNullOrEmpty(fullFileName))
            {
                // Only .osd files in the package file's own directory are searched. An empty path
                // does nothing.
                var parentPkgDir = Directory.GetParent(fullFileName);
                var fileName = Path.GetFileName(fullFileName);
                var realativeDir = new DirectoryInfo(parentPkgDir.FullName);
                var directoryInfo = realativeDir.GetFiles("*.osd");

                // The XPath string delimiter is chosen to avoid the file name's quote, so a'b.sft
                // becomes contains(@HREF, "a'b.sft").
                var quote = fileName.Contains("'") ? "\"" : "'";
                var xPath = string.Format("//SOFTPKG/IMPLEMENTATION/CODEBASE[contains(@HREF, {1}{0}{1})]", fileName, quote);

                var foundOsdFileNames = new List<string>();
                foreach (var fileInfo in directoryInfo)
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the OSD are not
                    // fetched while loading.
                    xmlDoc.XmlResolver = null;
                    try
                    {
                        xmlDoc.Load(fileInfo.FullName);
                    }
                    //AV-1980 AppV generator crashes on empty or invalid OSD file
                    catch (XmlException e)
                    {
                        var errMsg = string.Format(Messages.GetText("OSD_FIL_CORUPTED"), fileInfo.Name);
                        Log.Error(errMsg);
                        Log.Debug(errMsg, e);
                    }
                    catch (Exception e)
                    {
                        Log.Debug(e.Message, e);
                    }

                    // Matches an OSD whose CODEBASE HREF contains the package file name anywhere
                    // in the attribute.
                    var search = xmlDoc.SelectSingleNode(xPath);
                    if (search != null)
                    {
                        foundOsdFileNames.Add(fileInfo.FullName);
                    }
                }

                string messageOsdFound;
                if (foundOsdFileNames.Count > 0)
                {
                    messageOsdFound = string.Format(Messages.GetText("OSD_FIL_ARE_FOU"), foundOsdFileNames.Count);

                    // With AutoOpenOSD set, every found file opens without asking; otherwise a
                    // single Yes/No prompt covers all of them.
                    if (GeneralConfig.AutoOpenOSD ||
                        MessageBox.Show(messageOsdFound, "OSD lookup", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        foreach (var osdFile in foundOsdFileNames)
                        {
                            // Each file is handed to the worker with the file path, the package
                            // directory and the reload flag.
                            LoadOsdBgWorker();
                            loadOsdBgWorker.RunWorkerAsync(new object[] { osdFile, parentPkgDir.FullName, isReload });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets icon file path and icon file name from osd file
        /// </summary>
        /// <param name="newOsd"><see cref="SoftPkg"/></param>
        private void prepareIconsFromOsd(SoftPkg newOsd)
        {
            // The icon list is created on first use and only grows here; each call appends, even
            // for icons already listed.
            if (iconsArray == null)
            {
                iconsArray = new List<LnkIcons>();
            }

            string iconFile;
            string iconFileName;
            LnkIcons lnkIcon;

            if (newOsd.MgmtShortcutList != null)
            {
                foreach (Shortcut sh in newOsd.MgmtShortcutList)
                {
                    // A shortcut icon "%SFT_MIME_SOURCE%/App/icon.ico" gives the name "icon.ico".
                    // Its path becomes the opened file's directory plus "\App\icon.ico".
                    iconFile = string.Format("{0}", sh.Icon.Replace("%SFT_MIME_SOURCE%/", ""));
                    iconFileName = iconFile.Substring(iconFile.LastIndexOf("/") + 1);
                    iconFile = string.Format("{0}\\{1}", Directory.GetParent(BindingHelper.Instance.OpenedFileName).FullName, iconFile.Replace("/", "\\"));

                    lnkIcon = new LnkIcons(iconFile, iconFileName);

                    iconsArray.Add(lnkIcon);
                }
            }

            if (newOsd.MgmtFileAssociation != null)
            {
                foreach (ProgId progid in newOsd.MgmtFileAssociation.ProgIdList)
                {
                    // Only ProgIDs that have an icon add an entry.
                    if (progid.HasIcon)
                    {
                        iconFile = string.Format("{0}", progid.Icon.Replace("%SFT_MIME_SOURCE%/", ""));
                        iconFileName = iconFile.Substring(iconFile.LastIndexOf("/") + 1);
                        iconFile = string.Format("{0}\\{1}", Directory.GetParent(BindingHelper.Instance.OpenedFileName).FullName, iconFile.Replace("/", "\\"));

                        lnkIcon = new LnkIcons(iconFile, iconFileName);

                        iconsArray.Add(lnkIcon);
                    }
                }
            }
        }

        public static SoftPkg parseSingleOsd(string osdFile)
        {
            return SoftPkg.Deserialize(osdFile);
        }

        private bool CheckOsdRegValueNameExists(ObservableCollection<SftRegisterEntity> container, string Name)
        {
            // The match is an exact, case-sensitive comparison of ShortName.
            var result = container.FirstOrDefault(x => x.ShortName.Equals(Name));
            return (result != null ? true : false);
        }

        private void buildRegistryXmlFromTree(SftKeyEntity RegistryTree)
        {
            // The flat list is emptied first, so afterwards it holds only what the tree holds.
            if (OsdTabControl.SelectedItem != null)
                ((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.Registry.Clear();
            
            string path;
            // Walks the hive nodes shown in the tree view, passing the hive short name as the
            // path. Hives with no entries and child keys with an empty Name are skipped.
            foreach (var treeItem in treeViewOsdRegistry.Items)
            {
                path = ((SftKeyEntity)treeItem).ShortName.ToString();

                if (((SftKeyEntity)treeItem).RegisterEntities.Count > 0)
                    foreach (var child in ((SftKeyEntity)treeItem).Keys)
                    {
                        if (!string.IsNullOrEmpty(((SftKeyEntity)child).Name))
                            addRegistrySubItem(path, (SftKeyEntity)child);
                    }
            }
        }

        private void addRegistrySubItem(string path, SftKeyEntity child)
        {
            if (child != null && child.Values.Count > 0)
            {//add key with values
                List<RegValue> regValues = new List<RegValue>();

                foreach (SftValueEntity sve in child.Values)
                {
                    string stringvalue = string.Empty;

                    // Null values get a typed default here: 0 for DWORD and QWORD, one empty line
                    // for MULTI_SZ, an empty string for SZ and EXPAND_SZ. The default is written
                    // back to the tree entity, so the formatting below has a value.
                    if (sve.Value == null)
                        switch (sve.ValueType)
                        {
                            case RegistryDataType.REG_DWORD:
                                sve.Value = 0u;
                                break;
                            case RegistryDataType.REG_QWORD:
                                sve.Value = 0UL;
                                break;
                            case RegistryDataType.REG_MULTI_SZ:
                                sve.Value = new string[] { string.Empty };
                                break;
                            case RegistryDataType.REG_SZ:
                            case RegistryDataType.REG_EXPAND_SZ:
                                sve.Value = string.Empty;
                                break;
                        }

                    switch (sve.ValueType)
                    {
                        case RegistryDataType.REG_BINARY:
                            stringvalue = sve.ValueStr;
                            break;
                        case RegistryDataType.REG_DWORD:
                            // DWORD and QWORD are written as upper-case hex without a prefix, so
                            // 255 becomes "FF".
                            stringvalue = ((uint)sve.Value).ToString("X");
                            break;
                        case RegistryDataType.REG_QWORD:
                            stringvalue = ((UInt64)sve.Value).ToString("X");
                            break;
                        case RegistryDataType.REG_MULTI_SZ:
                            if (sve.Value is string[])
                            {
                                // Multi-string lines are joined with the helper's newline; a value
                                // already held as a single string is used as is.
                                stringvalue = string.Join(StringHelper.NewLine, (string[])sve.Value);
                            }
                            else
                            {
                                stringvalue = sve.Value as string;
                            }
                            break;
                        default:
                            stringvalue = sve.Value.ToString();
                            break;
                    }

                    regValues.Add(new RegValue { Name = sve.Name, RegType = sve.ValueType.ToString(), Value = stringvalue });
                }
                // The full path is split after stripping leading backslashes, at the first
                // backslash only. "\HKLM\Software\App" gives hive "HKLM" and key "Software\App".
                // The path needs a backslash after the hive so that keyTokens[1] exists.
                string _keysFullName = string.Format("{0}{1}", child.ParentKeyPath, child.Name);
                var keyTokens = _keysFullName.TrimStart(@"\".ToCharArray()).Split(@"\".ToCharArray(), 2);
                if (OsdTabControl.SelectedItem != null)
                    ((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.Registry.Add(new RegKey { Hive = keyTokens[0], Key = keyTokens[1], RegValue = regValues });
            }
            else if (child != null)//add key without values
            {
                // A key without values is added with a null value list.
                string _keysFullName = string.Format("{0}\\{1}", child.ParentKeyPath, child.ShortName);
                var keyTokens = _keysFullName.TrimStart(@"\".ToCharArray()).Split(@"\".ToCharArray(), 2);
                if (OsdTabControl.SelectedItem != null)
                    ((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.Registry.Add(new RegKey { Hive = keyTokens[0], Key = keyTokens[1], RegValue = null });
            }

            // Every descendant key is visited, whether or not this key had values, so each key in
            // the tree gets its own RegKey entry in the flat list.
            if (child.Keys.Count > 0)
            {
                foreach (SftKeyEntity nestChild in child.Keys)
                {
                    addRegistrySubItem(path, nestChild);
                }
            }
            IsSaved = false;
        }

        private void ButtonScriptUp_Click(object sender, RoutedEventArgs e)
        {
            if (OsdTabControl.SelectedItem != null)
            {
                var selectedScript = ((SoftPkg)OsdTabControl.SelectedItem).Dependency.Scripts.CurrentItem as Script;
                // A script with ID 0 cannot move up.
                if (selectedScript != null && selectedScript.ID > 0)
                {
                    // IDs need not be consecutive. The selected script swaps IDs with the one
                    // holding the next lower ID, so with 0, 2 and 5, moving 5 up gives the
                    // selected script 2 and the other 5.
                    var firstUpper = ((SoftPkg)OsdTabControl.SelectedItem).Dependency._scripts.Where(r => r.ID < selectedScript.ID).OrderByDescending(r => r.ID).FirstOrDefault();
                    if (firstUpper != null)
                    {
                        var scriptId = selectedScript.ID;
                        selectedScript.ID = firstUpper.ID;
                        firstUpper.ID = scriptId;
                    }
                    ((SoftPkg)OsdTabControl.SelectedItem).Dependency.Scripts.Refresh();
                }
            }
        }

        private void ButtonScriptDown_Click(object sender, RoutedEventArgs e)
        {
            if (OsdTabControl.SelectedItem != null)
            {
                // The highest ID marks the last script, which cannot move down.
                var lastScript = ((SoftPkg)OsdTabControl.SelectedItem).Dependency._scripts.OrderByDescending(r => r.ID).FirstOrDefault();
                var selectedScript = ((SoftPkg)OsdTabControl.SelectedItem).Dependency.Scripts.CurrentItem as Script;

                if (selectedScript != null && selectedScript.ID < lastScript.ID)
                {
                    // Swaps IDs with the script holding the next higher ID, then refreshes the
                    // script view.
                    var firstLower = ((SoftPkg)OsdTabControl.SelectedItem).Dependency._scripts.Where(r => r.ID > selectedScript.ID).OrderBy(r => r.ID).FirstOrDefault();
                    if (firstLower != null)
                    {
                        var scriptId = selectedScript.ID;
                        selectedScript.ID = firstLower.ID;
                        firstLower.ID = scriptId;
                    }
                    ((SoftPkg)OsdTabControl.SelectedItem).Dependency.Scripts.Refresh();
                }
            }
        }

        #endregion Methods 
    }
}
