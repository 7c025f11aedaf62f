using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tordadex.MsiEditor;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Lookup.ConfigurationXmlStructure;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Lookup.MsiStandartTables;
using Xunit;

namespace Tests.MsiEditor
{
    public class LookupTests
    {
        /// <summary>
        /// These run after the standard statements. The Directory chain is TARGETDIR,
        /// ProgramFilesFolder, INSTALLDIR, then BIN and HERE. INSTALLDIR's DefaultDir holds
        /// short|long target names and, after the colon, a source name. HERE's "." adds no folder.
        /// Tools sits in BIN under feature Sub.
        /// </summary>
        static readonly string[] Tables =
        {
            "CREATE TABLE `Directory` (`Directory` CHAR(72) NOT NULL, `Directory_Parent` CHAR(72), `DefaultDir` CHAR(255) NOT NULL LOCALIZABLE PRIMARY KEY `Directory`)",
            "INSERT INTO `Directory` (`Directory`, `DefaultDir`) VALUES ('TARGETDIR', 'SourceDir')",
            "INSERT INTO `Directory` (`Directory`, `Directory_Parent`, `DefaultDir`) VALUES ('ProgramFilesFolder', 'TARGETDIR', 'PFiles')",
            "INSERT INTO `Directory` (`Directory`, `Directory_Parent`, `DefaultDir`) VALUES ('INSTALLDIR', 'ProgramFilesFolder', 'DEMOAPP|Demo App:SRC')",
            "INSERT INTO `Directory` (`Directory`, `Directory_Parent`, `DefaultDir`) VALUES ('BIN', 'INSTALLDIR', 'bin')",
            "INSERT INTO `Directory` (`Directory`, `Directory_Parent`, `DefaultDir`) VALUES ('HERE', 'INSTALLDIR', '.')",
            "INSERT INTO `Feature` (`Feature`, `Feature_Parent`, `Level`, `Attributes`) VALUES ('Sub', 'Main', 1, 0)",
            "INSERT INTO `Component` (`Component`, `Directory_`, `Attributes`) VALUES ('Tools', 'BIN', 0)",
            "INSERT INTO `FeatureComponents` (`Feature_`, `Component_`) VALUES ('Sub', 'Tools')",
            "CREATE TABLE `File` (`File` CHAR(72) NOT NULL, `Component_` CHAR(72) NOT NULL, `FileName` CHAR(255) NOT NULL LOCALIZABLE, `FileSize` LONG NOT NULL, `Version` CHAR(72), `Language` CHAR(20), `Attributes` SHORT, `Sequence` SHORT NOT NULL PRIMARY KEY `File`)",
            "INSERT INTO `File` (`File`, `Component_`, `FileName`, `FileSize`, `Sequence`) VALUES ('ToolExe', 'Tools', 'TOOL.EXE|tool.exe', 100, 1)",
            "CREATE TABLE `Registry` (`Registry` CHAR(72) NOT NULL, `Root` SHORT NOT NULL, `Key` CHAR(255) NOT NULL LOCALIZABLE, `Name` CHAR(255) LOCALIZABLE, `Value` LONGCHAR LOCALIZABLE, `Component_` CHAR(72) NOT NULL PRIMARY KEY `Registry`)",
            "INSERT INTO `Registry` (`Registry`, `Root`, `Key`, `Name`, `Value`, `Component_`) VALUES ('RegPath', 2, 'Software\\Demo', 'Path', '[INSTALLDIR]', 'Tools')",
            "INSERT INTO `Registry` (`Registry`, `Root`, `Key`, `Name`, `Component_`) VALUES ('RegSub', 2, 'Software\\Demo\\Sub', '+', 'Core')",
            "INSERT INTO `_Validation` (`Table`, `Column`, `Nullable`, `KeyTable`, `KeyColumn`) VALUES ('File', 'Component_', 'N', 'Component', 1)",
            "INSERT INTO `_Validation` (`Table`, `Column`, `Nullable`, `KeyTable`, `KeyColumn`) VALUES ('Registry', 'Component_', 'N', 'Component', 1)",
        };

