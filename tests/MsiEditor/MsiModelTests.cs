using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tordadex.MsiEditor;
using Tordadex.MsiEditor.Exceptions;
using Tordadex.MsiEditor.Lookup.MsiStandartTables;
using Tordadex.MsiEditor.Schema;
using Xunit;

namespace Tests.MsiEditor
{
    public class MsiModelTests
    {
        [Fact]
        public void OpensTablesWithTheirKeysTypesRowsAndSummary()
        {
            using (var msi = new Msi(EditorPackage.Create()))
            {
                Assert.Contains("_Tables", msi.Tables.Select(t => t.TableName));
                // _Tables is listed like other tables but flagged as a system table.
                Assert.True(msi.Tables["_Tables"].IsSystem);
                Assert.Null(msi.Tables["Missing"]);
                var feature = msi.Tables[MsiStandardTables.Feature];
                Assert.Equal(new[] { "Feature" }, feature.KeyColumns.Select(c => c.ColumnName));
                // SHORT columns have type short, and their cells read back as short.
                Assert.Equal(typeof(short), feature.Columns["Level"].DataType);
                Assert.True(feature.Columns["Level"].ColumnInfo.IsRequired);
                // The size comes from the CHAR(64) in the table's definition.
                Assert.Equal(64, feature.Columns["Title"].ColumnInfo.Size);
                var main = feature.Rows.GetByKeys("Main");
                Assert.Equal((short)1, main["Level"]);
                // Empty cells read as DBNull.Value, not null.
                Assert.Equal(DBNull.Value, main["Feature_Parent"]);
                Assert.Equal(MsiRowState.Unchanged, main.RowState);
                // The dictionary key joins the key values with a dot: "Main" and "Core" give
                // "Main.Core".
                Assert.Same(msi.Tables["FeatureComponents"].Rows[0], msi.Tables["FeatureComponents"].Rows.DictionaryOfRows["Main.Core"]);
                Assert.Equal(200, msi.SummaryInformation.PageCount);
                Assert.Equal("_Validation", msi.Tables[MsiStandardTables.Validation].TableName);
            }
        }

        [Fact]
        public void EditsRowsAndCellsThenSavesThemToThePackage()
        {
            var path = EditorPackage.Create();
            using (var msi = new Msi(path))
            {
                var changes = new List<string>();
                // A cell edit reports its column name, and a row change reports the row key.
                msi.MsiChanged += (table, row, column, type) => changes.Add(type + " " + (column != null ? column.ColumnName : row != null ? row.GetDictionaryKey() : ""));
                var feature = msi.Tables["Feature"];
                var main = feature.Rows.GetByKeys("Main");
                main["Title"] = "Main feature";
                // Level given as the string "3" comes back as short 3 after reopening.
                main["Level"] = "3";
                var extra = feature.NewRow();
                Assert.Equal(MsiRowState.New, extra.RowState);
                extra["Feature"] = "Extra";
                extra["Level"] = 2;
                extra["Attributes"] = 0;
                feature.AddRow(extra);
                // A row with no key values is refused.
                Assert.Throws<MsiException>(() => feature.AddRow(feature.NewRow()));
                var level = msi.Tables["Property"].Rows.GetByKeys("INSTALLLEVEL");
                msi.Tables["Property"].RemoveRow(level);
                var product = msi.Tables["Property"].Rows.GetByKeys("ProductName");
                // Changing a key cell keeps the same row object, which is then found by its new
                // key.
                product["Property"] = "ProductTitle";

                Assert.Equal(new[] { "AfterUpdate Title", "AfterUpdate Level", "AfterUpdate Extra", "RowDeleted INSTALLLEVEL", "AfterUpdate Property" }, changes);
                Assert.Equal(MsiRowState.Modified, main.RowState);
                Assert.Equal(MsiRowState.Added, extra.RowState);
                Assert.Equal(MsiRowState.Delete, level.RowState);
                // A deleted row is no longer in the rows, so its index is -1.
                Assert.Equal(-1, level.IndexOf);
                Assert.Same(product, msi.Tables["Property"].Rows.GetByKeys("ProductTitle"));
                Assert.True(msi.IsChanged);

                msi.Save();
                // Save clears the changed flag and returns added rows to Unchanged.
                Assert.False(msi.IsChanged);
                Assert.Equal(MsiRowState.Unchanged, extra.RowState);
            }

            using (var msi = new Msi(path))
            {
                var feature = msi.Tables["Feature"];
                Assert.Equal("Main feature", feature.Rows.GetByKeys("Main")["Title"]);
                Assert.Equal((short)3, feature.Rows.GetByKeys("Main")["Level"]);
                Assert.Equal((short)2, feature.Rows.GetByKeys("Extra")["Level"]);
                Assert.Equal(new[] { "ProductTitle" }, msi.Tables["Property"].Rows.Select(r => r["Property"]));
            }
        }

