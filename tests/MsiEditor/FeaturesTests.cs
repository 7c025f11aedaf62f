using System.Collections.Generic;
using System.Linq;
using Tordadex.MsiEditor;
using Tordadex.MsiEditor.CustomAction;
using Tordadex.MsiEditor.UndoRedo;
using Xunit;

namespace Tests.MsiEditor
{
    public class FeaturesTests
    {
        [Fact]
        public void ACustomActionLandsWithItsSequenceRowAndUndoesAsOne()
        {
            var path = EditorPackage.Create();
            using (var msi = new Msi(path))
            {
                var added = new List<BaseUndoRedo>();
                msi.UndoRedoHistory.OperationAdded += added.Add;
                var first = CustomActionHelper.AddCustomAction(msi, "InstallExecuteSequence");
                var second = CustomActionHelper.AddCustomAction(msi, "InstallExecuteSequence");
                Assert.Equal(new[] { "NewCustomAction", "NewCustomAction1" }, CustomActionHelper.GetSequenceItems(msi, "InstallExecuteSequence").Select(item => item.Action));
                Assert.Equal(2, second.Sequence);
                Assert.Equal(51, second.CustomAction.Type);

                msi.UndoRedoHistory.ReloadTill(added[added.Count - 2]);
                Assert.Null(msi.Tables["CustomAction"].Rows.GetByKeys("NewCustomAction1"));
                Assert.Null(msi.Tables["InstallExecuteSequence"].Rows.GetByKeys("NewCustomAction1"));
                msi.UndoRedoHistory.ReloadTill(added.Last());

                first.Condition = "NOT Installed";
                first.Sequence = 10;
                first.CustomAction.Source = "TARGET";
                first.CustomAction.Target = "[ProductName]";
                CustomActionHelper.RenameCustomAction(msi, "NewCustomAction", "SetTarget");
                Assert.Equal("SetTarget", first.CustomAction.Name);
                msi.Save();
            }

            using (var msi = new Msi(path))
            {
                var item = CustomActionHelper.GetSequenceItems(msi, "InstallExecuteSequence").Single(i => i.Action == "SetTarget");
                Assert.Equal("NOT Installed", item.Condition);
                Assert.Equal(10, item.Sequence);
                Assert.Equal("TARGET", item.CustomAction.Source);
                Assert.Equal("[ProductName]", item.CustomAction.Target);
                Assert.True(CustomActionHelper.GetSequenceItems(msi, "InstallExecuteSequence").Single(i => i.Action == "NewCustomAction1").HasCustomAction);
            }
        }

        [Fact]
        public void APropertyEditInTheFilteredViewReachesThePropertyTable()
        {
            var path = EditorPackage.Create();
            using (var msi = new Msi(path))
            {
                var properties = msi.PropertyCustomTable;
                properties.Filters = new MsiCustomPropertyTableFilters { ShowPrivateProperties = false };
                Assert.Equal(new[] { "INSTALLLEVEL" }, properties.Rows.Select(row => row["Property"]));
                properties.Filters.ShowPublicProperties = false;
                properties.Filters.ShowPrivateProperties = true;
                var product = properties.Rows.Single();
                Assert.Equal("ProductName", product["Property"]);

                var edit = new EditCellOperation(product, properties.Columns["Value"], "Demo", "Demo 2");
                msi.UndoRedoHistory.Do(edit);
                edit.Do();
                Assert.Equal("Demo 2", msi.Tables["Property"].Rows.GetByKeys("ProductName")["Value"]);
                msi.Save();
            }

            using (var msi = new Msi(path))
            {
                Assert.Equal("Demo 2", msi.Tables["Property"].Rows.GetByKeys("ProductName")["Value"]);
            }
        }

        [Fact]
        public void ASummaryFieldEditSurvivesSaveAndReopen()
        {
            var path = EditorPackage.Create();
            using (var msi = new Msi(path))
            {
                var info = msi.SummaryInformation.Info;
                info.Title = "Demo installer";
                info.Author = "Tordadex";
                msi.SetSummaryInformation(info);
                Assert.True(msi.IsChanged);
                msi.Save();
            }

            using (var msi = new Msi(path))
            {
                Assert.Equal("Demo installer", msi.SummaryInformation.Info.Title);
                Assert.Equal("Tordadex", msi.SummaryInformation.Info.Author);
                Assert.Equal(200, msi.SummaryInformation.PageCount);
            }
        }
    }
}
