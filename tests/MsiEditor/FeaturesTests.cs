using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tordadex.MsiEditor;
using Tordadex.MsiEditor.CustomAction;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.SoftValidation;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Configuration;
using Xunit;

namespace Tests.MsiEditor
{
    public class FeaturesTests
    {
        /// <summary>
        /// A feature, then a component of it, made as the features tab makes them: the feature
        /// row alone, the component and its link as one group.
        /// </summary>
        [Fact]
        public async Task ANewFeatureWithAComponentLandsInTheTreeAndTheTables()
        {
            var path = EditorPackage.Create();
            using (var msi = new Msi(path))
            {
                var loaded = new TaskCompletionSource<bool>();
                // The handler is attached before IsLoaded is read, so a load finishing between the
                // two still completes the task. TrySetResult does not throw if the event is raised
                // again.
                msi.OnCompletelyLoaded += (sender, e) => loaded.TrySetResult(true);
                if (!msi.LookupMaps.IsLoaded)
                {
                    await loaded.Task;
                }

                // The feature row is one undo step on its own, as the features tab adds it.
                var feature = msi.Tables["Feature"].NewRow();
                feature["Feature"] = "NewFeature1";
                feature["Level"] = 1;
                feature["Attributes"] = 0;
                feature["Display"] = 1;
                feature["Directory_"] = "TARGETDIR";
                Run(msi, new AddRowOperation(feature));
                var component = msi.Tables["Component"].NewRow();
                component["Component"] = "NewComponent1";
                component["ComponentId"] = "{9F3B2C1D-0000-4000-8000-000000000001}";
                component["Directory_"] = "TARGETDIR";
                component["Attributes"] = 0;
                var link = msi.Tables["FeatureComponents"].NewRow();
                link["Feature_"] = "NewFeature1";
                link["Component_"] = "NewComponent1";
                // The component and its link are one group, so a single undo removes both. The
                // link's Feature_ must name the feature added above.
                Run(msi, new GroupOperation(new List<BaseUndoRedo> { new AddRowOperation(component), new AddRowOperation(link) }, msi, "Create New Component", "FeatureComponents"));

                // The path runs from the root "Features" through the feature to the component.
                var node = TreeItemBase.FindTreeItem(msi.LookupMaps.FeatureMap.FeatureTree, "Features\\NewFeature1\\NewComponent1", false);
                Assert.Equal(TreeItemType.Component, node.TreeItemType);
                msi.Save();
            }

            // Reopening the saved file shows what reached the package. Display comes back as a
            // short.
            using (var msi = new Msi(path))
            {
                Assert.Equal((short)1, msi.Tables["Feature"].Rows.GetByKeys("NewFeature1")["Display"]);
                Assert.Equal("TARGETDIR", msi.Tables["Component"].Rows.GetByKeys("NewComponent1")["Directory_"]);
                Assert.NotNull(msi.Tables["FeatureComponents"].Rows.GetByKeys("NewFeature1", "NewComponent1"));
            }
        }

        [Fact]
        public void ACustomActionLandsWithItsSequenceRowAndUndoesAsOne()
        {
            var path = EditorPackage.Create();
            using (var msi = new Msi(path))
            {
                // Every recorded operation is collected, so the test can reload history up to a
                // chosen one.
                var added = new List<BaseUndoRedo>();
                msi.UndoRedoHistory.OperationAdded += added.Add;
                var first = CustomActionHelper.AddCustomAction(msi, "InstallExecuteSequence");
                var second = CustomActionHelper.AddCustomAction(msi, "InstallExecuteSequence");
                // The second action takes the first free name, with suffix 1.
                Assert.Equal(new[] { "NewCustomAction", "NewCustomAction1" }, CustomActionHelper.GetSequenceItems(msi, "InstallExecuteSequence").Select(item => item.Action));
                Assert.Equal(2, second.Sequence);
                Assert.Equal(51, second.CustomAction.Type);

                // Reloading up to the second-to-last operation leaves out the last one. Both the
                // CustomAction row and the sequence row of the second action must go with it.
                msi.UndoRedoHistory.ReloadTill(added[added.Count - 2]);
                Assert.Null(msi.Tables["CustomAction"].Rows.GetByKeys("NewCustomAction1"));
                Assert.Null(msi.Tables["InstallExecuteSequence"].Rows.GetByKeys("NewCustomAction1"));
                // Restore the second action before the first is edited.
                msi.UndoRedoHistory.ReloadTill(added.Last());

                // These setters record no operation here, yet must persist through Save.
                first.Condition = "NOT Installed";
                first.Sequence = 10;
                first.CustomAction.Source = "TARGET";
                first.CustomAction.Target = "[ProductName]";
                // The rename must also reach the item's CustomAction object.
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
                // The untouched second action must still find its CustomAction row after
                // reopening.
                Assert.True(CustomActionHelper.GetSequenceItems(msi, "InstallExecuteSequence").Single(i => i.Action == "NewCustomAction1").HasCustomAction);
                string message;
                // Name and source rules come from the soft-validation XML at the configured path.
                var config = new SoftValidationConfig(GeneralConfig.SoftValidationConfigXmlPath);
                Assert.True(CustomActionHelper.ValidateActionName(item.Action, out message, config));
                // A rejected source must explain itself in the message.
                Assert.False(CustomActionHelper.ValidateActionSource("1 target", out message, config));
                Assert.NotEmpty(message);
            }
        }

        [Fact]
        public void APropertyEditInTheFilteredViewReachesThePropertyTable()
        {
            var path = EditorPackage.Create();
            using (var msi = new Msi(path))
            {
                var properties = msi.PropertyCustomTable;
                // With private properties hidden, only the all-uppercase INSTALLLEVEL is left.
                properties.Filters = new MsiCustomPropertyTableFilters { ShowPrivateProperties = false };
                Assert.Equal(new[] { "INSTALLLEVEL" }, properties.Rows.Select(row => row["Property"]));
                // The filters are changed in place, not replaced, and the rows must follow.
                properties.Filters.ShowPublicProperties = false;
                properties.Filters.ShowPrivateProperties = true;
                var product = properties.Rows.Single();
                Assert.Equal("ProductName", product["Property"]);

                // The old value has to match the stored one, "Demo".
                var edit = new EditCellOperation(product, properties.Columns["Value"], "Demo", "Demo 2");
                msi.UndoRedoHistory.Do(edit);
                edit.Do();
                // An edit in the filtered view writes through to the Property table.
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
                // Info is a value to change and hand back. SetSummaryInformation is what marks the
                // document changed.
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
                // PageCount stays 200, as in the package as built.
                Assert.Equal(200, msi.SummaryInformation.PageCount);
            }
        }

        /// <summary>
        /// Records the operation in the history, then applies it. Recording alone does not change
        /// the rows.
        /// </summary>
        static void Run(Msi msi, BaseUndoRedo operation)
        {
            msi.UndoRedoHistory.Do(operation);
            operation.Do();
        }
    }
}
