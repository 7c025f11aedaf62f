using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Tordadex.MsiEditor.Helpers;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Utils;

namespace Tordadex.MsiEditor.ImportShortcut
{
    /// <summary>
    /// The shortcut the list selects after a change: a Shortcut key (Msi), or the IniFile key of
    /// an internet shortcut (Lnk).
    /// </summary>
    public class ShortcutToSelect
    {
        public string ShortcutId { get; set; }

        public ShortcutItemType ShortcutType { get; set; }
    }

    /// <summary>
    /// Imports shortcut files into the package as one entry of the history: .lnk files as
    /// Shortcut rows, read by Tordadex.StartingComPoint.exe beside this assembly (its list:
    /// ShortcutMain.ListPath), .url files (INI text) as IniFile rows of their InternetShortcut
    /// section in ProgramMenuFolder. Each shortcut gets a component of its own, whose key path is
    /// a registry value, linked to the first feature, as the Shortcuts tab makes them.
    /// </summary>
    public class ImportShortcut
    {
        private const string ProgramName = "Tordadex.StartingComPoint.exe";

        private readonly Msi msi;

        private readonly Dictionary<string, HashSet<string>> takenKeys = new Dictionary<string, HashSet<string>>();

        public ImportShortcut(Msi msi)
        {
            this.msi = msi;
        }

        /// <summary>
        /// The last shortcut imported.
        /// </summary>
        public ShortcutToSelect SelectedShortcut { get; private set; }

        public int ShortcutsCount { get; private set; }

        /// <summary>
        /// The Shortcut table's Hotkey of a hot key as text, e.g. "Ctrl+Alt+K": the modifiers
        /// (Shift 1, Ctrl 2, Alt 4, Ext 8) in the high byte, the key's virtual-key code (a letter
        /// or digit, F1-F24) in the low byte; 0 for none or another key.
        /// </summary>
        public static int GetHotkey(string text)
        {
            int modifiers = 0;
            int key = 0;
            foreach (string part in (text ?? string.Empty).ToUpperInvariant().Split(new[] { '+' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()))
            {
                int index = Array.IndexOf(new[] { "SHIFT", "CTRL", "ALT", "EXT" }, part);
                int function;
                if (index >= 0)
                {
                    modifiers |= 1 << index;
                }
                else if (part.Length == 1 && char.IsLetterOrDigit(part[0]) && part[0] < 128)
                {
                    key = part[0];
                }
                else if (part.StartsWith("F") && int.TryParse(part.Substring(1), out function) && function >= 1 && function <= 24)
                {
                    key = 0x6F + function;
                }
            }

            return key == 0 ? 0 : (modifiers << 8) | key;
        }

        /// <summary>
        /// Adds the shortcuts of the files; false when the package is read-only or Tordadex.StartingComPoint could not
        /// read the .lnk files.
        /// </summary>
        public bool CreateNames(string[] fileNames)
        {
            if (!Helper.CheckAndCreateStandartFolders(msi))
            {
                return false;
            }

            TableHelper.CreateShortcutTableIfNotExist(msi);
            TableHelper.CreateComponentTableIfNotExist(msi);
            TableHelper.CreateRegistryTableIfNotExist(msi);
            var rows = new List<MsiRow>();
            var links = fileNames.Where(file => !file.EndsWith(".url", StringComparison.OrdinalIgnoreCase)).ToList();
            if (links.Count > 0)
            {
                var program = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ProgramName), "\"" + string.Join(";", links) + "\"") { UseShellExecute = false };
                using (var process = Process.Start(program))
                {
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        return false;
                    }
                }

                List<ShortcutData> shortcuts;
                using (var stream = File.OpenRead(ShortcutMain.ListPath))
                {
                    shortcuts = (List<ShortcutData>)new XmlSerializer(typeof(List<ShortcutData>), new XmlRootAttribute("Shortcuts")).Deserialize(stream);
                }

                foreach (var shortcut in shortcuts)
                {
                    rows.AddRange(ShortcutRows(shortcut));
                }
            }

            foreach (var file in fileNames.Except(links))
            {
                rows.AddRange(InternetShortcutRows(file));
            }

