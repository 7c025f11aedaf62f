using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tordadex.MsiEditor;
using Tordadex.MsiEditor.Helpers;
using Tordadex.MsiEditor.UndoRedo;
using Xunit;

namespace Tests.MsiEditor
{
    public class UndoRedoTests
    {
        [Fact]
        public void JumpsBackAndForthThroughASeriesOfEdits()
        {
            // Each state is the text snapshot from Contents. states[n] is the package after the
            // first n operations, so states[0] is the package before any edit.
            var path = EditorPackage.Create();
            var copy = path + ".point3.msi";
            var states = new List<string>();
            using (var msi = new Msi(path))
            {
                var history = msi.UndoRedoHistory;
                var added = new List<BaseUndoRedo>();
                BaseUndoRedo current = null;
                // OperationAdded should fire once per Do, in order. OperationChanged reports the
                // entry the history now stands at, or null before the first entry.
                history.OperationAdded += added.Add;
                history.OperationChanged += operation => current = operation;
                var feature = msi.Tables["Feature"];
                var property = msi.Tables["Property"];
                var extra = feature.NewRow();
                extra["Feature"] = "Extra";
                extra["Level"] = 2;
                extra["Attributes"] = 0;
                var operations = new BaseUndoRedo[]
                {
                    new EditCellOperation(feature.Rows[0], feature.Columns["Title"], "[ProductName]", "Main"),
                    new AddRowOperation(extra),
                    new RemoveRowOperation(property.Rows.GetByKeys("INSTALLLEVEL")),
                    new EditCellOperation(property.Rows.GetByKeys("ProductName"), property.Columns["Property"], "ProductName", "ProductTitle")
                };
                states.Add(Contents(msi));
                // history.Do records the operation and operation.Do applies it. The history is
                // told first here, as in Edit.
                foreach (var operation in operations)
                {
                    history.Do(operation);
                    operation.Do();
                    states.Add(Contents(msi));
                }

                Assert.Equal(operations, added);
                // Reloading till operations[1] keeps the first two operations applied, which is
                // states[2], wherever the history stood before.
                history.ReloadTill(operations[1]);
                Assert.Equal(states[2], Contents(msi));
                Assert.Same(operations[1], current);
                // UndoHistory returns to the state before the first entry and leaves no current
                // operation.
                history.UndoHistory();
                Assert.Equal(states[0], Contents(msi));
                Assert.Null(current);
                // One reload can redo several entries at once, here all four.
                history.ReloadTill(operations[3]);
                Assert.Equal(states[4], Contents(msi));
                // Saving writes the point the history stands at, not the latest edit, so the copy
                // must match states[3].
                history.ReloadTill(operations[2]);
                msi.Save(copy);
            }

            using (var saved = new Msi(copy))
            {
                Assert.Equal(states[3], Contents(saved));
            }
        }

        [Fact]
        public void AGroupIsOneEntryDoneAndUndoneAsAWhole()
        {
            using (var msi = new Msi(EditorPackage.Create()))
            {
                var component = TableHelper.AddRowToComponentTable(msi, "Extra", "TARGETDIR", 0, null);
                var link = TableHelper.AddRowToFeatureComponentsTable(msi, "Main", "Extra");
                // Both row additions form one history entry with one operation type.
                var group = new GroupOperation(new List<BaseUndoRedo> { new AddRowOperation(component), new AddRowOperation(link) }, msi, "Create New Component", "FeatureComponents");
                var history = msi.UndoRedoHistory;
                history.Do(group);
                group.Do();
                Assert.Equal(1, history.Count);
                Assert.Equal(OperationType.AddRows, group.OperationType);
                Assert.Same(link, msi.Tables["FeatureComponents"].Rows.GetByKeys("Main", "Extra"));

                history.UndoHistory();
                Assert.Null(msi.Tables["Component"].Rows.GetByKeys("Extra"));
                Assert.Null(msi.Tables["FeatureComponents"].Rows.GetByKeys("Main", "Extra"));
                // Redoing puts back the same row instances, not copies.
                history.ReloadTill(group);
                Assert.Same(component, msi.Tables["Component"].Rows.GetByKeys("Extra"));
                Assert.Same(link, msi.Tables["FeatureComponents"].Rows.GetByKeys("Main", "Extra"));
            }
        }

        [Fact]
        public void TheSavedPointIsTheZeroState()
        {
            using (var msi = new Msi(EditorPackage.Create()))
            {
                var history = msi.UndoRedoHistory;
                var main = msi.Tables["Feature"].Rows[0];
                var first = Edit(msi, main, "Title", "A");
                var second = Edit(msi, main, "Title", "B");
                Assert.False(history.IsZeroState);
                // Saving and then calling ReloadZeroIndex marks the current point, after second,
                // as the saved one.
                msi.Save();
                history.ReloadZeroIndex();
                Assert.True(history.IsZeroState);

                // Stepping off the saved point marks the package as changed. Stepping back onto it
                // clears the mark.
                history.ReloadTill(first);
                Assert.False(history.IsZeroState);
                Assert.True(msi.IsChanged);
                history.ReloadTill(second);
                Assert.True(history.IsZeroState);
                Assert.False(msi.IsChanged);

                history.ReloadTill(first);
                List<BaseUndoRedo> reloaded = null;
                history.OperationReload += (operations, current) => reloaded = operations;
                // Editing after stepping back drops the entries past the current point. So second
                // is gone, and the reload event lists first and then third.
                var third = Edit(msi, main, "Title", "C");
                Assert.Equal(new[] { first, third }, reloaded);
                Assert.False(history.Exist(second));
                // The saved point went with second, so no point in the history is the zero state
                // any more.
                history.UndoHistory();
                history.ReloadTill(third);
                Assert.False(history.IsZeroState);
            }
        }