        [Fact]
        public void SavesTheChangesAsATransformThatAppliesToTheOriginal()
        {
            var path = EditorPackage.Create();
            var transform = Path.Combine(Path.GetDirectoryName(path), "changes.mst");
            var data = Path.Combine(Path.GetDirectoryName(path), "data.bin");
            // The bytes read back later must match these exactly.
            File.WriteAllBytes(data, new byte[] { 1, 2, 3, 250 });
            using (var msi = new Msi(path))
            {
                // With no changes there is nothing to put in a transform, and the call throws.
                Assert.Throws<MsiException>(() => msi.SaveTransform(transform));
                // The non-ASCII title has to survive the transform.
                msi.Tables["Feature"].Rows[0]["Title"] = "Grüße";
                msi.Tables["Property"].RemoveRow(msi.Tables["Property"].Rows.GetByKeys("INSTALLLEVEL"));
                var binary = msi.AddPredefinedTable("Binary");
                var row = binary.NewRow();
                row["Name"] = "Logo";
                row["Data"] = new MsiBinary { FilePath = data, Size = 4 };
                binary.AddRow(row);
                msi.SaveTransform(transform);
                // Saving as a transform also clears the changed flag.
                Assert.False(msi.IsChanged);
            }

            using (var msi = new Msi(path, transform))
            {
                // Opened with a transform, the document takes the transform's file name.
                Assert.Equal("changes.mst", msi.FileName);
                Assert.Equal("Grüße", msi.Tables["Feature"].Rows[0]["Title"]);
                Assert.Null(msi.Tables["Property"].Rows.GetByKeys("INSTALLLEVEL"));
                var copy = data + ".out";
                msi.SaveBinaryToFile("Binary", 0, "Data", copy);
                Assert.Equal(new byte[] { 1, 2, 3, 250 }, File.ReadAllBytes(copy));
            }

            using (var msi = new Msi(path))
            {
                // The original package is untouched, so it has no Binary table.
                Assert.Null(msi.Tables["Binary"]);
                // A file that is not a transform throws its own exception type.
                Assert.Throws<MsiApplyTransformException>(() => msi.ApplyTransform(data));
                msi.ApplyTransform(transform);
                // An applied transform is a pending edit: states are marked and IsChanged is set.
                Assert.Equal(MsiTableState.Changed, msi.Tables["Feature"].TableState);
                Assert.Equal(MsiTableState.Added, msi.Tables["Binary"].TableState);
                Assert.Equal(MsiRowState.Modified, msi.Tables["Feature"].Rows[0].RowState);
                Assert.True(msi.IsChanged);
            }
        }

        [Fact]
        public void ASecondEditorOfTheDocumentIsReadOnlyAndCannotOverwriteIt()
        {
            var path = EditorPackage.Create();
            using (var first = new Msi(path))
            using (var second = new Msi(path))
            {
                // The first editor holds the document, so the second opens read-only.
                Assert.False(first.IsReadOnlyMode);
                Assert.True(second.IsReadOnlyMode);
                second.Tables["Feature"].Rows[0]["Title"] = "Other";
                // A read-only editor cannot save over the file it opened. Saving elsewhere works
                // and makes the copy its original path.
                Assert.Throws<MsiOriginalFileIOException>(() => second.Save());
                var copy = path + ".copy.msi";
                second.Save(copy);
                Assert.Equal(copy, second.OriginalMsiFilePath);
                first.Save();
            }

            // Closed, the document is free again: opened once more in the same run, it is not
            // read-only.
            using (var msi = new Msi(path))
            {
                Assert.False(msi.IsReadOnlyMode);
                // The second editor's edit never reached the document.
                Assert.Equal("[ProductName]", msi.Tables["Feature"].Rows[0]["Title"]);
            }
        }

        [Fact]
        public void LinksRowsThroughKeyReferencesAndFormattedCells()
        {
            using (var msi = new Msi(EditorPackage.Create()))
            {
                var link = msi.Tables["FeatureComponents"].Rows[0];
                // Without true, only key references from _Validation are followed, in column
                // order.
                Assert.Equal(new[] { "Feature_ => Feature.Feature", "Component_ => Component.Component" },
                             link.GetLinkedRows(false).Select(l => l.Source + " => " + l.TableName + "." + l.Target));
                var main = msi.Tables["Feature"].Rows[0];
                Assert.Same(link, main.GetReverseLinkedRows().Single().Row);
                // With true, the "[ProductName]" in Title links to the Property row.
                var formatted = main.GetLinkedRows(true).Single();
                Assert.True(formatted.IsFormatted);
                Assert.Equal("ProductName", formatted.Row.GetDictionaryKey());
                var product = msi.Tables["Property"].Rows.GetByKeys("ProductName");
                // Reverse links skip formatted references unless true is passed.
                Assert.Empty(product.GetReverseLinkedRows());
                Assert.Same(main, product.GetReverseLinkedRows(true).Single().Row);
            }
        }

