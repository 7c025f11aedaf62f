/*
 * Presents one URL shortcut, stored as InternetShortcut rows of the MSI IniFile table, as bindable
 * properties for an editor view. Getters read the wrapped IniFileMapItem or its related rows,
 * found through the IniFile lookup map. Setters ignore unchanged values and turn real changes into
 * undo/redo operations, which are passed to the package's history and then applied with Do. Name,
 * directory, URL and component changes run through AsyncBusyAction. Icon and hot key changes run
 * inline and add, edit or remove a single row each.
 */
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Helpers;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Helpers;
using System;
using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public class UrlShortcutDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so one value is shared by every instance, and each construction overwrites it
        /// inside CreateGotoCommands.
        /// </summary>
        private static GoToCommandItem selectedGoToCommand;

        private readonly ObservableCollection<GoToCommandItem> goToCommands;
        private readonly IniFileMapItem iniFileMapItem;
        private readonly Msi currentMsi;
        private List<SpecialLookupCollectionItem> componentList;

        public UrlShortcutDetailsViewModel(IniFileMapItem iniFileMapItem, Msi msi)
        {
            this.iniFileMapItem = iniFileMapItem;
            // The ObservableCollection constructor enumerates the iterator right away, so
            // selectedGoToCommand is already set when the constructor returns.
            this.goToCommands = new ObservableCollection<GoToCommandItem>(CreateGotoCommands());
            this.currentMsi = msi;
        }

        public Msi Msi
        {
            get { return this.currentMsi; }
        }

        public string Name
        {
            // Shows the stored FileName with its extension removed, so the user edits only the
            // base name.
            get { return this.GetShortcutName(this.iniFileMapItem.FileName); }
            set
            {
                // Compares against the same extension-less form the getter returns, so retyping
                // the current name does nothing.
                if (!string.IsNullOrEmpty(value) && this.GetShortcutName(this.iniFileMapItem.FileName) != value)
                {
                    Wpf.Helpers.Helper.AsyncBusyAction(() => RenameUrlShortcut(value));
                }
            }
        }

        public string Directory
        {
            get { return this.iniFileMapItem.DirectoryId; }
            set
            {
                // An empty value is ignored, so the shortcut can never be left without a
                // directory.
                if (this.iniFileMapItem.DirectoryId != value && !string.IsNullOrEmpty(value))
                {
                    Wpf.Helpers.Helper.AsyncBusyAction(() => this.ChangeUrlShortcutDirectory(value));
                }
            }
        }

        public ObservableCollection<GoToCommandItem> GoToCommands
        {
            get { return this.goToCommands; }
        }

        public GoToCommandItem SelectedGoToCommand
        {
            get { return selectedGoToCommand; }
            set
            {
                // A null selection is ignored, and the stored command stays as it was.
                if (value == null) return;
                selectedGoToCommand = value;
                // Picking an entry both stores it and runs its command at once.
                value.Command.Execute(null);
            }
        }

        public string Url
        {
            get { return this.iniFileMapItem.Value; }
            set
            {
                if (this.iniFileMapItem.Value != value && !string.IsNullOrEmpty(value))
                {
                    Wpf.Helpers.Helper.AsyncBusyAction(() => ChangeUrlShortcutTarget(value));
                }
            }
        }

        public string IconId
        {
            get
            {
                return this.Msi.LookupMaps.IniFileMap.GetUrlShortcutIconId(this.iniFileMapItem);
            }
            set
            {
                // Comparing with the getter avoids recording an undo step when the view writes
                // back the value it just read.
                if (value == this.IconId) return;

                // An empty value becomes null, which makes EditUrlShortcutItem remove the IconFile
                // row. Any other value is wrapped in an MSI formatted path. For example "Icon1"
                // becomes "[%windir]\Installer\[ProductCode]\Icon1".
                this.EditUrlShortcutItem("IconFile", string.IsNullOrEmpty(value) ? null : string.Format("[%windir]\\Installer\\[ProductCode]\\{0}", value));
            }
        }

        public uint? HotKeyCode
        {
            get
            {
                return GetUrlShortcutHotKey();
            }
            set
            {
                if(value==this.HotKeyCode)return;
                // A code of 593 is stored as the string "593". Null removes the HotKey row.
                this.EditUrlShortcutItem("HotKey", value.HasValue ? value.ToString() : null);
            }
        }

        public bool IsUrlShortcutIconEditingEnabled
        {
            get
            {
                // True when there are zero or one IconFile rows. With two or more,
                // EditUrlShortcutItem would change only the first one, so editing is turned off.
                return this.FindAllRelatedUrlShortcutItems().Count(x => x.Section == "InternetShortcut" && x.Key == "IconFile") <= 1;
            }
        }

        public bool IsUrlEditingEnabled
        {
            get
            {
                // True only when exactly one internet-shortcut IniFile item targets the same file,
                // since ChangeUrlShortcutTarget edits only this item's own row.
                return
                    this.Msi.LookupMaps.IniFileMap.Values.Cast<IniFileMapItem>().Count(
                        x => x.FileTargetPath == this.iniFileMapItem.FileTargetPath && x.IsInternetShortcut) == 1;
            }
        }

        public bool IsComponentChangeEnabled
        {
            get
            {
                // True when no other item with the same target path belongs to a different
                // component.
                return
                    this.Msi.LookupMaps.IniFileMap.Values.Cast<IniFileMapItem>().FirstOrDefault(
                        x => x.FileTargetPath == this.iniFileMapItem.FileTargetPath && x.ComponentId != this.iniFileMapItem.ComponentId) ==
                    null;
            }
        }

        public bool IsHotKeyChangeEnabled
        {
            get
            {
                // Follows the same rule as the icon flag: two or more HotKey rows turn off
                // editing.
                return this.FindAllRelatedUrlShortcutItems().Count(x => x.Section == "InternetShortcut" && x.Key == "HotKey") <= 1;
            }
        }

        public SpecialLookupCollectionItem SelectedComponent
        {
            get
            {
                // Returns null when the current component id is not in the list, for example
                // before the lookup maps load.
                return this.ComponentList.FirstOrDefault(i => i.Text == iniFileMapItem.ComponentId);
            }
            set
            {
                if (value.Text != iniFileMapItem.ComponentId)
                {
                    Wpf.Helpers.Helper.AsyncBusyAction(() => this.ChangeUrlShortcutComponent(value.Text));
                }
            }
        }

        public List<SpecialLookupCollectionItem> ComponentList
        {
            get
            {
                // The empty list is not cached. Only a list built after loading is kept and reused
                // on later calls.
                if (!this.currentMsi.LookupMaps.IsLoaded)
                    return new List<SpecialLookupCollectionItem>(Enumerable.Empty<SpecialLookupCollectionItem>());
                // The cached list is built once from ComponentMap, so components added later do
                // not appear in it.
                return (this.componentList ?? (this.componentList = this.Msi.LookupMaps.ComponentMap.Select(x => new SpecialLookupCollectionItem(x.Value.MapItemId, x.Value.ComponentInfo)).ToList()));
            }
        }
        private IEnumerable<GoToCommandItem> CreateGotoCommands()
        {
            if (this.iniFileMapItem != null)
            {
                selectedGoToCommand = new GoToCommandItem
                {
                    Command = new Command(o => GeneralConfig.MainWindowViewModel.CurrentView.SelectTableAndRowAndJumpToTablesTab(this.iniFileMapItem.CurrentMsiRow.Table, this.iniFileMapItem.CurrentMsiRow)),
                    UIText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("GoToIniFileTable")
                };
                yield return selectedGoToCommand;
            }
        }
        private uint? GetUrlShortcutHotKey()
        {
            var hotKeyItem = this.FindAllRelatedUrlShortcutItems().FirstOrDefault(x => x.Section == "InternetShortcut" && x.Key == "HotKey");
            uint parsedHotKeyCode;
            // A missing HotKey row or a value that is not an unsigned integer both give null.
            return hotKeyItem == null || !uint.TryParse(hotKeyItem.Value, out parsedHotKeyCode) ? (uint?)null : parsedHotKeyCode;
        }

        private void EditUrlShortcutItem(string itemKey,string newValue)
        {
            // Only the first matching row is used. The Is...EditingEnabled flags guard the case
            // where there are several.
            var item = this.FindAllRelatedUrlShortcutItems().FirstOrDefault(x => x.Section == "InternetShortcut" && x.Key == itemKey);

            // Clearing a value that was never stored is a no-op, with nothing recorded.
            if(item==null&&newValue==null)return;

            BaseUndoRedo undoRedoOperation;
            // There are three cases: no row gives an add, a null value gives a remove, and
            // otherwise the Value cell is edited.
            if (item == null)
            {
                // The new row gets a key of "_" followed by 32 hexadecimal digits from a new GUID.
                // It copies the directory, original file name and component from this item, so it
                // joins the same shortcut.
                var newRow = TableHelper.AddRowToIniFileTable(this.currentMsi, "_" + Guid.NewGuid().ToString("N"),
                    this.iniFileMapItem.DirectoryId, this.iniFileMapItem.OriginalFileName, "InternetShortcut",
                    itemKey, this.iniFileMapItem.ComponentId, newValue, 0);

                undoRedoOperation = new AddRowOperation(newRow);
            }
            else if (newValue == null)
            {
                undoRedoOperation = new RemoveRowOperation(item.CurrentMsiRow);
            }
            else
            {
                undoRedoOperation = new EditCellOperation(item.CurrentMsiRow,
                    this.Msi.Tables["IniFile"].Columns["Value"],
                    item.Value,
                    newValue);
            }

            // The operation is first handed to the history and then applied with Do, the same
            // order used by every edit method here.
            this.Msi.UndoRedoHistory.Do(undoRedoOperation);
            undoRedoOperation.Do();
        }

        private void ChangeUrlShortcutTarget(string newTarget)
        {
            // Edits only the Value cell of this item's own row, not the cells of related rows.
            var cmd = new EditCellOperation(this.iniFileMapItem.CurrentMsiRow,
                this.currentMsi.Tables["IniFile"].Columns["Value"],
                this.iniFileMapItem.Value,
                newTarget);
            this.currentMsi.UndoRedoHistory.Do(cmd);
            cmd.Do();
        }

        private void ChangeUrlShortcutDirectory(string newDirectory)
        {
            var allItems = this.FindAllRelatedUrlShortcutItems();
            // Every related row gets its DirProperty changed, so all rows of the shortcut stay in
            // one directory.
            var cmds = allItems.Select(x =>
                new EditCellOperation(x.CurrentMsiRow, this.currentMsi.Tables["IniFile"].Columns["DirProperty"], x.DirectoryId,
                    newDirectory)).ToArray();

            // Wrapping the edits in one GroupOperation records them as a single history entry.
            var op = new GroupOperation(cmds, this.currentMsi,
                "URL shortcut location changed.", "IniFile", new List<string>(), null);

            this.currentMsi.UndoRedoHistory.Do(op);
            op.Do();
        }

        private void RenameUrlShortcut(string newName)
        {
            // The full file name is built from the base name the user typed and "url", which is
            // the reverse of what GetShortcutName strips.
            var shortcutName = MsiEditor.Helpers.Helper.GetFullFileName(newName, "url");
            var allItems = this.FindAllRelatedUrlShortcutItems();
            // Each row's old value is its OriginalFileName, which is what undo restores.
            var cmds = allItems.Select(x =>
                new EditCellOperation(x.CurrentMsiRow, this.currentMsi.Tables["IniFile"].Columns["FileName"], x.OriginalFileName,
                    shortcutName)).ToArray();

            var op = new GroupOperation(cmds, this.currentMsi,
                "URL shortcut renamed.", "IniFile", new List<string>(), null);
            this.currentMsi.UndoRedoHistory.Do(op);
            op.Do();
        }

        private void ChangeUrlShortcutComponent(string newComponent)
        {
            var allItems = this.FindAllRelatedUrlShortcutItems();
            // Moves every related row to the new component together, which keeps
            // IsComponentChangeEnabled true afterwards.
            var cmds = allItems.Select(x =>
                new EditCellOperation(x.CurrentMsiRow, this.currentMsi.Tables["IniFile"].Columns["Component_"], x.ComponentId,
                    newComponent)).ToArray();

            var op = new GroupOperation(cmds, this.currentMsi, "URL shortcut component changed.",
                "IniFile", new List<string>(), null);
            this.currentMsi.UndoRedoHistory.Do(op);
            op.Do();
        }

        private IEnumerable<IniFileMapItem> FindAllRelatedUrlShortcutItems()
        {
            // All related-row queries go through this lookup, so which rows count as one shortcut
            // is decided by FindAllRelatedIniFileItems.
            return this.Msi.LookupMaps.IniFileMap.FindAllRelatedIniFileItems(this.iniFileMapItem).Cast<IniFileMapItem>();
        }

        private string GetShortcutName(string originalName)
        {
            return MsiEditor.Helpers.Helper.GetFileNameWithoutExtension(originalName);
        }

    }
}