        [Fact]
        public void DroppedTablesComeBackWithTheirRowsAndStreams()
        {
            var path = EditorPackage.Create();
            var data = Path.Combine(Path.GetDirectoryName(path), "app.ico");
            File.WriteAllBytes(data, new byte[] { 0, 1, 2, 200 });
            using (var msi = new Msi(path))
            {
                var icon = TableHelper.AddRowToIconTable(msi, "app.ico", data, 4);
                msi.Tables["Icon"].AddRow(icon);
                msi.Save();
            }

            // The source file is deleted, so the icon bytes can only come from the stream stored
            // in the package.
            File.Delete(data);
            var copy = path + ".undone.msi";
            using (var msi = new Msi(path))
            {
                var history = msi.UndoRedoHistory;
                var group = new GroupOperation(
                    new List<BaseUndoRedo> { new AddPredefinedTableOperation("Registry", msi), new DropTableOperation(msi.Tables["Icon"]), new DropTableOperation(msi.Tables["FeatureComponents"]) },
                    msi,
                    "Add & Drop Tables",
                    "Tables");
                history.Do(group);
                group.Do();
                Assert.NotNull(msi.Tables["Registry"]);
                Assert.Null(msi.Tables["Icon"]);
                history.UndoHistory();
                Assert.Null(msi.Tables["Registry"]);
                history.ReloadTill(group);
                Assert.NotNull(msi.Tables["Registry"]);
                Assert.Null(msi.Tables["FeatureComponents"]);
                history.UndoHistory();
                // After the undo, the copy keeps FeatureComponents with its row and the Icon
                // stream, and has no Registry table.
                msi.Save(copy);
            }

            using (var saved = new Msi(copy))
            {
                Assert.Null(saved.Tables["Registry"]);
                Assert.Equal("Main.Core", saved.Tables["FeatureComponents"].Rows.Single().GetDictionaryKey());
                // The Icon stream of row 0 is written back out to compare it with the bytes stored
                // earlier.
                saved.SaveBinaryToFile("Icon", 0, "Data", data);
                Assert.Equal(new byte[] { 0, 1, 2, 200 }, File.ReadAllBytes(data));
            }
        }

        [Fact]
        public void ATransformIsUndoneAndTheEditsBeforeItStillUndo()
        {
            var path = EditorPackage.Create();
            var transform = Path.Combine(Path.GetDirectoryName(path), "changes.mst");
            using (var msi = new Msi(path))
            {
                // Two changes go into the transform, a title edit and a removed Property row,
                // hence two operations.
                msi.Tables["Feature"].Rows[0]["Title"] = "Transformed";
                msi.Tables["Property"].RemoveRow(msi.Tables["Property"].Rows.GetByKeys("INSTALLLEVEL"));
                msi.SaveTransform(transform);
            }

            using (var msi = new Msi(path))
            {
                var history = msi.UndoRedoHistory;
                var original = Contents(msi);
                // This edit comes before the transform. UndoHistory must undo both it and the
                // transform to return to the original.
                Edit(msi, msi.Tables["Component"].Rows[0], "Attributes", 4);
                var apply = new TransformOperation(msi, transform);
                apply.Do();
                history.Do(apply);
                var applied = Contents(msi);
                Assert.Equal(2, apply.Operations.Count);
                Assert.Contains("Transformed", applied);

                history.UndoHistory();
                Assert.Equal(original, Contents(msi));
                history.ReloadTill(apply);
                Assert.Equal(applied, Contents(msi));
            }
        }

        static BaseUndoRedo Edit(Msi msi, MsiRow row, string column, object value)
        {
            // The cell's current value is taken as the old value for undo.
            var operation = new EditCellOperation(row, row.Table.Columns[column], row[column], value);
            msi.UndoRedoHistory.Do(operation);
            operation.Do();
            return operation;
        }

        static string Contents(Msi msi)
        {
            // Non-system tables are taken by name, each row as its cells joined by commas. Rows
            // are sorted, so row order cannot change the text.
            return string.Join("\n", msi.Tables.Where(t => !t.IsSystem).OrderBy(t => t.TableName).Select(
                t => t.TableName + ": " + string.Join("; ", t.Rows.Select(r => string.Join(",", t.Columns.Select(c => r[c.IndexOf]))).OrderBy(s => s))));
        }
    }
}