        [Fact]
        public void AddsAndDropsAPredefinedTableOfTheSchema()
        {
            // The schema is static and needs no open package.
            var schema = TableBase.SchemaStorage;
            Assert.Contains(1252, schema.CodePages.Select(c => c.Code));
            // Schema 200 lists MsiFileHash but not MsiServiceConfig.
            var tables200 = schema.Schemas.Single(s => s.MinSchema == 200).Tables.Select(t => t.Name).ToList();
            Assert.Contains("MsiFileHash", tables200);
            Assert.DoesNotContain("MsiServiceConfig", tables200);

            var path = EditorPackage.Create();
            using (var msi = new Msi(path))
            {
                var events = new List<TableListChangeType>();
                msi.TableListChanged += (sender, e) => events.Add(e.ChangeType);
                var registry = msi.AddPredefinedTable(MsiStandardTables.Registry);
                // Adding a table that exists returns it, with no second Added event.
                Assert.Same(registry, msi.AddPredefinedTable("Registry"));
                Assert.Equal(MsiTableState.Added, registry.TableState);
                Assert.Equal(typeof(short), registry.Columns["Root"].DataType);
                // The new table is registered in _Tables.
                Assert.Contains("Registry", msi.Tables["_Tables"].Rows.Select(r => r["Name"]));
                var row = registry.NewRow();
                row["Registry"] = "reg1";
                row["Root"] = 2;
                row["Key"] = "Software\\Demo";
                row["Component_"] = "Core";
                registry.AddRow(row);
                // The Registry row still names Core, yet Component is dropped, and it stays gone
                // after reopening.
                msi.DropTable(msi.Tables["Component"]);
                Assert.Equal("Added Removed", string.Join(" ", events));
                // Only tables the schema knows can be added.
                Assert.Throws<MsiException>(() => msi.AddPredefinedTable("NoSuchTable"));
                msi.Save();
            }

            using (var msi = new Msi(path))
            {
                Assert.Equal("Software\\Demo", msi.Tables["Registry"].Rows.GetByKeys("reg1")["Key"]);
                Assert.Null(msi.Tables["Component"]);
            }
        }

        [Fact]
        public void CustomViewsShowTheSelectedSourceRowsAndWriteThroughToThem()
        {
            using (var msi = new Msi(EditorPackage.Create()))
            {
                var file = msi.AddPredefinedTable("File");
                var row = file.NewRow();
                row["File"] = "app.exe";
                row["Component_"] = "Core";
                row["FileName"] = "app.exe";
                row["FileSize"] = 10;
                row["Sequence"] = 1;
                file.AddRow(row);
                var ini = msi.AddPredefinedTable("IniFile");
                var iniRow = ini.NewRow();
                iniRow["IniFile"] = "settings";
                iniRow["FileName"] = "app.ini";
                iniRow["Section"] = "Main";
                iniRow["Key"] = "Mode";
                iniRow["Value"] = "1";
                iniRow["Action"] = 0;
                iniRow["Component_"] = "Core";
                ini.AddRow(iniRow);

                var files = msi.FileSystemCustomTable;
                // The file system view shows File and IniFile rows together.
                Assert.Equal(new[] { "app.exe", "app.ini" }, files.Rows.Select(r => r["FileName"]));
                // Selection filters by the rows' own keys.
                files.SelectedItemIDs = new HashSet<string> { "settings" };
                var shown = (MsiCustomFileRow)files.Rows.Single();
                Assert.Equal("IniFile", shown.OriginalTableName);
                Assert.Equal("settings", shown.OriginalKeys.Keys.Single());
                // Columns that IniFile lacks show DBNull.Value.
                Assert.Equal(DBNull.Value, shown["FileSize"]);
                shown["FileName"] = "other.ini";
                Assert.Equal("other.ini", iniRow["FileName"]);
                // Removing from the view removes the IniFile row.
                files.RemoveRow(files.Rows.Single());
                Assert.Empty(ini.Rows);

                var properties = msi.PropertyCustomTable;
                properties.Filters = new MsiCustomPropertyTableFilters { ShowPrivateProperties = false };
                Assert.Equal(new object[] { "INSTALLLEVEL" }, properties.Rows.Select(r => r["Property"]));
                properties.Filters.ShowPublicProperties = false;
                properties.Filters.ShowPrivateProperties = true;
                Assert.Equal(new object[] { "ProductName" }, properties.Rows.Select(r => r["Property"]));
            }
        }
    }
}