            var operation = new GroupOperation(rows.Select(row => new AddRowOperation(row)), msi, "Import Shortcuts", "Shortcut") { RunFromSeparateThread = true };
            msi.UndoRedoHistory.Do(operation);
            operation.Do();
            ShortcutsCount = fileNames.Length;
            return true;
        }

        private IEnumerable<MsiRow> ShortcutRows(ShortcutData shortcut)
        {
            string name = Path.GetFileNameWithoutExtension(shortcut.FileName.Replace('\\', '/'));
            string id = Unique("Shortcut", name);
            string component = Unique("Component", "Shortcut_" + id);
            string icon = null;
            if (File.Exists(shortcut.IconFile))
            {
                icon = Unique("Icon", Path.GetFileName(shortcut.IconFile));
                yield return TableHelper.AddRowToIconTable(msi, icon, shortcut.IconFile, new FileInfo(shortcut.IconFile).Length);
            }

            var row = TableHelper.AddRowToShortcutTable(msi, id, "ProgramMenuFolder", Helper.GetComplexFileName(name, null), component, shortcut.Target, shortcut.Arguments, shortcut.Description, GetHotkey(shortcut.Hotkey), icon, shortcut.IconIndex, null);
            row["ShowCmd"] = shortcut.ShowCmd;
            yield return row;
            foreach (var componentRow in ComponentRows(id, component))
            {
                yield return componentRow;
            }

            SelectedShortcut = new ShortcutToSelect { ShortcutId = id, ShortcutType = ShortcutItemType.Msi };
        }

        private IEnumerable<MsiRow> InternetShortcutRows(string file)
        {
            string name = Path.GetFileName(file.Replace('\\', '/'));
            string component = Unique("Component", "_" + Guid.NewGuid().ToString("N"));
            string section = null;
            string first = null;
            foreach (var line in File.ReadAllLines(file).Select(text => text.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("["))
                {
                    section = line.Trim('[', ']');
                }
                else if (equals > 0 && string.Equals(section, "InternetShortcut", StringComparison.OrdinalIgnoreCase))
                {
                    string id = Unique("IniFile", "_" + Guid.NewGuid().ToString("N"));
                    first = first ?? id;
                    yield return TableHelper.AddRowToIniFileTable(msi, id, "ProgramMenuFolder", name, section, line.Substring(0, equals), component, line.Substring(equals + 1), 0);
                }
            }

            foreach (var componentRow in ComponentRows(first ?? component, component))
            {
                yield return componentRow;
            }

            SelectedShortcut = new ShortcutToSelect { ShortcutId = first, ShortcutType = ShortcutItemType.Lnk };
        }

        /// <summary>
        /// A registry value as the component's key path, the component and its link to the first
        /// feature.
        /// </summary>
        private IEnumerable<MsiRow> ComponentRows(string shortcut, string component)
        {
            string registry = Unique("Registry", "Dummy_Shortcut_" + shortcut);
            yield return TableHelper.AddRowToRegistryTable(msi, registry, 1, @"Software\[Manufacturer]\[ProductName]\[ProductVersion]\[ProductCode]", Unique("Registry", "Dummy_" + shortcut), "+", component);
            yield return TableHelper.AddRowToComponentTable(msi, component, "TARGETDIR", 4, registry);
            var feature = msi.Tables["Feature"] == null ? null : msi.Tables["Feature"].Rows.FirstOrDefault();
            if (feature != null)
            {
                yield return TableHelper.AddRowToFeatureComponentsTable(msi, feature["Feature"].ToString(), component);
            }
        }

        /// <summary>
        /// An identifier made from the name that no row of the table and no row of this import
        /// has as its key.
        /// </summary>
        private string Unique(string tableName, string name)
        {
            HashSet<string> taken;
            if (!takenKeys.TryGetValue(tableName, out taken))
            {
                taken = takenKeys[tableName] = new HashSet<string>(msi.Tables[tableName] == null ? Enumerable.Empty<string>() : msi.Tables[tableName].Rows.DictionaryOfRows.Keys);
            }

            string key = Helper.GetUniqueIdentifier(taken, name);
            taken.Add(key);
            return key;
        }
    }
}
