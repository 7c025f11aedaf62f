using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Tordadex.MsiEditor;
using Tordadex.MsiEditor.ImportRegistryFile;
using Tordadex.MsiEditor.Lookup.MsiStandartTables;
using Tordadex.MsiEditor.UndoRedo;
using Xunit;

namespace Tests.MsiEditor
{
    public class RegistryImportTests
    {
        /// <summary>
        /// Holds one key with every value type, a key with no values, and a removal key with a
        /// leading '-', which the import skips.
        /// </summary>
        const string RegFile =
            "Windows Registry Editor Version 5.00\r\n\r\n" +
            "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Acme]\r\n" +
            "@=\"Tool\"\r\n" +
            "\"Count\"=dword:0000002a\r\n" +
            "\"Data\"=hex:01,ff\r\n" +
            "\"Home\"=hex(2):25,00,41,00,25,00,00,00\r\n" +
            "\"List\"=hex(7):61,00,00,00,62,00,00,00,00,00\r\n" +
            "\"Big\"=hex(b):01,00,00,00,00,00,00,00\r\n\r\n" +
            "[HKEY_CURRENT_USER\\Software\\Acme\\Empty]\r\n\r\n" +
            "[-HKEY_CURRENT_USER\\Software\\Gone]\r\n";

        /// <summary>
        /// The items of a .reg file as ImportRegFileViewModel.ParseRegFile takes them from
        /// RegFileObject: keys without values and subkeys, and every value.
        /// </summary>
        static List<RegItem> Parse(string text)
        {
            var path = Path.GetTempFileName();
            // Version 5.00 .reg files are UTF-16, hence Encoding.Unicode.
            File.WriteAllText(path, text, Encoding.Unicode);
            var file = new RegFileObject(path);
            Assert.False(file.IsParsingError);
            var items = new List<RegItem>();
            foreach (var key in file.RegValues)
            {
                // A key with no values becomes an item of its own only when it has no subkeys.
                // Contains also matches the key itself, hence == 1.
                if (key.Value.Count == 0 && file.RegValues.Count(x => x.Key.Contains(key.Key)) == 1)
                {
                    items.Add(new RegItem(key.Key));
                }

                items.AddRange(key.Value.Select(v => new RegItem(v.Key, v.Value.Value, v.Value.RootIndex, v.Value.ParentKey, v.Value.ParentKeyWithoutRoot, v.Value.Type)));
            }

            return items;
        }

        static ImportRegFileOperation Import(Msi msi, List<RegItem> items, string defaultComponent = null)
        {
            // The Registry table must exist before the operation writes rows to it.
            msi.AddPredefinedTable(MsiStandardTables.Registry);
            var operation = new ImportRegFileOperation(msi) { RegItems = items, DefaultComponent = defaultComponent, SelectedNewFeatureName = "Main" };
            // Components are assigned before new ones are created. The operation runs before it
            // enters the history, so that undo can reverse it.
            operation.UpdateComponentFields();
            operation.AddNewComponents(items);
            operation.Do();
            msi.UndoRedoHistory.Do(operation);
            return operation;
        }

        [Fact]
        public void ARegFileBecomesRegistryRowsOfANewComponentPerKeyAndUndoRemovesThem()
        {
            var items = Parse(RegFile);
            // Line breaks inside values become '|' so each value compares on one line.
            var typed = items.Where(i => i.RegItemType != null).ToDictionary(i => i.ValueName, i => i.RegItemType + " " + i.Value.Replace(Environment.NewLine, "|"));
            Assert.Equal("REG_SZ Tool", typed[string.Empty]);
            Assert.Equal("REG_DWORD 42", typed["Count"]);
            Assert.Equal("REG_BINARY 01,ff", typed["Data"]);
            Assert.Equal("REG_EXPAND_SZ %A%", typed["Home"]);
            Assert.Equal("REG_MULTI_SZ a|b|", typed["List"]);
            Assert.Equal("REG_QWORD 01,00,00,00,00,00,00,00", typed["Big"]);
            Assert.DoesNotContain(items, i => i.Key.Contains("Gone"));

            using (var msi = new Msi(EditorPackage.Create()))
            {
                var before = msi.Tables["Component"].Rows.Count;
                Import(msi, items);

                var registry = msi.Tables["Registry"].Rows;
                // Six values plus one row for the empty key; the removal key gives none.
                Assert.Equal(7, registry.Count);
                // Root 2 is HKEY_LOCAL_MACHINE and 1 is HKEY_CURRENT_USER. The default value has a
                // null Name, mapped to "@" here.
                var values = registry.Where(r => (short)r["Root"] == 2 && (string)r["Key"] == "SOFTWARE\\Acme").ToDictionary(r => r["Name"] as string ?? "@", r => r["Value"]);
                Assert.Equal("Tool", values["@"]);
                Assert.Equal("42", values["Count"]);
                Assert.Equal("01,ff", values["Data"]);
                var empty = registry.Single(r => (short)r["Root"] == 1);
                Assert.Equal("Software\\Acme\\Empty", empty["Key"]);
                // A Name of "+" makes a valueless key be created at install.
                Assert.Equal("+", empty["Name"]);

                // New components are appended after the package's own, so skipping the old count
                // leaves one per imported key.
                var components = msi.Tables["Component"].Rows.Skip(before).ToList();
                Assert.Equal(2, components.Count);
                // Attribute 4 makes a registry entry the key path, which the next line matches to
                // a row of that component.
                Assert.All(components, c => Assert.Equal(4, Convert.ToInt32(c["Attributes"])));
                Assert.All(components, c => Assert.Equal(c["Component"], registry.Single(r => r["Registry"].Equals(c["KeyPath"]))["Component_"]));
                Assert.All(components, c => Assert.NotNull(msi.Tables["FeatureComponents"].Rows.GetByKeys("Main", c["Component"])));

                // One undo removes the registry rows and the components together.
                msi.UndoRedoHistory.UndoHistory();
                Assert.Empty(msi.Tables["Registry"].Rows);
                Assert.Equal(before, msi.Tables["Component"].Rows.Count);
            }
        }

        [Fact]
        public void ValuesTakeTheDefaultComponentOrTheComponentOfTheirKeyAndACancelWritesNothing()
        {
            const string acme = "REGEDIT4\r\n\r\n[HKEY_LOCAL_MACHINE\\SOFTWARE\\Acme]\r\n\"A\"=\"1\"\r\n";
            using (var msi = new Msi(EditorPackage.Create()))
            {
                // With a default component, every value goes to it.
                Import(msi, Parse(acme), "Core");
                Assert.Equal("Core", msi.Tables["Registry"].Rows.Single()["Component_"]);

                var items = Parse(acme + "\r\n[HKEY_LOCAL_MACHINE\\SOFTWARE\\Other]\r\n\"B\"=\"2\"\r\n");
                var operation = new ImportRegFileOperation(msi) { RegItems = items, SelectedNewFeatureName = "Main" };
                operation.UpdateComponentFields();
                operation.AddNewComponents(items);
                // Without a default, a key that already has rows keeps their component, and a new
                // key gets a generated one starting with "reg".
                Assert.Equal("Core", items.Single(i => i.ValueName == "A").Component);
                Assert.StartsWith("reg", items.Single(i => i.ValueName == "B").Component);

                // A canceled operation writes neither registry rows nor the generated component.
                operation.isCanceled = true;
                operation.Do();
                Assert.Single(msi.Tables["Registry"].Rows);
                Assert.Single(msi.Tables["Component"].Rows);
            }
        }
    }
}
