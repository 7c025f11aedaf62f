using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tordadex.MsiEditor;
using Tordadex.MsiEditor.Plugins.API.Validation;
using Tordadex.MsiEditor.SoftValidation;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.ViewModels;
using Xunit;

namespace Tests.MsiEditor
{
    /// <summary>
    /// Run alone: every package opened moves the editor's one document lock (GeneralConfig.ChangeMutex).
    /// </summary>
    [CollectionDefinition("TablesTests", DisableParallelization = true)]
    public class TablesTestsCollection
    {
    }

    [Collection("TablesTests")]
    public class TablesTests
    {
        [Fact]
        public void AddsAndDropsTablesAsOneUndoableOperation()
        {
            using (var msi = new Msi(EditorPackage.Create()))
            {
                var viewModel = new AddDropTablesViewModel(msi);
                // The _Tables system table is not offered for dropping.
                Assert.DoesNotContain("_Tables", viewModel.CurrentTablesList.AllItems);
                viewModel.PredefinedTablesList.First(item => item.Item == "Binary").IsSelected = true;
                viewModel.AddTableCommand.Execute(null);
                viewModel.CurrentTablesList.First(item => item.Item == "FeatureComponents").IsSelected = true;
                viewModel.RemoveTableCommand.Execute(null);
                // Add and drop are only staged until apply.
                Assert.True(viewModel.ApplyChangesCommand.CanExecute(null));
                try
                {
                    viewModel.ApplyChangesCommand.Execute(null);
                }
                catch (FileNotFoundException)
                {
                    // Mono has no WPF: only the window's close, the last step, needs it.
                }

                Assert.NotNull(msi.Tables["Binary"]);
                Assert.Null(msi.Tables["FeatureComponents"]);
                // Both changes form one history entry, so one undo reverts both.
                Assert.Equal(1, msi.UndoRedoHistory.Count);
                msi.UndoRedoHistory.UndoHistory();
                Assert.Null(msi.Tables["Binary"]);
                // Multi-column keys join with '.': feature Main, component Core.
                Assert.Equal("Main.Core", msi.Tables["FeatureComponents"].Rows.Single().GetDictionaryKey());
            }
        }

        [Fact]
        public void FindsTheNextCellThenReplacesEveryMatchUndoably()
        {
            using (var msi = new Msi(EditorPackage.Create()))
            {
                var shown = new List<string>();
                msi.SelectTable += (table, row, column) => shown.Add(table.TableName + ":" + row.GetDictionaryKey() + ":" + column.ColumnName);
                var find = new FindViewModel(msi) { FindText = "core" };
                // Matching ignores case until MatchCase is set. The third call wraps round to the
                // first match.
                Assert.True(find.Find());
                Assert.True(find.Find());
                Assert.True(find.Find());
                Assert.Equal(new[] { "Component:Core:Component", "FeatureComponents:Main.Core:Component_", "Component:Core:Component" }, shown);

                // With Component unchecked and case matched, only the FeatureComponents cell
                // changes: one replacement. The row key changes with it, since Component_ is a key
                // column.
                find.Tables.Single(table => table.TableName == "Component").Cheked = false;
                find.MatchCase = true;
                find.FindText = "Core";
                find.ReplaceText = "Kernel";
                Assert.Equal(1, find.ReplaceAll());
                Assert.Equal("Main.Kernel", msi.Tables["FeatureComponents"].Rows[0].GetDictionaryKey());
                Assert.Equal("Core", msi.Tables["Component"].Rows[0]["Component"]);
                msi.UndoRedoHistory.UndoHistory();
                Assert.Equal("Main.Core", msi.Tables["FeatureComponents"].Rows[0].GetDictionaryKey());
                find.FindText = "nowhere";
                Assert.False(find.Find());
            }
        }

        [Fact]
        public void FiltersShowOnlyTheRowsWithTheSelectedValues()
        {
            using (var msi = new Msi(EditorPackage.Create()))
            {
                var view = msi.Tables["Property"].DefaultView;
                var items = view.GetFilterItems("Value");
                // Items are listed by type, then value. The empty item has no value text.
                Assert.Equal("Empty Other:3 Other:Demo", string.Join(" ", items.Select(item => item.Type + (item.Value.Length > 0 ? ":" + item.Value : string.Empty))));
                // Only rows whose Value is selected pass.
                view.AddFilter(items.Single(item => item.Value == "Demo"), "Value");
                Assert.Equal(new[] { "ProductName" }, view.Where(view.PassesFilters).Select(row => row.Row.GetDictionaryKey()));
                Assert.True(view.GetFilterItems("Value").Single(item => item.Value == "Demo").IsSelected);

                // A component's child in the features tab filters the table its own way; then the
                // user's filter comes back.
                view.SaveCurrentFiltersCheckedByUser();
                view.RemoveFilters();
                view.AddFilter(new FilterItem("INSTALLLEVEL", FilterItemType.Other), "Property");
                Assert.Equal(new[] { "INSTALLLEVEL" }, view.Where(view.PassesFilters).Select(row => row.Row.GetDictionaryKey()));
                // Restoring drops the Property filter and brings back the user's Demo filter.
                view.RestoreFiltersCheckedByUser();
                Assert.Equal(new[] { "ProductName" }, view.Where(view.PassesFilters).Select(row => row.Row.GetDictionaryKey()));

                // Two selected values of one column pass either, so both rows now show.
                view.AddFilter(new FilterItem("3", FilterItemType.Other), "Value");
                Assert.Equal(2, view.Count(view.PassesFilters));
                view.RemoveFilter("Value");
                // Removing the last filter leaves the view unfiltered, which shows the restore did
                // not keep the Property filter.
                Assert.False(view.IsFiltered);
            }
        }

