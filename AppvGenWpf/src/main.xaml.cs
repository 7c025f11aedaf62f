/*
 * Builds and edits the main window's tree of virtual registry keys and values. A flat, ordered
 * list of VRDEntry records is turned into nested SftKeyEntity nodes that hold SftValueEntity
 * values. Context-menu and keyboard handlers then add, rename, delete, modify and export keys and
 * values, and a type-ahead search selects keys in the expanded tree. The handlers share window
 * state: IsSaved, the remembered delete answers, the running exportedRegValuesCount, tempNodeReg
 * and deleteDialogBox. Renames happen in two steps: a handler sets EditingMode, and EndRegKeyEdit
 * or EndRegValEdit later applies or rejects the typed name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AppvGenWpf.AdditionalForms;
using AppvGenWpf.Helper.Registry;
using AppvGenWpf.Licensing;
using AppvGenWpf.Threading;
using Tordadex.Sft.Helpers;
using Tordadex.Sft.Process;
using BusinessLayer.Common.Messaging;
using MenuItem = System.Windows.Controls.MenuItem;
using StringBuilder = System.Text.StringBuilder;
using TreeView = System.Windows.Controls.TreeView;

namespace AppvGenWpf
{
    /// <summary>
    /// Interaction logic for FormMain.xaml
    /// </summary>
    public partial class FormMain : Window
    {
        #region Parse App-v registry

        /// <summary>
        /// Walks the entries in order and grows the tree under root. Each key entry is attached to
        /// the deepest existing ancestor that findDiffRegKey finds, and it becomes the current key.
        /// Each value entry after it goes into that current key, so the list must put every key
        /// before its values. Values that come before any key entry are added to a fresh
        /// SftKeyEntity that is never linked to root. Setting isReload only skips the start log
        /// line.
        /// </summary>
        private void parseSftRegistry(List<VRDEntry> haystack, SftKeyEntity root, Boolean isReload = false)
        {
            if (!isReload)
            {
                Log.Info(Messages.GetText("PARSE_REG"));
            }

            var currentRegKey = new SftKeyEntity();
            if (haystack != null)
            {
                foreach (var vrdEntry in haystack)
                {
                    // Cancelling from the background worker returns at once, so root keeps only
                    // the entries handled so far.
                    if (BgWorkers.Instance.TreadCancel)
                    {
                        return;
                    }

                    if (vrdEntry.EntryType == RegistryEntryType.RegistryKey) // create new regkey
                    {
                        // ShortName keeps the leading backslash: "\A\B" gives "\B". A name with no
                        // backslash makes LastIndexOf return -1, and Substring then throws.
                        var regKey = new SftKeyEntity
                        {
                            attributes = vrdEntry.Attributes,
                            entryType = vrdEntry.EntryType,
                            IsVirtualize = vrdEntry.Virtualize == 1,
                            ShortName = vrdEntry.Name.Substring(vrdEntry.Name.LastIndexOf('\\'))
                        };
                                                
                        if ((vrdEntry.Attributes & VRDAttribs.Tombstone) == VRDAttribs.Tombstone)
                        {
                            regKey.IsDeleted = true;
                        }
                                                
                        // A key entry that carries data also defines the key's unnamed default
                        // value, which is stored as a value named "(Default)".
                        if (vrdEntry.Value != null) // create dafault value of new regkey
                        {
                            var defaultValue = new SftValueEntity
                            {
                                attributes = VRDAttribs.AlwaysShow | VRDAttribs.Default,
                                Name = "(Default)",
                                entryType = RegistryEntryType.RegistryValue,
                                ValueType = vrdEntry.ValueType
                            };
                            // Types other than the five listed here leave the default value's
                            // Value unset.
                            switch (vrdEntry.ValueType)
                            {
                                case RegistryDataType.REG_SZ:
                                case RegistryDataType.REG_EXPAND_SZ:
                                    // The data is UTF-16 with a trailing NUL terminator, which is
                                    // trimmed so the text shows without it.
                                    defaultValue.Value = Encoding.Unicode.GetString(vrdEntry.Value).
                                        TrimEnd('\0');
                                    break;
                                case RegistryDataType.REG_BINARY:
                                    defaultValue.Value = vrdEntry.Value;
                                    break;
                                case RegistryDataType.REG_DWORD:
                                    // BitConverter reads the bytes in the machine's byte order and
                                    // needs at least 4 bytes (8 for the QWORD case below).
                                    defaultValue.Value = BitConverter.ToUInt32(vrdEntry.Value, 0);
                                    break;
                                case RegistryDataType.REG_QWORD:
                                    defaultValue.Value = BitConverter.ToUInt64(vrdEntry.Value, 0);
                                    break;
                            }
                            regKey.AddValue(defaultValue, false);
                        }
                        
                        // This returns null when not even the first path segment exists, and also
                        // on cancel; in both cases the key goes directly under root.
                        var regRoot = findDiffRegKey(vrdEntry.Name, root);
                        if (regRoot == null)
                        {
                            root.AddKey(regKey, false);
                        }
                        else
                        {
                            ((SftKeyEntity)regRoot).AddKey(regKey, false);
                        }
                        // Later value entries attach to this key until the next key entry replaces
                        // it.
                        currentRegKey = regKey;
                    }
                    else // create new regvalue
                    {
                        var regValue = new SftValueEntity
                        {
                            attributes = vrdEntry.Attributes,
                            entryType = RegistryEntryType.RegistryValue,
                            Name = vrdEntry.Name,
                            IsVirtualize = vrdEntry.Virtualize == 1,
                            ValueType = vrdEntry.ValueType
                        };

                        // A value counts as deleted if it has either its own value tombstone or
                        // the key-level tombstone flag.
                        if ((vrdEntry.Attributes & VRDAttribs.TombstoneValue) == VRDAttribs.TombstoneValue ||
                            (vrdEntry.Attributes & VRDAttribs.Tombstone) == VRDAttribs.Tombstone)
                        {
                            regValue.IsDeleted = true;
                        }

                        if (vrdEntry.Value != null)
                        {
                            switch (regValue.ValueType)
                            {
                                case RegistryDataType.REG_MULTI_SZ:
                                    var length = 0;
                                    // The whole buffer is decoded and split on NUL with empty
                                    // parts removed, so "a\0b\0\0" becomes ["a", "b"], an array of
                                    // two strings, and an empty string inside the list is lost.
                                    var multiSzActualValue = Encoding.Unicode.GetString(vrdEntry.Value, length,
                                                                         vrdEntry.Value.Length - length);
                                    regValue.Value = multiSzActualValue.Split("\0".ToCharArray(),
                                                                             StringSplitOptions.
                                                                                 RemoveEmptyEntries);

                                    break;
                                case RegistryDataType.REG_SZ:
                                case RegistryDataType.REG_EXPAND_SZ:
                                    regValue.Value = Encoding.Unicode.GetString(vrdEntry.Value).TrimEnd('\0');
                                    break;
                                case RegistryDataType.REG_DWORD:
                                    var valString = new StringBuilder();
                                    // Prepending each byte's hex pair reverses the byte order,
                                    // which reads the data as little-endian on any machine. For
                                    // example, bytes 01 02 00 00 give "00000201", which is 0x201 =
                                    // 513. An empty array gives an empty string that uint.Parse
                                    // rejects, and more than 4 bytes overflow.
                                    foreach (var val in vrdEntry.Value)
                                    {
                                        valString.Insert(0, string.Format("{0:x2}", val));
                                    }
                                    regValue.Value =
                                        uint.Parse(valString.ToString(), System.Globalization.NumberStyles.HexNumber);
                                    break;
                                case RegistryDataType.REG_QWORD:
                                    var val64String = new StringBuilder();
                                    // Same byte reversal as the DWORD case, limited to 8 bytes for
                                    // a ulong.
                                    foreach (var val in vrdEntry.Value)
                                    {
                                        val64String.Insert(0, string.Format("{0:x2}", val));
                                    }
                                    regValue.Value =
                                        ulong.Parse(val64String.ToString(), System.Globalization.NumberStyles.HexNumber);
                                    break;
                                case RegistryDataType.REG_BINARY:
                                    regValue.Value = vrdEntry.Value;
                                    break;
                                default:
                                    regValue.Value = vrdEntry.Value.ToString();
                                    break;
                            }
                        }

                        currentRegKey.AddValue(regValue, false);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the deepest key in Root that matches a leading part of path, adding one segment
        /// per step. For "\A\B\C" with \A and \A\B present, it returns \A\B. If the full path
        /// already exists, it returns that key itself. An empty or backslash-only path has no
        /// segments, so folders[0] throws.
        /// </summary>
        private SftRegisterEntity findDiffRegKey(string path, SftKeyEntity Root)
        {
            string[] folders = path.Split("\\".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            // This placeholder is overwritten on the first lookup; the return value is oldReg.
            var res = new SftRegisterEntity();
            string check_str = "\\" + folders[0];
            SftRegisterEntity oldReg = Root.FindKeyByFullPath(check_str);
            // When the first segment is not found, nothing is searched further and null is
            // returned.
            for (int i = 1, len = folders.Length; i < len && oldReg != null; i++)
            {
                // A cancel makes the caller attach the key to root; because the whole parse stops
                // right after, this has no further effect.
                if (BgWorkers.Instance.TreadCancel)
                {
                    return null;
                }

                string folder = folders[i];
                if (folder.Length > 0)
                {
                    // Full paths are built with a leading backslash, which is the form
                    // FindKeyByFullPath is given at every level.
                    check_str = check_str + "\\" + folder;
                    // If a key is found but is not an SftKeyEntity, the cast gives null and the
                    // next call throws.
                    res = (oldReg as SftKeyEntity).FindKeyByFullPath(check_str);
                    if (res != null)
                    {
                        oldReg = res;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return oldReg;
        }

        #endregion

        #region Context menu action for regedit

        /// <summary>
        /// The clicked menu item's Tag must hold a RegistryDataType member name, or Enum.Parse
        /// throws.
        /// </summary>
        private void ContextMenu_AddRegValue_Click(object sender, RoutedEventArgs e)
        {

            if (treeViewRegistry.SelectedItem != null)
            {
                string newValueName = "New Value #";
                var regValueDataType =
                    (RegistryDataType)Enum.Parse(typeof(RegistryDataType), (sender as MenuItem).Tag.ToString());
                
                var values = (treeViewRegistry.SelectedItem as SftKeyEntity).Values;
                int number = 1;
                // HasValue returns a negative number when the name is free, so the loop stops at
                // the first unused "New Value N". If names 1 to 9999 are all taken, number ends at
                // 10000.
                for (number = 1; number < 10000; number++)
                {
                    if ((treeViewRegistry.SelectedItem as SftKeyEntity).HasValue(newValueName.Replace("#", number.ToString())) < 0)
                    {
                        break;
                    }
                }
                // The dialog is given the template name with "#", while the value itself gets the
                // numbered name.
                using (var editWin = new ModifyOsdRegValWindow(newValueName, string.Empty, false, regValueDataType))
                {
                    editWin.Owner = Window.GetWindow(this);

                    // A null result means the dialog produced no value. Otherwise, any value with
                    // the same name is removed and the list is refreshed before the new value is
                    // added, so the key never holds two values with that name.
                    var newRegValue = RegHelper.GetRegValue(values, regValueDataType, newValueName.Replace("#", number.ToString()), string.Empty, editWin, false);
                    if (newRegValue != null)
                    {
                        (treeViewRegistry.SelectedItem as SftKeyEntity).RemoveValueByname(newRegValue.Name, true);

                        (treeViewRegistry.SelectedItem as SftKeyEntity).UpdateValues(Application.Current.Dispatcher);


                        (treeViewRegistry.SelectedItem as SftKeyEntity).AddValue(newRegValue, true);
                    }
                }
                // This runs whether or not a value was added.
                IsSaved = false;
            }
        }

        private void contextMenuRegKeyRename_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewRegistry.SelectedItem != null)
            {
                var regKey = treeViewRegistry.SelectedItem as SftKeyEntity;
                // Only turns on in-place editing; the new name is applied later by EndRegKeyEdit.
                regKey.EditingMode = true;
                IsSaved = false;
            }
        }

        private void EndRegKeyEdit(SftKeyEntity node, string text)
        {
            // The Trim check also rejects names made only of spaces.
            if (!string.IsNullOrEmpty(text) && !text.Trim().Equals(string.Empty))
            {
                // A key with no parent can never be renamed and always falls back to OldName. For
                // any other key, a sibling with the same short name blocks the rename.
                if (node.HasParent && node.Parent.FindKeyByShortName(text) == null)
                {
                    node.ShortName = text;
                }
                else
                {
                    node.ShortName = (node).OldName;
                    Log.Info(string.Format(Messages.GetText("CUR_NODE_HAS_KEY"), text));
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(Messages.GetText("NAM_CAB_EMPT"));
                (node).ShortName = ((SftRegisterEntity)node).OldName;
            }
            (node).EditingMode = false;
            // Runs on every outcome, including a rejected name, after EditingMode has been
            // cleared.
            buildRegistryXmlFromTree(node);
            IsSaved = false;
        }

        private void EndRegValEdit(SftValueEntity val, string text)
        {
            // A name equal to the old one apart from case is applied directly, so case-only
            // changes skip the duplicate check and leave IsSaved unchanged. A null text throws
            // here.
            if (text.Equals((val as SftRegisterEntity).OldName, StringComparison.CurrentCultureIgnoreCase))
            {
                val.ShortName = text;
                val.EditingMode = false;
                return;
            }

            if (!string.IsNullOrEmpty(text) && !text.Trim().Equals(string.Empty))
            {
                TreeView tempTree;
                // The value's owning key is read from whichever tree is on the active tab, so the
                // duplicate check looks in the key shown on that tab.
                if (registryMainTAb.IsSelected)
                {
                    tempTree = treeViewRegistry;
                }
                else
                {
                    tempTree = treeViewOsdRegistry;
                }
                var node = tempTree.SelectedItem as SftKeyEntity;
                if (node.FindValueByName(text) == null)
                {
                    val.ShortName = text;
                }
                else
                {
                    val.ShortName = (val as SftRegisterEntity).OldName;
                    Log.Info(string.Format(Messages.GetText("CUR_NODE_HAS_VALUE"), text));
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(Messages.GetText("NAM_CAB_EMPT"));
                val.ShortName = (val as SftRegisterEntity).OldName;
            }
            val.EditingMode = false;
            IsSaved = false;
        }

        private void contextMenuRegKeyDelete_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewRegistry.SelectedItem != null)
            {
                var currentRegItem = treeViewRegistry.SelectedItem as SftKeyEntity;
                var deleteDialogMessage = string.Format(Messages.GetText("DIAL_DEL_SOM_Registry_Key"), ((SftRegisterEntity)currentRegItem).ShortName);
                var windowCaption = string.Format(Messages.GetText("DIAL_DEL"));

                // The dialog is built even when a remembered answer makes showing it unnecessary.
                deleteDialogBox = new DeleteDialogBox(windowCaption, deleteDialogMessage, ((SftRegisterEntity)currentRegItem).Name, AppvGenWpf.AdditionalForms.DeleteType.RegistryKey);
                deleteDialogBox.Owner = this;
                deleteDialogBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // After the user has once chosen to remember a Yes, later deletes skip the dialog.
                if (regKeyRememberAnswer)
                {
                    SftKeyEntity root = null;
                    if ((currentRegItem).HasParent)
                    {
                        root = (currentRegItem).Parent;
                    }
                    SftKeyEntity rt = null;
                    if (root != null && (root).HasParent)
                    {
                        rt = (root).Parent;
                    }
                    // Without a dialog, a key is removed only if it has both a parent and a
                    // grandparent, so root and its direct children are kept.
                    if (root != null && rt != null)
                        ((SftRegisterEntity)currentRegItem).Parent.RemoveSubKeyByShortName(((SftRegisterEntity)currentRegItem).ShortName);

                }
                else
                {
                    #region Show dialog

                    deleteDialogBox.ShowDialog();

                    #endregion


                    #region Process delete answer
                    if (deleteDialogBox.DialogResult != null && (bool) deleteDialogBox.DialogResult)
                    {
                        var buttonResult = deleteDialogBox.GetAnswerType();

                        if (buttonResult == DeleteAnswerType.Yes)
                        {
                            // The remember choice is stored only on Yes, so a No never turns on
                            // silent deleting.
                            regKeyRememberAnswer = deleteDialogBox.RegKeyRememberAnswer;

                            SftKeyEntity root = null;
                            if ((currentRegItem).HasParent)
                            {
                                root = (currentRegItem).Parent;
                            }
                            SftKeyEntity rt = null;
                            if (root != null && (root).HasParent)
                            {
                                rt = (root).Parent;
                            }
                            // With the dialog, a direct child of root named "USER" may also be
                            // removed, besides keys at least two levels deep.
                            if ((root != null && rt != null) || (root != null && ((SftRegisterEntity)currentRegItem).ShortName.Equals("USER")))
                                ((SftRegisterEntity)currentRegItem).Parent.RemoveSubKeyByShortName(((SftRegisterEntity)currentRegItem).ShortName);
                        }
                    }
                    #endregion
                }
            }
            // This is set even when nothing was selected or removed.
            IsSaved = false;
        }

        private void ContextMenu_AddRegKey_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewRegistry.SelectedItem != null)
            {
                var selectedItem = (SftKeyEntity)treeViewRegistry.SelectedItem;

                var newKeyName = "New Key #";
                var number = 1;
                // Picks the first free "New Key N", the same way the add-value handler picks a
                // value name.
                for (number = 1; number < 10000; number++)
                {
                    if (selectedItem.HasKey(newKeyName.Replace("#", number.ToString())) < 0)
                    {
                        break;
                    }
                }
                var newNode = new SftKeyEntity
                {
                    ShortName = newKeyName.Replace("#", number.ToString()),
                    entryType = RegistryEntryType.RegistryKey,
                    attributes = VRDAttribs.AlwaysShow
                };
                selectedItem.AddKey(newNode, true);
                selectedItem.IsExpanded = true;

                // The parent is deselected before the new node is selected, which moves the tree's
                // selection to the new key. EditingMode then opens it for naming, which ends in
                // EndRegKeyEdit.
                selectedItem.IsSelected = false;
                newNode.IsSelected = true;
                newNode.EditingMode = true;
                IsSaved = false;
            }
        }

        private void contextMenuRegValDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGridRegistry.SelectedCells != null && treeViewRegistry.SelectedItem != null)
            {
                var valuesToDelete = new List<string>();

                // A row with several selected cells adds its name only once, so selecting two
                // cells of one row gives one name to delete.
                foreach (var val in dataGridRegistry.SelectedCells)
                {
                    if (!valuesToDelete.Contains((val.Item as SftValueEntity).Name))
                    {
                        valuesToDelete.Add((val.Item as SftValueEntity).Name);
                    }
                }
                var deleteDialogMessage = string.Format(Messages.GetText("DIAL_DEL_SOM_RegValue"));
                var windowCaption = string.Format(Messages.GetText("DIAL_DEL"));
                
                deleteDialogBox = new DeleteDialogBox(windowCaption, deleteDialogMessage, ((SftKeyEntity)treeViewRegistry.SelectedItem).Name, AppvGenWpf.AdditionalForms.DeleteType.RegistryValues);
                deleteDialogBox.SetRegValuesToDeleteList(valuesToDelete);
                deleteDialogBox.Owner = this;
                deleteDialogBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                if (regValuesRememberAnswer)
                {
                    // Each removal is followed by a list refresh, so the grid stays in step with
                    // the key after every value is removed.
                    foreach (var s in valuesToDelete)
                    {
                        ((SftKeyEntity)treeViewRegistry.SelectedItem).RemoveValueByname(s, true);
                        ((SftKeyEntity)treeViewRegistry.SelectedItem).UpdateValues(Application.Current.Dispatcher);
                    }
                }
                else
                {
                    deleteDialogBox.ShowDialog();

                   
                    if (deleteDialogBox.DialogResult != null && (bool)deleteDialogBox.DialogResult)
                    {
                        var buttonResult = deleteDialogBox.GetAnswerType();

                        if (buttonResult == DeleteAnswerType.Yes)
                        {
                            regValuesRememberAnswer = deleteDialogBox.RegValueRememberAnswer;

                            foreach (var s in valuesToDelete)
                            {
                                ((SftKeyEntity)treeViewRegistry.SelectedItem).RemoveValueByname(s, true);
                                ((SftKeyEntity)treeViewRegistry.SelectedItem).UpdateValues(Application.Current.Dispatcher);
                            }
                        }
                    }
                }
                IsSaved = false;
            }
        }

        private void contextMenuRegValRename_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewRegistry.SelectedItem != null && dataGridRegistry.SelectedItem != null)
            {
                // Only turns on in-place editing; EndRegValEdit applies the typed name.
                var regVal = ((SftValueEntity)dataGridRegistry.SelectedItem as SftValueEntity);
                regVal.EditingMode = true;
                IsSaved = false;
            }
        }

        /// <summary>
        /// Shows the value editor as a modal dialog. It returns the edited text and clears IsSaved
        /// on OK, and returns null on cancel or close.
        /// </summary>
        private string modifyRegVal(string Name, string oldVal, RegistryDataType type)
        {
            var regValModifyDialog = new ModifyOsdRegValWindow(Name, oldVal, true, type);
            regValModifyDialog.RegName = Name;
            regValModifyDialog.RegValue = oldVal;
            regValModifyDialog.ShowDialog();
            if (regValModifyDialog.DialogResult != null && (bool)regValModifyDialog.DialogResult)
            {
                IsSaved = false;

                return regValModifyDialog.RegValue;
            }
            return null;
        }

        private void contextMenuRegValModify_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewRegistry.SelectedItem != null && dataGridRegistry.SelectedItem != null)
            {
                var regVal = ((SftValueEntity)dataGridRegistry.SelectedItem as SftValueEntity);

                var oldName = (regVal).Name;
                var oldVal = string.Empty;
                // Turns the stored value into editable text. For a multi-string, an array is
                // joined with StringHelper.NewLine, and a stored string is used as it is. For
                // binary, the entity's own string form is used. For other types, ToString is used,
                // or an empty string when the value is unset.
                switch (regVal.ValueType)
                {
                    case RegistryDataType.REG_MULTI_SZ:
                        if (regVal.Value is string[])
                        {
                            oldVal = string.Join(StringHelper.NewLine, (string[])regVal.Value);
                        }
                        else
                        {
                            oldVal = regVal.Value as string;
                        }
                        break;
                    case RegistryDataType.REG_BINARY:
                        oldVal = regVal.ValueStr;
                        break;
                    default:
                        if (regVal.Value == null)
                        {
                            oldVal = string.Empty;
                        }
                        else
                        {
                            oldVal = regVal.Value.ToString();
                        }
                        break;
                }

                var newVal = this.modifyOsdRegVal(oldName, oldVal, regVal.ValueType);
                if (newVal != null)
                {
                    // Every type takes the edited text through ValueStr.
                    switch (regVal.ValueType)
                    {
                        default:
                            regVal.ValueStr = newVal;
                            break;
                    }
                }
            }
            // This is set even if the edit was cancelled or nothing was selected.
            IsSaved = false;
        }

        private void ContextMenuTreeViewVirtualRegistryExport_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewRegistry.SelectedItem != null)
            {
                // Exporting a whole key needs a license. Without one, the license form opens and
                // nothing is exported.
                if (!TordadexLicense.Details.IsLicensed)
                {
                    new LicenseForm("Registry") { Owner = this }.ShowDialog();
                    return;
                }

                if (saveRegistryKeyDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var root = (SftKeyEntity)treeViewRegistry.SelectedItem;
                    
                    BgWorkers.Instance.InProgressTitle =
                        TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("InProgressWindowAddTitleRegExport");

                    // The actual export runs on the registryExportBG background worker, which is
                    // given the selected key as its argument.
                    RegistryExtractLoadDG();
                    registryExportBG.RunWorkerAsync(root);
                }
            }
        }

        private void ContextMenu_ExportVrgValues_Click(object sender, RoutedEventArgs e)
        {
            // Unlicensed use is capped by the running exportedRegValuesCount, which keeps its
            // value between exports, so the limit applies to all values exported so far.
            if (!TordadexLicense.Details.IsLicensed && exportedRegValuesCount >= TordadexLicense.ExportRegValuesLimit)
            {
                var licenseForm = new LicenseForm("Registry");
                licenseForm.Owner = this;
                licenseForm.ShowDialog();
                return;
            }

            if (dataGridRegistry.SelectedCells != null && treeViewRegistry.SelectedItem != null)
            {
                if (saveRegistryKeyDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    var RootKey = (SftKeyEntity)treeViewRegistry.SelectedItem;
                    
                    var exportFileValue = new StringBuilder();
                    // This is the standard header of a .reg file in version 5 format, followed by
                    // a blank line and the key path in brackets.
                    exportFileValue.AppendLine("Windows Registry Editor Version 5.00");
                    exportFileValue.AppendLine(string.Empty);
                    exportFileValue.AppendLine(string.Format("[{0}]", RegistryHelper.GetRegistryPathFromVrg(((SftRegisterEntity)RootKey).Name)));

                    // The rows are read from SelectedItems, while the guard above only checks
                    // SelectedCells.
                    foreach (var regdata in dataGridRegistry.SelectedItems)
                    {
                        // If the cap is reached partway, the loop stops and the file is still
                        // written with the values done so far. For example, with a cap of 10, a
                        // count of 8 and 5 selected values, only 2 values are written.
                        if (!TordadexLicense.Details.IsLicensed && exportedRegValuesCount >= TordadexLicense.ExportRegValuesLimit)
                        {
                            var licenseForm = new LicenseForm("Registry");
                            licenseForm.Owner = this;
                            licenseForm.ShowDialog();
                            break;
                        }
                        exportFileValue.AppendLine(
                            RegistryHelper.ConvertSftToRegValue((SftValueEntity)regdata, RegType.Reg50));
                        exportedRegValuesCount++;
                    }
                    exportFileValue.AppendLine(string.Empty);
                    // WriteAllText replaces any existing file at the chosen path.
                    System.IO.File.WriteAllText(saveRegistryKeyDialog.FileName, exportFileValue.ToString());
                    Log.Info(string.Format(Messages.GetText("EXP_TO_SUC_FIN"), saveRegistryKeyDialog.FileName));
                }
            }
        }


        private void ContextMenu_ExportCurrKeyToReg(object sender, RoutedEventArgs e)
        {
            if (treeViewRegistry.SelectedItem != null && saveRegistryKeyDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The tree holds the keys themselves, and a key's Name is its whole path in the
                // virtual registry, as the values export reads it.
                var selectedItem = (SftKeyEntity)treeViewRegistry.SelectedItem;
                var exportFileValue = new StringBuilder();
                exportFileValue.AppendLine("Windows Registry Editor Version 5.00");
                exportFileValue.AppendLine(string.Empty);
                exportFileValue.AppendLine(string.Format("[{0}]", RegistryHelper.GetRegistryPathFromVrg(selectedItem.Name)));

                // There is no license check before the save dialog here. If the cap is already
                // reached, the file is written with only the header and key line.
                foreach (SftValueEntity regdata in selectedItem.Values)
                {
                    if (!TordadexLicense.Details.IsLicensed && exportedRegValuesCount >= TordadexLicense.ExportRegValuesLimit)
                    {
                        var licenseForm = new LicenseForm("Registry");
                        licenseForm.Owner = this;
                        licenseForm.ShowDialog();
                        break;
                    }
                    exportFileValue.AppendLine(RegistryHelper.ConvertSftToRegValue(regdata, RegType.Reg50));
                    exportedRegValuesCount++;
                }
                exportFileValue.AppendLine(string.Empty);
                System.IO.File.WriteAllText(saveRegistryKeyDialog.FileName, exportFileValue.ToString());
                Log.Info(string.Format(Messages.GetText("EXP_TO_SUC_FIN"), saveRegistryKeyDialog.FileName));
            }
        }

        #endregion

        #region Searching in regedit

        private void treeViewRegistry_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    // The handlers ignore their event arguments, so null is passed.
                    contextMenuRegKeyRename_Click(sender, null);
                    break;
                case Key.Delete:
                    contextMenuRegKeyDelete_Click(sender, null);
                    break;
                case Key.Return:
                    break;
            }

            // Shift is read through Windows Forms' ModifierKeys. isShift is set only when Shift is
            // held with another key, not for a press of LeftShift alone.
            isShift = false;
            KeyEventArgs args = null;
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)
            {
                if (e.Key != Key.LeftShift)
                {
                    isShift = true;
                    args = e;
                }
            }
            // Type-ahead search runs only when no key is being renamed. Because F2 has already
            // turned on EditingMode above, the key press that starts a rename is not used as a
            // search.
            if (treeViewRegistry.SelectedItem as SftKeyEntity != null &&
                !((SftKeyEntity)treeViewRegistry.SelectedItem).EditingMode &&
                e.Key != Key.LeftShift)
            {
                if (args != null)
                {
                    searchNodeByKey(args, false);
                }
                else
                    searchNodeByKey(e, false);
            }
        }
        /// <summary>
        /// Depth-first search for a child key whose short name starts with the typed buffer,
        /// ignoring case. Each child is tested before the search goes into its subtree, and only
        /// expanded keys are searched, so only visible keys can match. Once a match sets
        /// buffer.find, every later call returns true at once.
        /// </summary>
        private bool findNode(SftKeyEntity regRoot, Buffer buffer)
        {
            if (buffer.find)
                return true;
            var ret = false;
            // The sort reorders each searched key's list of entities in place, by short name.
            regRoot.RegisterEntities.Sort((a, b) => a.ShortName.CompareTo(b.ShortName));
            foreach (var x in regRoot.RegisterEntities)
            {
                var y = x as SftKeyEntity;
                if (y == null)
                    continue;
                if ((x).ShortName.ToUpper().StartsWith(buffer.buffer.ToUpper()))
                {
                    // When check fails, a one-character buffer does not select the match, but a
                    // longer one does.
                    if (check((x).Name, (x).Parent.Name))
                    {
                        buffer.find = true;
                        ((SftRegisterEntity)y).IsSelected = true;
                        setFocuseReg();
                        // Only the first match is kept, so tempNodeReg is reset elsewhere, for
                        // example by a mouse click, before a new search.
                        if (this.tempNodeReg == null)
                            this.tempNodeReg = y;
                        return buffer.find;
                    }
                    else
                    {
                        if (buffer.buffer.Length > 1)
                        {
                            buffer.find = true;
                            ((SftRegisterEntity)y).IsSelected = true;
                            setFocuseReg();
                            if (this.tempNodeReg == null)
                                this.tempNodeReg = y;
                            return buffer.find;
                        }
                    }
                }
                if (y.IsExpanded)
                    ret = findNode(y, buffer);
                if (ret)
                    break;
            }
            return ret;
        }

        private void treeViewRegistry_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A click sets the starting node of the next type-ahead search to the key that was
            // clicked.
            tempNodeReg = treeViewRegistry.SelectedItem as SftKeyEntity;
            recetNodes();
        }

        private void setFocuseReg()
        {
            // The search for the selected key's container starts at the container of the first
            // top-level item. ContainerFromItem returns null for items whose containers have not
            // been generated, in which case no item gets focus.
            var parentItem = treeViewRegistry.ItemContainerGenerator.ContainerFromItem(treeViewRegistry.Items[0]) as TreeViewItem;
            var item = FindTreeViewItemReg(parentItem, treeViewRegistry.SelectedItem as SftKeyEntity);
            if (item != null) item.Focus();
        }
        #endregion
    }
}