        /// <summary>
        /// The maps once loaded: on a thread with a synchronization context (xunit's may have one)
        /// the first load runs after the test yields, as it does after a window's work.
        /// </summary>
        static async Task<LookupMaps> Loaded(Msi msi)
        {
            // Same wait as in FeaturesTests: subscribe first, then wait only if the maps are not
            // loaded yet.
            var loaded = new TaskCompletionSource<bool>();
            msi.OnCompletelyLoaded += (sender, e) => loaded.TrySetResult(true);
            var maps = msi.LookupMaps;
            if (!maps.IsLoaded)
            {
                await loaded.Task;
            }

            return maps;
        }

        static TreeItemBase Find(IEnumerable<TreeItemBase> tree, string path)
        {
            return TreeItemBase.FindTreeItem(tree, path, false);
        }

        [Fact]
        public async Task TreesAndMapsComeOutAsTheTablesSay()
        {
            using (var msi = new Msi(EditorPackage.Create(Tables)))
            {
                var maps = await Loaded(msi);
                Assert.True(msi.LookupHelper.IsLoaded);

                var features = maps.FeatureMap.FeatureTree;
                // An empty path gives the single root item.
                Assert.Same(features.Single(), Find(features, string.Empty));
                // Features come before components among a feature's children.
                Assert.Equal(new[] { "Sub", "Core" }, Find(features, "Features\\Main").Children.Select(node => node.Name));
                var tools = Find(features, "Features\\Main\\Sub\\Tools");
                Assert.Equal(TreeItemType.Component, tools.TreeItemType);
                // A component's children are the tables whose rows point at it: ToolExe in File
                // and RegPath in Registry.
                Assert.Equal(new[] { "File", "Registry" }, tools.Children.Select(node => node.Name));
                var file = ((ComponentChildTreeItem)tools.Children.First()).LinkedRows.Single();
                // Target is the column in the linking table that holds the component key.
                Assert.Equal(new object[] { "ToolExe", "Component_" }, new object[] { file.Row["File"], file.Target });
                Assert.Equal("Main", maps.FeatureMap["Main"].MapItemId);
                // An unknown key gives null rather than throwing.
                Assert.Null(maps.FeatureMap["Missing"]);

                var directories = maps.DirectoryMap;
                // The target path starts at ProgramFilesFolder and leaves out TARGETDIR. It takes
                // INSTALLDIR's long name "Demo App", then "bin". HERE's "." stops at "Demo App".
                Assert.Equal("ProgramFilesFolder\\Demo App\\bin", directories["BIN"].FullTargetPath);
                Assert.Equal("ProgramFilesFolder\\Demo App", directories["HERE"].FullTargetPath);
                var install = (DirectoryTreeItem)Find(directories.DirectoryTree, "TARGETDIR\\ProgramFilesFolder\\Demo App");
                // INSTALLDIR and HERE resolve to one folder, so they share one tree node.
                Assert.Equal(new[] { "INSTALLDIR", "HERE" }, install.IdList.Select(item => item.MapItemId));
                Assert.Equal(new[] { true, false }, new[] { ((DirectoryTreeItem)install.Parent).IsSystemFolder, install.IsSystemFolder });
                // The tree path keeps TARGETDIR, unlike the target path.
                Assert.Equal("TARGETDIR\\ProgramFilesFolder\\Demo App\\bin", directories["BIN"].FullTreePath);

                var exe = maps.FileMap["ToolExe"];
                Assert.Equal("ProgramFilesFolder\\Demo App\\bin\\tool.exe", exe.FileTargetPath);
                // The source path takes ProgramFilesFolder's "PFiles", INSTALLDIR's "SRC" after
                // the colon, then "bin" and the long file name.
                Assert.Equal("PFiles\\SRC\\bin\\tool.exe", exe.FileRelativeSourcePath);
                Assert.Same(maps.FileMap, maps.GetFileMap("File"));
                // A component's info is the target path of its directory.
                Assert.Equal("ProgramFilesFolder\\Demo App\\bin", maps.ComponentMap["Tools"].ComponentInfo);

                var registry = maps.RegistryMap.RegistryTree;
                // All five hives are listed in this order, even when empty.
                Assert.Equal(new[] { "HKCR", "HKCU", "HKLM", "HKU", "HKMU" }, registry.Select(hive => hive.Name));
                var demo = (RegistryTreeItem)Find(registry, "HKLM\\Software\\Demo");
                Assert.Equal(RegistryHive.HKLM, demo.RegistryHive);
                // Depth counts from the hive: HKLM 0, Software 1, Demo 2. Root 2 rows sit under
                // HKLM.
                Assert.Equal(2, demo.Depth);
                // The search covers the key's own items and those in keys below it.
                Assert.Equal(new[] { "RegPath", "RegSub" }, demo.FindMapItemsInSubKeys().Select(item => item.MapItemId));
            }
        }

