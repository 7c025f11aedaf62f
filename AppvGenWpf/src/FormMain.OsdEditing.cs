/*
 * Lets the user edit the OSD packages shown in OsdTabControl: registry keys and values in the OSD
 * registry tree and grid, ProgId shell commands, scripts, environment variables, shortcuts, file
 * extensions, ProgIds, dependencies, the supported OS list, the subsystem and the VM. Each handler
 * takes the SoftPkg selected in OsdTabControl, changes its object model, and then refreshes the
 * affected grid or calls buildRegistryXmlFromTree to rebuild the registry XML from the tree. Most
 * handlers then set IsSaved to false to mark unsaved changes. Two pieces of state are shared
 * between calls: regOSDKeyRememberAnswer, which can skip the key-delete confirmation, and
 * EntitiesContainer.OsdFiles, which pushOsListToAllOsds and updateOsd change for every loaded
 * package at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BusinessLayer.Common.Messaging;
using BusinessLayer.Snapshots;
using Tordadex.Sft;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.WpfHelpers;
using AppvGenWpf.AdditionalForms;
using DeleteAnswerType = AppvGenWpf.AdditionalForms.DeleteAnswerType;
using AppvGenWpf.Helper.Registry;
using log4net;
using System.Collections;
using System.Xml;
using System.Windows.Markup;
using System.Windows.Data;

namespace AppvGenWpf
{
    public partial class FormMain : Window
    {
        /// <summary>
        /// Edits one registry value. It acts only when a key is selected in the tree and exactly
        /// one grid cell is selected. The value's current content is turned into text, shown in the
        /// edit dialog, and written back through ValueStr. The registry XML is rebuilt even when
        /// the dialog is cancelled, and IsSaved is cleared on every path.
        /// </summary>
        private void contextMenuOsdRegValModify_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewOsdRegistry.SelectedItem != null)
            {
                if (treeViewOsdRegistry.SelectedItem is SftKeyEntity)
                {
                    if (dataGridOsdRegistry.SelectedCells != null && dataGridOsdRegistry.SelectedCells.Count == 1)
                    {
                        var regVal = dataGridOsdRegistry.SelectedCells[0].Item as SftValueEntity;
                        string Name = regVal.Name;
                        string oldVal = string.Empty;
                        string valType = regVal.ValueType.ToString();

                        // Builds the text shown in the edit dialog. REG_MULTI_SZ strings are
                        // joined one per line, REG_BINARY uses ValueStr, and other types use
                        // Value.ToString() or an empty string when Value is null.
                        switch (regVal.ValueType)
                        {
                            case RegistryDataType.REG_MULTI_SZ:
                                {
                                    // Value may already hold a string array or a single string.
                                    // For example, {"a","b"} becomes "a\r\nb", so that each string
                                    // sits on its own line in the dialog. Any other type gives
                                    // null through the as cast.
                                    if (regVal.Value is string[])
                                    {
                                        oldVal = string.Join("\r\n", (string[])regVal.Value);
                                    }
                                    else
                                    {
                                        oldVal = regVal.Value as string;
                                    }
                                    break;
                                }
                            case RegistryDataType.REG_BINARY:
                                oldVal = regVal.ValueStr;
                                break;
                            default:
                                {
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
                        }

                        // A null result means the dialog was cancelled, and the value is left as
                        // it was. Assigning ValueStr hands the text back to the entity, which
                        // stores it in its own form for this type.
                        string newVal = modifyOsdRegVal(Name, oldVal, regVal.ValueType);
                        if (newVal != null) regVal.ValueStr = newVal;
                        buildRegistryXmlFromTree(((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.RegistryTree);
                    }
                }
            }
            this.IsSaved = false;
        }

        /// <summary>
        /// Shows the modal value editor, owned by the main window so that it stays on top of it.
        /// RegName and RegValue are passed to the constructor and are also set again in the
        /// initializer. The method returns the edited text only when DialogResult is true, and
        /// returns null when the dialog is closed or cancelled.
        /// </summary>
        private string modifyOsdRegVal(string Name, string oldVal, RegistryDataType type)
        {
            ModifyOsdRegValWindow modifyValueWindow = new ModifyOsdRegValWindow(Name, oldVal, true, type)
                                                          {
                                                              RegName = Name,
                                                              RegValue = oldVal,
                                                              Owner = this
                                                          };

            // ShowDialog blocks until the window closes, so DialogResult is final when it is read
            // below.
            modifyValueWindow.ShowDialog();

            if (modifyValueWindow.DialogResult.HasValue && modifyValueWindow.DialogResult.Value)
            {
                this.IsSaved = false;
                return modifyValueWindow.RegValue;
            }
            else return null;
        }

        /// <summary>
        /// Deletes the values of every selected grid cell from the key selected in the tree. The
        /// names are copied into a list first, so the removal loop does not enumerate SelectedCells
        /// while values are being removed. UpdateValues runs after each removal, so the bound view
        /// stays in step with the key.
        /// </summary>
        private void contextMenuOsdRegValDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dataGridOsdRegistry.SelectedCells != null && treeViewOsdRegistry.SelectedItem != null)
            {
                List<string> toRemoveValues = new List<string>();

                foreach (var cell in dataGridOsdRegistry.SelectedCells)
                {
                    // Selecting several cells in one row adds that row's name more than once.
                    toRemoveValues.Add(((SftRegisterEntity)cell.Item).Name);
                }

                foreach (var remValName in toRemoveValues)
                {
                    ((SftKeyEntity)treeViewOsdRegistry.SelectedItem).RemoveValueByname(remValName, true);
                    ((SftKeyEntity)treeViewOsdRegistry.SelectedItem).UpdateValues(Application.Current.Dispatcher);
                }
                buildRegistryXmlFromTree(((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.RegistryTree);
            }
            this.IsSaved = false;
        }

        /// <summary>
        /// Puts the single selected value into inline edit mode and rebuilds the registry XML. The
        /// new name is committed or reverted later, in RegValRenameTextBox_KeyDown.
        /// </summary>
        private void contextMenuOsdRegValRename_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewOsdRegistry.SelectedItem != null)
            {
                if (dataGridOsdRegistry.SelectedCells != null && dataGridOsdRegistry.SelectedCells.Count == 1)
                {
                    var selectedOsdValue = dataGridOsdRegistry.SelectedCells[0].Item as SftValueEntity;
                    selectedOsdValue.EditingMode = true;
                    buildRegistryXmlFromTree(((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.RegistryTree);
                 }
            }
            this.IsSaved = false;
        }

        /// <summary>
        /// Puts the selected key into inline edit mode. The rename is completed in
        /// RegKeyRenameTextBox_KeyDown, and no XML rebuild happens here.
        /// </summary>
        private void contextMenuOsdRegKeyRename_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewOsdRegistry.SelectedItem != null)
            {
                SftKeyEntity cmItem = (SftKeyEntity)treeViewOsdRegistry.SelectedItem;
                cmItem.EditingMode = true;
                this.IsSaved = false;
            }
        }

        /// <summary>
        /// Serves both the main registry tab and the OSD registry tab, and picks the tree by
        /// whether registryMainTAb is selected. Return commits the typed ShortName, Escape restores
        /// OldName, and all other keys pass through unchanged.
        /// </summary>
        void RegKeyRenameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TreeView tv;
            if (registryMainTAb.IsSelected) { tv = treeViewRegistry; }
            else { tv = treeViewOsdRegistry; }
            var obj = tv.SelectedItem as SftKeyEntity;
            switch (e.Key)
            {
                case Key.Return:
                    this.EndRegKeyEdit(obj, obj.ShortName);
                    break;
                case Key.Escape:
                    this.EndRegKeyEdit(obj, obj.OldName);
                    break;
            }
        }

        /// <summary>
        /// The value counterpart of the key handler. It reads the first selected cell of the grid
        /// for the active tab, so a cell must be selected. On Return it also copies ShortName into
        /// Name, which the key handler does not do.
        /// </summary>
        void RegValRenameTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            DataGrid dgr;
            if (registryMainTAb.IsSelected) { dgr = dataGridRegistry; }
            else { dgr = dataGridOsdRegistry; }
            var obj = dgr.SelectedCells[0].Item as SftValueEntity;

            switch (e.Key)
            {
                case Key.Return:
                    this.EndRegValEdit(obj, obj.ShortName);
                    obj.Name = obj.ShortName;
                    break;
                case Key.Escape:
                    this.EndRegValEdit(obj, obj.OldName);
                    break;
            }
        }

        /// <summary>
        /// Deletes the selected key. Keys without a parent, such as the tree roots, are ignored.
        /// The dialog object is built on every call, but it is shown only when no earlier answer
        /// has been remembered.
        /// </summary>
        private void contextMenuOsdRegKeyDelete_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewOsdRegistry.SelectedItem != null && ((SftKeyEntity)treeViewOsdRegistry.SelectedItem).HasParent)
            {
                SftKeyEntity cmItem = (SftKeyEntity)treeViewOsdRegistry.SelectedItem;

                string msg = string.Format(Messages.GetText("DIAL_DEL_SOM_Registry_Key"), cmItem.ShortName);
                string Title = string.Format(Messages.GetText("DIAL_DEL"));
                deleteDialogBox = new DeleteDialogBox(Title, msg, cmItem.Name, DeleteType.RegistryKey);
                deleteDialogBox.Owner = this;
                deleteDialogBox.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                // When a user has earlier answered Yes with "remember" chosen, later key deletes
                // in the OSD tree happen at once, without the dialog.
                if (regOSDKeyRememberAnswer)
                {
                    var parent = cmItem.Parent;
                    if (parent != null)
                    {
                        parent.RemoveSubKeyByShortName(cmItem.ShortName);
                    }
                    buildRegistryXmlFromTree(((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.RegistryTree);
                }
                else
                {
                    deleteDialogBox.ShowDialog();
                    // GetValueOrDefault returns false for a null result, so this branch runs only
                    // when the dialog returns true.
                    if (deleteDialogBox.DialogResult.GetValueOrDefault() && deleteDialogBox.DialogResult.HasValue)
                    {
                        DeleteAnswerType ans = deleteDialogBox.GetAnswerType();

                        if (ans == AdditionalForms.DeleteAnswerType.Yes)
                        {
                            // The remember flag is updated only on a Yes answer. Nothing here sets
                            // it back to false, so once it is true, later key deletes in this
                            // window skip the dialog.
                            this.regOSDKeyRememberAnswer = deleteDialogBox.RegKeyRememberAnswer;

                            var parent = cmItem.Parent;
                            if (parent != null)
                            {
                                parent.RemoveSubKeyByShortName(cmItem.ShortName);
                            }
                            buildRegistryXmlFromTree(((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.RegistryTree);
                        }
                    }
                }
            }
            this.IsSaved = false;
        }

        /// <summary>
        /// Adds a value whose type comes from the clicked MenuItem's Tag. The Tag must be the exact
        /// name of a RegistryDataType member, or Enum.Parse throws.
        /// </summary>
        private void ContextMenu_OsdAddRegValue_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewOsdRegistry.SelectedItem != null)
            {
                string baseValueName = "New Value #";
                RegistryDataType type = (RegistryDataType)Enum.Parse(typeof(RegistryDataType), (sender as MenuItem).Tag.ToString());
                ListCollectionView vals = ((SftKeyEntity)treeViewOsdRegistry.SelectedItem).Values;

                // Finds the first unused default name. HasValue returns a negative result when the
                // name is absent. For example, if "New Value #1" and "New Value #2" exist, the
                // loop stops at i = 3. If every number from 1 to 9999 is taken, i ends at 10000.
                int i = 1;
                for (i = 1; i < 10000; i++)
                {
                    if (((SftKeyEntity)treeViewOsdRegistry.SelectedItem).HasValue(baseValueName.Replace("#", i.ToString())) < 0)
                    {
                        break;
                    }
                }

                // The dialog is disposed when the using block ends. A null result from GetRegValue
                // leaves the key unchanged.
                using (ModifyOsdRegValWindow dlg = new ModifyOsdRegValWindow(baseValueName, string.Empty, false, type))
                {
                    dlg.Owner = Window.GetWindow(this);
                    SftValueEntity newVal = RegHelper.GetRegValue(vals, type, (baseValueName.Replace("#", i.ToString())), string.Empty, dlg, false);

                    // Any value that already has the returned name is removed before the new one
                    // is added, so the new value replaces it instead of creating a duplicate.
                    if (newVal != null)
                    {
                        ((SftKeyEntity)treeViewOsdRegistry.SelectedItem).RemoveValueByname(newVal.Name, true);
                        ((SftKeyEntity)treeViewOsdRegistry.SelectedItem).UpdateValues(Application.Current.Dispatcher);
                        ((SftKeyEntity)treeViewOsdRegistry.SelectedItem).AddValue(newVal, true);
                        buildRegistryXmlFromTree(((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.RegistryTree);
                    }
                }
            }
            this.IsSaved = false;
        }

        /// <summary>
        /// Edits the shell commands of the ProgId in the first selected cell. The commands,
        /// including any DdeExec, are deep-copied into a new list, so changes made in ShellCmdForm
        /// do not reach the model unless the user confirms.
        /// </summary>
        private void ShellCmdButton_Click(object sender, RoutedEventArgs e)
        {
            if (dataGridOsdProgID != null)
            {
                if (dataGridOsdProgID.SelectedCells != null && dataGridOsdProgID.SelectedCells.Count > 0)
                {
                    var sellist = ((ProgId)dataGridOsdProgID.SelectedCells[0].Item).ShellCommandList.Items;
                    List<ShellCommand> newList = new List<ShellCommand>();

                    foreach (var item in sellist)
                    {
                        var tmp = item;
                        ShellCommand nItem = new ShellCommand()
                        {
                            FriendlyName = tmp.FriendlyName,
                            Name = tmp.Name,
                            Overridden = tmp.Overridden,
                            Params = tmp.Params,
                        };

                        // DdeExec is copied only when present, so commands without DDE keep a null
                        // DdeExec.
                        if (tmp.DdeExec != null) nItem.DdeExec = new DDEExec()
                        {
                            Application = tmp.DdeExec.Application,
                            Command = tmp.DdeExec.Command,
                            IfExec = tmp.DdeExec.IfExec,
                            Topic = tmp.DdeExec.Topic,
                        };

                        newList.Add(nItem);
                    }

                    using (ShellCmdForm ShCmdForm = new ShellCmdForm(newList))
                    {
                        ShCmdForm.Owner = Window.GetWindow(this);
                        ShCmdForm.ShowDialog();

                        if (ShCmdForm.DialogResult.HasValue && ShCmdForm.DialogResult.Value)
                        {
                            // On confirmation, the model list is cleared and refilled with fresh
                            // copies of the form's list, so the model shares no objects with the
                            // form. Cancelling leaves the original commands untouched.
                            var objList = ((ProgId)dataGridOsdProgID.SelectedCells[0].Item).ShellCommandList.Items;
                            objList.Clear();
                            foreach (var item in ShCmdForm.ShCmdList)
                            {
                                var tmp = item;
                                ShellCommand nItem = new ShellCommand()
                                {
                                    FriendlyName = tmp.FriendlyName,
                                    Name = tmp.Name,
                                    Overridden = tmp.Overridden,
                                    Params = tmp.Params,
                                    DdeExec = tmp.DdeExec == null ? null : new DDEExec()
                                    {
                                        Application = tmp.DdeExec.Application,
                                        Command = tmp.DdeExec.Command,
                                        IfExec = tmp.DdeExec.IfExec,
                                        Topic = tmp.DdeExec.Topic,
                                    },
                                };

                                objList.Add(nItem);
                            }
                        }
                    }
                }
            }
            this.IsSaved = false;
        }

        private void buttonOsdScriptsAdd_Click(object sender, RoutedEventArgs e)
        {
            // Runs the new-script wizard. After OK, the script's settings are read from the
            // NewScriptModel.Instance singleton rather than from the window itself.
            using (ScriptEditor.NewScriptWizard.NewScriptWindow NewScript = new ScriptEditor.NewScriptWizard.NewScriptWindow(null, "FALSE", "FALSE", null, null, null))
            {
                NewScript.Owner = Window.GetWindow(this);
                NewScript.ShowDialog();
                if (NewScript.DialogResult.HasValue && NewScript.DialogResult.Value)
                {
                    Script newScript = new Script
                    {
                        Event = ScriptEditor.NewScriptWizard.NewScriptModel.Instance.Event.Value,
                        Timing = ScriptEditor.NewScriptWizard.NewScriptModel.Instance.Timing.Value,
                        Wait = ScriptEditor.NewScriptWizard.NewScriptModel.Instance.Wait,
                        Protect = ScriptEditor.NewScriptWizard.NewScriptModel.Instance.Protect,
                        ScriptType = ScriptEditor.NewScriptWizard.NewScriptModel.Instance.ScriptType.Value,
                        BindingContent = ScriptEditor.NewScriptWizard.NewScriptModel.Instance.ScriptText
                    };

                    // For every type except TextResource, the body language is parsed from the
                    // ScriptType member name. The two enums must share that name, or Enum.Parse
                    // throws.
                    if (newScript.ScriptType != Tordadex.Sft.ActionsPool.Classes.ActionsPoolResourceType.TextResource)
                    {
                        newScript.ScriptBody.Language = (ScriptBodyLanguage)Enum.Parse(typeof(ScriptBodyLanguage), newScript.ScriptType.ToString());
                    }

                    // When no OSD tab is selected, the built script is discarded.
                    if (OsdTabControl.SelectedItem != null) ((SoftPkg) OsdTabControl.SelectedItem).Dependency.AddScript(newScript);
                }
            }
            this.IsSaved = false;
        }

        private void buttonOsdScriptsRemove_Click(object sender, RoutedEventArgs e)
        {
            // Removal is driven by each script's own IsSelected flag. The list box selection count
            // only decides whether any removal happens at all. UpdateTarget then reloads
            // ItemsSource, so the list box shows the shortened list.
            if (listBoxScripts.SelectedItems != null && listBoxScripts.SelectedItems.Count > 0)
            {
                ((SoftPkg)OsdTabControl.SelectedItem).Dependency.RemoveScripts(r => r.IsSelected);
                listBoxScripts.GetBindingExpression(ListBox.ItemsSourceProperty).UpdateTarget();

                this.IsSaved = false;
            }
        }

        /// <summary>
        /// Adds a blank environment entry to the selected package and refreshes the grid so that
        /// the new row appears. The shortcut, ProgId and dependency add handlers follow the same
        /// pattern.
        /// </summary>
        private void buttonOsdEnvironmentVariablesAdd_Click(object sender, RoutedEventArgs e)
        {
            var newEntity = new Tordadex.Sft.Process.OSD.Environment();

            if (OsdTabControl.SelectedItem != null)
                ((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.EnvironmentList.Add(newEntity);

            dataGridOsdEnvironmentVariables.Items.Refresh();
            this.IsSaved = false;
        }

        private void buttonOsdEnvironmentVariablesRemove_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveAndRefresh<Tordadex.Sft.Process.OSD.Environment>(dataGridOsdEnvironmentVariables,
                ((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.EnvironmentList);
        }

        private void buttonOsdShortcutsAdd_Click(object sender, RoutedEventArgs e)
        {
            var newEntity = new Shortcut();

            if (OsdTabControl.SelectedItem != null) ((SoftPkg)OsdTabControl.SelectedItem).MgmtShortcutList.Add(newEntity);

            dataGridOsdShortcuts.Items.Refresh();
            this.IsSaved = false;
        }

        private void buttonOsdShortcutsRemove_Click(object sender, RoutedEventArgs e)
        {

            this.RemoveAndRefresh<Shortcut>(dataGridOsdShortcuts, ((SoftPkg)OsdTabControl.SelectedItem).MgmtShortcutList);
        }

        /// <summary>
        /// Removes the grid's selected rows from the backing collection and refreshes the grid once
        /// at the end. It does nothing when no row is selected. Items are removed by reference, and
        /// a selected item that is not a T becomes null through the as cast.
        /// </summary>
        private void RemoveAndRefresh<T>(DataGrid dataGrid, IList<T> collection) where T : class
        {
            if (dataGrid.SelectedItem != null)
            {
                // The loop walks the selection from last to first. For example, with three
                // selected rows it removes SelectedItems[2], then [1], then [0].
                int i = dataGrid.SelectedItems.Count;
                while (i != 0)
                {
                    collection.Remove(dataGrid.SelectedItems[i - 1] as T);
                    --i;
                }
                dataGrid.Items.Refresh();
                this.IsSaved = false;
            }
        }

        private void buttonOsdFileExtensionsAdd_Click(object sender, RoutedEventArgs e)
        {
            var newEntity = new FileExtension();

            // Unlike the other add handlers, this one refreshes the grid and clears IsSaved only
            // when a package is selected.
            if (((SoftPkg)OsdTabControl.SelectedItem) != null)
            {
                ((SoftPkg)OsdTabControl.SelectedItem).MgmtFileAssociation.FileExtensionList.Add(newEntity);
                dataGridOsdFileExtensions.Items.Refresh();
                this.IsSaved = false;
            }
        }

        private void buttonOsdFileExtensionsRemove_Click(object sender, RoutedEventArgs e)
        {

            this.RemoveAndRefresh<FileExtension>(dataGridOsdFileExtensions,
                ((SoftPkg)OsdTabControl.SelectedItem).MgmtFileAssociation.FileExtensionList);
        }

        private void buttonOsdProgIDAdd_Click(object sender, RoutedEventArgs e)
        {
            var newEntity = new ProgId();

            if (OsdTabControl.SelectedItem != null) ((SoftPkg)OsdTabControl.SelectedItem).MgmtFileAssociation.ProgIdList.Add(newEntity);

            dataGridOsdProgID.Items.Refresh();
            this.IsSaved = false;
        }

        private void buttonOsdProgIDRemove_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveAndRefresh<ProgId>(dataGridOsdProgID, ((SoftPkg)OsdTabControl.SelectedItem).MgmtFileAssociation.ProgIdList);
        }

        private void buttonOsdDependenciesAdd_Click(object sender, RoutedEventArgs e)
        {
            var newEntity = new DependenciesCodeBase();

            if (OsdTabControl.SelectedItem != null) ((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.Dependencies.Add(newEntity);

            dataGridOsdDependencies.Items.Refresh();
            this.IsSaved = false;
        }

        private void buttonOsdDependenciesRemove_Click(object sender, RoutedEventArgs e)
        {
            this.RemoveAndRefresh<DependenciesCodeBase>(dataGridOsdDependencies,
                ((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.Dependencies);
        }

        /// <summary>
        /// Links another package as a dependency. It reads the CODEBASE element under
        /// SOFTPKG/IMPLEMENTATION of an OSD file chosen by the user. With XmlResolver set to null,
        /// external resources such as DTDs are not fetched while the file loads.
        /// </summary>
        private void buttonOsdDependenciesImport_Click(object sender, RoutedEventArgs e)
        {
            if (dscOpenDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string href, guid, sysguardfile;
                href = guid = sysguardfile = string.Empty;

                string xPath = "//SOFTPKG/IMPLEMENTATION/CODEBASE";
                XmlDocument file = new XmlDocument();
                file.XmlResolver = null;
                file.Load(dscOpenDialog.FileName);
                XmlNode node = file.SelectSingleNode(xPath);

                if (node != null)
                {
                    // Only HREF, GUID and SYSGUARDFILE are read. Any attribute that is missing
                    // keeps its empty string, and all other attributes are ignored.
                    foreach (XmlAttribute item in node.Attributes)
                    {
                        switch (item.Name)
                        {
                            case "HREF":
                                href = item.Value;
                                break;
                            case "GUID":
                                guid = item.Value;
                                break;
                            case "SYSGUARDFILE":
                                sysguardfile = item.Value;
                                break;
                            default:
                                break;
                        }
                    }
                    // A dependency whose GUID already exists is refused. The comparison uses ==,
                    // so it is exact and case-sensitive. The early return also skips clearing
                    // IsSaved.
                    var existingCodeBase = ((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.Dependencies.FirstOrDefault(i => i.Guid == guid);
                    if (existingCodeBase != null)
                    {
                        Log.Error(Messages.GetText("THE_PAC_ARE_ALR_LIN"));
                        return;
                    }
                    // The package is refused as a dependency of itself only when all three
                    // attributes equal its own codebase. A file that matches on GUID but differs
                    // in HREF passes this check.
                    if (((SoftPkg)OsdTabControl.SelectedItem).Implementation.CodeBase.Guid == guid &&
                        ((SoftPkg)OsdTabControl.SelectedItem).Implementation.CodeBase.HRef == href &&
                        ((SoftPkg)OsdTabControl.SelectedItem).Implementation.CodeBase.SysGuardFile == sysguardfile)
                    {
                        Log.Error(Messages.GetText("PAC_CAN_BE_LIN_WIT_ITS"));
                        return;
                    }

                    ((SoftPkg)OsdTabControl.SelectedItem).Implementation.VirtualEnv.Dependencies.Add(new DependenciesCodeBase()
                    {
                        Guid = guid,
                        HRef = href,
                        Mandatory = "FALSE",
                        SysGuardFile = sysguardfile
                    });

                    // Dependencies declared inside the imported file are not copied. Their
                    // presence only produces a logged warning.
                    xPath = "//SOFTPKG/DEPENDENCY/CODEBASE";
                    node = file.SelectSingleNode(xPath);
                    if (node != null)
                    {
                        Log.Warn(Messages.GetText("SEL_PAC_CON_SUB_THA_WON_LIN_AUT"));
                    }
                    dataGridOsdDependencies.Items.Refresh();
                }
            }
            this.IsSaved = false;
        }

        /// <summary>
        /// Handles both checking and unchecking of an OS checkbox, whose Tag holds the OS value.
        /// Changes made while the box is not focused, such as setting IsChecked from code, are
        /// ignored. An OS is added only when it is absent and removed only when it is present, so
        /// the list never gets duplicates from here.
        /// </summary>
        private void OsCb_Checked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            if (cb != null && cb.IsFocused)
            {
                if (OsdTabControl.SelectedItem != null)
                {
                    var osList = ((SoftPkg)OsdTabControl.SelectedItem).Implementation.OSList;

                    int remIndex = osList.FindIndex(x => x.Value.Equals(cb.Tag));

                    if (cb.IsChecked.Value)
                    {
                        if (remIndex < 0)
                        {
                            osList.Add(new OS { Value = (string)cb.Tag });
                        }
                    }
                    else
                    {
                        if (remIndex >= 0)
                        {
                            osList.RemoveAt(remIndex);
                        }
                    }

                    // In "all OSDs" mode, the edited list is copied to every loaded package.
                    if (allOsdRb.IsChecked.Value)
                    {
                        pushOsListToAllOsds(((SoftPkg)OsdTabControl.SelectedItem).Implementation.OSList.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Gives every package in EntitiesContainer.OsdFiles the same OS list. All lists are
        /// cleared first, and then each package gets new OS objects, so no two packages share an
        /// instance. The caller passes an array made by ToArray. That copy matters because the
        /// selected package's own list is cleared here too, and the array keeps its entries.
        /// </summary>
        private void pushOsListToAllOsds(OS[] osList)
        {
            foreach (SoftPkg item in EntitiesContainer.OsdFiles)
            {
                var tmp = item;
                tmp.Implementation.OSList.Clear();
            }

            foreach (var curOs in osList)
            {
                foreach (SoftPkg item in EntitiesContainer.OsdFiles)
                {
                    var tmp = item;
                    tmp.Implementation.OSList.Add(new OS() { Value = curOs.Value });
                }
            }
            this.IsSaved = false;
        }

        /// <summary>
        /// Selecting "all OSDs" at once spreads the current package's OS list to every package. The
        /// null check on OsdTabControl also protects the case where the event fires before the
        /// control exists.
        /// </summary>
        private void allOsdRb_Checked(object sender, RoutedEventArgs e)
        {
            if (OsdTabControl != null && OsdTabControl.SelectedItem != null)
            {
                pushOsListToAllOsds(((SoftPkg)OsdTabControl.SelectedItem).Implementation.OSList.ToArray());
            }
        }

        /// <summary>
        /// The console radio button wins over the windows one. If neither is checked, an empty
        /// string is written. This handler does not clear IsSaved.
        /// </summary>
        private void SubsystemRb_CheckedChanged(object sender, RoutedEventArgs e)
        {
            string ss = string.Empty;

            if (consoleSubsystemRb.IsChecked.Value)
            {
                ss = "console";
            }
            else
                if (windowsSubsystemRb.IsChecked.Value)
                {
                    ss = "windows";
                }

            if (OsdTabControl.SelectedItem != null)
                ((SoftPkg)OsdTabControl.SelectedItem).Implementation.VM.SubSystem.Value = ss;
        }

        private void ExpertMode_Changed(object sender, RoutedEventArgs e)
        {
            // Shows or hides columns by their header text. The Edit Flags and Perceived Type
            // columns are visible only while ExpertMode is on.
            changeColumnsVisibility(dataGridOsdProgID, new string[1] { "Edit Flags" }, BindingHelper.Instance.ExpertMode);
            changeColumnsVisibility(dataGridOsdFileExtensions, new string[1] { "Perceived Type" }, BindingHelper.Instance.ExpertMode);
        }

        /// <summary>
        /// Writes the first checked VM choice, checking Win16, then Win32, then Win64. If none is
        /// checked, an empty string is written. Like the subsystem handler, it leaves IsSaved
        /// unchanged.
        /// </summary>
        private void VmRb_CheckedChanged(object sender, RoutedEventArgs e)
        {

            string vm = string.Empty;

            if (win16VmRb.IsChecked.Value)
            {
                vm = "Win16";
            }
            else
                if (win32VmRb.IsChecked.Value)
                {
                    vm = "Win32";
                }
                else
                    if (win64VmRb.IsChecked.Value)
                    {
                        vm = "Win64";
                    }
            if (OsdTabControl.SelectedItem != null)
                ((SoftPkg)OsdTabControl.SelectedItem).Implementation.VM.Value = vm;
        }

        /// <summary>
        /// Rebrands every loaded package. It sets the package name and points the codebase HRef at
        /// the default server. For example, if DefaultServerHref is S and sftName is App, the HRef
        /// becomes "S/App.sft".
        /// </summary>
        public void updateOsd(string packageName, string sftName, bool updateIcon)
        {
            if (EntitiesContainer.OsdFiles != null && EntitiesContainer.OsdFiles.Capacity > 0)
            {
                foreach (SoftPkg item in EntitiesContainer.OsdFiles)
                {
                    var tmp = item;
                    tmp.Package.Name = packageName;
                    tmp.Implementation.CodeBase.HRef = string.Format("{0}/{1}.sft", OSDtemplate.DefaultServerHref, sftName);
                    // When updateIcon is true, icon paths are rebased onto the package's Icons
                    // folder and keep only the file name. For example, with packageName "Foo" and
                    // icon "C:\x\a.ico", the result is "%SFT_MIME_SOURCE%/Foo Icons/a.ico".
                    // Shortcuts are always rewritten, but a ProgId is rewritten only when HasIcon
                    // is true.
                    if (updateIcon)
                    {
                        foreach (var sc in tmp.MgmtShortcutList)
                        {
                            var iconName = System.IO.Path.GetFileName(sc.Icon);
                            sc.Icon = string.Format("%SFT_MIME_SOURCE%/{0} Icons/{1}", packageName, iconName);
                        }
                        foreach (var pr in tmp.MgmtFileAssociation.ProgIdList)
                        {
                            if (pr.HasIcon)
                            {
                                var iconName = System.IO.Path.GetFileName(pr.Icon);
                                pr.Icon = string.Format("%SFT_MIME_SOURCE%/{0} Icons/{1}", packageName, iconName);
                            }
                        }
                    }
                }
            }
        }

    }
}