        [Fact]
        public void SoftValidationChecksIdentifiersAndDefaultDirValues()
        {
            string error;
            var config = new SoftValidationConfig(GeneralConfig.SoftValidationConfigXmlPath);
            // Identifiers may start with '_' and hold '.', but may not start with a digit. 73
            // characters is too long.
            Assert.True(config.ValidateIdentifier("_Core.1", out error));
            Assert.Equal(string.Empty, error);
            Assert.False(config.ValidateIdentifier("1Core", out error));
            Assert.NotEmpty(error);
            Assert.False(config.ValidateIdentifier(new string('a', 73), out error));
            // DefaultDir takes short|long or target:source. A long name with a space alone, or a
            // second '|' or ':', fails.
            Assert.True(config.ValidateDefaultDirValue("PROGRA~1|Program Files", out error));
            Assert.True(config.ValidateDefaultDirValue(".:SOURCE", out error));
            Assert.False(config.ValidateDefaultDirValue("Program Files", out error));
            Assert.False(config.ValidateDefaultDirValue("A|B|C", out error));
            Assert.False(config.ValidateDefaultDirValue("a:b:c", out error));
            // Column types come from the config file. The Feature key is an identifier; Title is
            // not checked.
            Assert.Equal(ValidationColumnType.Identifier, config.GetColumnType("Feature", "Feature"));
            Assert.Equal(ValidationColumnType.DefaultDirColumn, config.GetColumnType("Directory", "DefaultDir"));
            Assert.Equal(ValidationColumnType.None, config.GetColumnType("Feature", "Title"));
        }

        [Fact]
        public void DeletingARowOffersTheRowsThatReferToIt()
        {
            using (var msi = new Msi(EditorPackage.Create()))
            using (var viewModel = new LinkedRowsSelectionViewModel(SelectionMode.Delete))
            {
                Exception failure = null;
                // The second callback records a failure, so a build error fails the next assertion
                // instead of passing unseen.
                viewModel.CurrentRevlinkRowsTree.BuildTree(new[] { msi.Tables["Component"].Rows[0] }, () => { }, e => failure = e);
                Assert.Null(failure);
                var root = viewModel.CurrentRevlinkRowsTree.Items.Single();
                Assert.Equal("FeatureComponents: Main.Core", root.Children.Single().Header);
                // The row to delete and every row referring to it start selected. Unchecking the
                // root clears them all.
                Assert.Equal(new[] { "Core", "Main.Core" }, viewModel.GetSelectedRows().Select(link => link.Row.GetDictionaryKey()));
                root.IsChecked = false;
                Assert.Empty(viewModel.GetSelectedRows());
            }
        }

        [Fact]
        public void IceMessagesBecomeValidationResults()
        {
            using (var msi = new Msi(EditorPackage.Create()))
            {
                int changes = 0;
                msi.IceValidationResultsChanged += sender => changes++;
                // Fields are tab-separated: ICE, type (1 error, 2 warning), description, help
                // link, table, column, then the key values.
                msi.AddIceValidationResult("ICE03\t1\tInvalid identifier\thttp://help\tFeature\tFeature\tMain\tx", "full.cub");
                msi.AddIceValidationResult("ICE99\t2\tOnly a warning", "full.cub");
                var result = msi.IceValidationResults[0];
                Assert.Equal(IceValidationMessageType.Error, result.Type);
                Assert.Equal(new[] { "Main", "x" }, result.Key);
                Assert.Equal("Feature", result.Column);
                Assert.Equal("Main|x", new MsiIceValidationResultExt(result).KeyText);
                Assert.Equal(IceValidationMessageType.Warning, msi.IceValidationResults[1].Type);
                // A message of three fields has no table.
                Assert.Null(msi.IceValidationResults[1].Table);
                msi.UnsetValidationResults();
                Assert.Empty(msi.IceValidationResults);
                // Two adds and the unset each raise the event once.
                Assert.Equal(3, changes);
            }
        }

        [Fact]
        public void DiscardingChangesReadsThePackageFileAgain()
        {
            using (var msi = new Msi(EditorPackage.Create()))
            {
                var feature = msi.Tables["Feature"];
                feature.Rows[0]["Title"] = "Changed";
                msi.Tables["Property"].RemoveRow(msi.Tables["Property"].Rows[0]);
                // Reopening reads the file again: the title edit and the row removal are gone, and
                // the rows are unchanged.
                msi.ReopenOriginalPackage();
                Assert.False(msi.IsChanged);
                Assert.Equal("[ProductName]", msi.Tables["Feature"].Rows[0]["Title"]);
                Assert.Equal(2, msi.Tables["Property"].Rows.Count);
                Assert.Equal(MsiRowState.Unchanged, msi.Tables["Feature"].Rows[0].RowState);
            }
        }
    }
}