        [Fact]
        public async Task MapsFollowRowsAddedThroughTheModel()
        {
            using (var msi = new Msi(EditorPackage.Create(Tables)))
            {
                var maps = await Loaded(msi);
                var events = new List<string>();
                maps.FeatureMapUpdated += (sender, e) => events.Add("features");
                maps.DirectoryMapUpdated += (sender, e) => events.Add("directories");
                maps.LookupsUpdated += (sender, e) => events.Add("lookups");
                msi.PropertyMapsUpdated += (sender, e) => events.Add("properties");
                var main = Find(maps.FeatureMap.FeatureTree, "Features\\Main");
                // Expanded first, so the test can check that an update keeps the same node and its
                // state.
                main.IsExpanded = true;

                var feature = msi.Tables["Feature"].NewRow();
                feature["Feature"] = "Extra";
                feature["Feature_Parent"] = "Main";
                feature["Level"] = 1;
                feature["Attributes"] = 0;
                // AddRow records no undo step, yet the maps must follow.
                msi.Tables["Feature"].AddRow(feature);
                // Adding a feature raises the feature map update, then the general lookup update.
                Assert.Equal(new[] { "features", "lookups" }, events);
                Assert.NotNull(maps.FeatureMap["Extra"]);
                Assert.Same(main, Find(maps.FeatureMap.FeatureTree, "Features\\Main"));
                Assert.True(main.IsExpanded);
                // The new feature goes among the features, before the component Core.
                Assert.Equal(new[] { "Sub", "Extra", "Core" }, main.Children.Select(node => node.Name));

                events.Clear();
                var directory = msi.Tables["Directory"].NewRow();
                directory["Directory"] = "DOCS";
                directory["Directory_Parent"] = "INSTALLDIR";
                directory["DefaultDir"] = "docs";
                msi.Tables["Directory"].AddRow(directory);
                msi.Tables["Component"].Rows.GetByKeys("Tools")["Directory_"] = "DOCS";
                // The directory add raises directories then lookups. The component's new
                // Directory_ raises features then lookups.
                Assert.Equal(new[] { "directories", "lookups", "features", "lookups" }, events);
                // The file's path follows its component into the new folder.
                Assert.Equal("ProgramFilesFolder\\Demo App\\docs\\tool.exe", maps.FileMap["ToolExe"].FileTargetPath);

                events.Clear();
                msi.Tables["FeatureComponents"].RemoveRow(msi.Tables["FeatureComponents"].Rows.GetByKeys("Sub", "Tools"));
                msi.Tables["Property"].Rows.GetByKeys("ProductName")["Value"] = "Other";
                maps.FeatureMap.UpdateTree(true);
                // Removing the link raises features and lookups. A Property value edit raises only
                // the property event. UpdateTree(true) raises features once more.
                Assert.Equal(new[] { "features", "lookups", "properties", "features" }, events);
                Assert.Empty(Find(maps.FeatureMap.FeatureTree, "Features\\Main\\Sub").Children);
            }
        }

        [Fact]
        public async Task TreeItemsRenameAndRemoveTheirRowsUndoably()
        {
            using (var msi = new Msi(EditorPackage.Create(Tables)))
            {
                var maps = await Loaded(msi);
                // Renaming an item renames its rows. The feature key carries into
                // FeatureComponents. The registry key changes as a prefix for every row below it.
                // Only the long-name part of DefaultDir changes.
                Find(maps.FeatureMap.FeatureTree, "Features\\Main\\Sub").EditedName = "Tooling";
                Find(maps.RegistryMap.RegistryTree, "HKLM\\Software\\Demo").EditedName = "Demo2";
                Find(maps.DirectoryMap.DirectoryTree, "TARGETDIR\\ProgramFilesFolder\\Demo App").EditedName = "Demo Two";
                Assert.NotNull(msi.Tables["FeatureComponents"].Rows.GetByKeys("Tooling", "Tools"));
                Assert.Equal(new[] { "Software\\Demo2", "Software\\Demo2\\Sub" }, msi.Tables["Registry"].Rows.Select(row => row["Key"]));
                Assert.EndsWith("|Demo Two:SRC", (string)msi.Tables["Directory"].Rows.GetByKeys("INSTALLDIR")["DefaultDir"]);
                Assert.Equal("ProgramFilesFolder\\Demo Two\\bin", maps.DirectoryMap["BIN"].FullTargetPath);

                // Deleting the component removes its row, its link, its file and RegPath. RegSub
                // stays, since it belongs to Core.
                Find(maps.FeatureMap.FeatureTree, "Features\\Main\\Tooling\\Tools").DeleteLinkedMapItems();
                Assert.Null(msi.Tables["Component"].Rows.GetByKeys("Tools"));
                // What is left: the Main.Core link, no files, RegSub, and all five directories.
                Assert.Equal(new[] { 1, 0, 1, 5 }, new[] { "FeatureComponents", "File", "Registry", "Directory" }.Select(name => msi.Tables[name].Rows.Count));
                // Three renames and the delete, one history entry each.
                Assert.Equal(4, msi.UndoRedoHistory.Count);

                // Every rename and the delete must be reverted, as the asserts after this check.
                msi.UndoRedoHistory.UndoHistory();
                Assert.NotNull(msi.Tables["FeatureComponents"].Rows.GetByKeys("Sub", "Tools"));
                Assert.Equal("ProgramFilesFolder\\Demo App\\bin\\tool.exe", maps.FileMap["ToolExe"].FileTargetPath);
                Assert.Equal(new[] { "RegPath", "RegSub" }, ((RegistryTreeItem)Find(maps.RegistryMap.RegistryTree, "HKLM\\Software\\Demo")).FindMapItemsInSubKeys().Select(item => item.MapItemId));
            }
        }

        [Fact]
        public async Task ConfigurationAndHelperDescribeTheColumns()
        {
            using (var msi = new Msi(EditorPackage.Create(Tables)))
            {
                await Loaded(msi);
                var config = msi.LookupConfig;
                Assert.Equal(MsiXmlColumnType.Guid, config["Component", "ComponentId"].ColumnType);
                // A column with no configuration entry gives null.
                Assert.Null(config["Component", "Condition"]);
                // Entries come back in mask order: index 0 is an option group, index 3 has no
                // name, index 4 has value 4.
                var attributes = LookupHelper.GenerateMaskedAttributesCollection(config["Component", "Attributes"].AttributeGroups);
                Assert.Equal(AttributeGroupType.Option, attributes[0].GroupType);
                Assert.Null(attributes[3].AttributeName);
                Assert.Equal(4, attributes[4].AttributeValue);
                // A root folder counts as existing only if the Directory table has it.
                Assert.True(config.RootDirectories.Single(folder => folder.DirecotryId == "ProgramFilesFolder").IsExistInCurrentMsi);
                Assert.False(config.RootDirectories.Single(folder => folder.DirecotryId == "DesktopFolder").IsExistInCurrentMsi);

                var helper = msi.LookupHelper;
                // Lookups are keyed by table and column. Directory choices carry their target path
                // as info.
                var folders = helper.SpecialLookupStorage["Component", "Directory_"];
                Assert.Equal("ProgramFilesFolder\\Demo App\\bin", folders.Single(item => item.Text == "BIN").InfoField);
                Assert.Equal(new[] { "Core", "Tools" }, helper.SpecialLookupStorage["Component", "Component_"].Select(item => item.Text));
                Assert.Null(helper.SpecialLookupStorage["Component", "Condition"]);
                // "[#" offers file keys and "[" offers properties. Text with no bracket offers
                // nothing, which is null rather than an empty list.
                Assert.Equal("ToolExe", helper.OnFormattedValueChanged("[#").Single().Text);
                Assert.Contains("ProductName", helper.OnFormattedValueChanged("[").Select(item => item.Text));
                Assert.Null(helper.OnFormattedValueChanged("text"));

                Assert.Same(msi.Tables["Component"], msi.Tables[MsiStandardTables.ComponentTable]);
                Assert.Equal(MsiStandardTables.DirectoryTable, msi.Tables["Directory"].TableType);
                Assert.Equal(MsiStandardTables.Feature, msi.Tables["Feature"].TableType);
                // Property gets no standard-table type here.
                Assert.Null(msi.Tables["Property"].TableType);
            }
        }
    }
}
