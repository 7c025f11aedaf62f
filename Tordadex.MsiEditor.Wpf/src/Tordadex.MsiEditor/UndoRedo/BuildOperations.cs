using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tordadex.MsiEditor.FileOperations;
using Tordadex.MsiEditor.Helpers;

namespace Tordadex.MsiEditor.UndoRedo
{
    /// <summary>
    /// The rows that the import of files (InfoContainer) adds, for an AddFilesOperation: new
    /// directories; new components with their FeatureComponents rows; File rows, numbered on
    /// after the package's last sequence, with the Media row that holds them (a new cabinet, the
    /// chosen or the last disk, whose LastSequence is raised); IniFile rows with the "IniFile"
    /// component; Registry rows of COM files; Shortcut rows of shortcuts to imported files. The
    /// tables the rows need and the package lacks are made to build the rows, then dropped
    /// again: AddTablesOperations makes them when the operation runs.
    /// </summary>
    public class BuildOperations
    {
        private const string IniFileComponent = "IniFile";

        private readonly Msi msi;

        private readonly InfoContainer info;

        private readonly Dictionary<string, HashSet<string>> keys = new Dictionary<string, HashSet<string>>();

        public BuildOperations(Msi msi, InfoContainer info)
        {
            this.msi = msi;
            this.info = info;
            NewRows = new List<MsiRow>();
            AddTablesOperations = new List<BaseUndoRedo>();
            EditCellOperations = new List<BaseUndoRedo>();
            // A component with no kept file is dropped unless it is marked required.
            var components = (info.Components ?? new List<ComponentInfoContainer>()).Where(component => component.IsRequired || component.Files.Any(file => !file.IsIgnored)).ToList();
            // Component files take their component's key. Loose files take their normalised
            // ComponentName.
            var files = components.SelectMany(component => component.Files.Where(file => !file.IsIgnored).Select(file => Tuple.Create(file, component.KeyName)))
                                  .Concat((info.Files ?? new List<FileInfoContainer>()).Select(file => Tuple.Create(file, BaseInfoContainer.Normalize(file.ComponentName))))
                                  .ToList();
            AddDirectories();
            AddComponents(components);
            AddFiles(files);
            AddIniFiles(components);
            AddRegistry();
            // Shortcuts are matched against the same file list the File rows were built from.
            AddShortcuts(files);
            // The tables are dropped in reverse order of creation once the rows are built. Running
            // AddTablesOperations later makes them again before NewRows are added.
            for (int i = AddTablesOperations.Count - 1; i >= 0; i--)
            {
                AddTablesOperations[i].Undo();
            }
        }

        public List<MsiRow> NewRows { get; private set; }

        public List<BaseUndoRedo> AddTablesOperations { get; private set; }

        public List<BaseUndoRedo> EditCellOperations { get; private set; }

        private void AddDirectories()
        {
            foreach (var directory in info.Directories ?? new List<DirectoryInfoContainer>())
            {
                var table = Table("Directory");
                if (table.Rows.GetByKeys(directory.KeyName) == null)
                {
                    string parent = BaseInfoContainer.Normalize(directory.Parent);
                    var row = table.NewRow();
                    row["Directory"] = directory.KeyName;
                    row["Directory_Parent"] = parent;
                    row["DefaultDir"] = ShortNamesHelper.GetComplexName(msi, parent, directory.Name);
                    NewRows.Add(row);
                }
            }
        }

        private void AddComponents(IEnumerable<ComponentInfoContainer> components)
        {
            foreach (var component in components.Where(component => !Exists("Component", component.KeyName)))
            {
                var keyFile = component.Files.FirstOrDefault(file => !file.IsIgnored);
                AddComponent(component.KeyName, BaseInfoContainer.Normalize(component.DirectoryInfo.KeyName), keyFile == null ? null : keyFile.KeyName, component.Feature ?? info.Feature);
            }
        }

        private void AddComponent(string component, string directory, string keyPath, string feature)
        {
            Table("Component");
            NewRows.Add(TableHelper.AddRowToComponentTable(msi, component, directory, 0, keyPath));
            Table("FeatureComponents");
            NewRows.Add(TableHelper.AddRowToFeatureComponentsTable(msi, feature, component));
        }

        private void AddFiles(List<Tuple<FileInfoContainer, string>> files)
        {
            if (files.Count == 0)
            {
                return;
            }

            var fileTable = Table("File");
            var media = Table("Media");
            // New files are numbered after the highest File Sequence or Media LastSequence, or
            // after 0 if there are none. For example, a highest Sequence of 12 and a LastSequence
            // of 15 number the new files 16, 17 and so on.
            int sequence = fileTable.Rows.Select(row => Convert.ToInt32(row["Sequence"])).Concat(media.Rows.Select(row => Convert.ToInt32(row["LastSequence"]))).DefaultIfEmpty(0).Max();
            // 16384 and 8192 are the File table's compressed and noncompressed flags. They are set
            // only when the import's compression differs from the package's.
            int attributes = info.IsCompressed == msi.SummaryInformation.IsCompressed ? 0 : info.IsCompressed ? 16384 : 8192;
            foreach (var file in files)
            {
                var row = fileTable.NewRow();
                row["File"] = file.Item1.KeyName;
                row["Component_"] = file.Item2;
                row["FileName"] = ShortNamesHelper.GetComplexName(msi, file.Item1.DirectoryKey, file.Item1.Name);
                row["FileSize"] = file.Item1.FileSize;
                row["Version"] = file.Item1.Version;
                row["Attributes"] = attributes;
                row["Sequence"] = ++sequence;
                NewRows.Add(row);
            }

            // A new cabinet forces a new disk. Otherwise the chosen disk is used, or else the disk
            // with the highest LastSequence.
            var disk = info.IsNewCabRequired ? null
                     : info.SelectedDiskId != null ? media.Rows.GetByKeys(info.SelectedDiskId)
                     : media.Rows.OrderBy(row => Convert.ToInt32(row["LastSequence"])).LastOrDefault();
            if (disk == null)
            {
                // The new DiskId is one above the highest. For example, disks 1 and 3 give 4, with
                // the cabinet "Data4.cab" when compressed and no cabinet otherwise.
                int diskId = media.Rows.Select(row => Convert.ToInt32(row["DiskId"])).DefaultIfEmpty(0).Max() + 1;
                disk = media.NewRow();
                disk["DiskId"] = diskId;
                disk["LastSequence"] = sequence;
                disk["Cabinet"] = info.IsCompressed ? string.Format("Data{0}.cab", diskId) : null;
                NewRows.Add(disk);
            }
            else if (Convert.ToInt32(disk["LastSequence"]) < sequence)
            {
                // LastSequence is only ever raised, never lowered. Raising it through an
                // EditCellOperation lets it be undone.
                EditCellOperations.Add(new EditCellOperation(disk, media.Columns["LastSequence"], disk["LastSequence"], sequence));
            }
        }

        private void AddIniFiles(IEnumerable<ComponentInfoContainer> components)
        {
            var iniFiles = info.IniFiles ?? new List<IniFile>();
            if (iniFiles.Count == 0)
            {
                return;
            }

            Table("IniFile");
            // The "IniFile" component is made once, and only when neither the package nor the
            // import has it. It sits in the first ini file's directory.
            if (!Exists("Component", IniFileComponent) && components.All(component => component.KeyName != IniFileComponent))
            {
                AddComponent(IniFileComponent, iniFiles[0].DirProperty, null, info.Feature);
            }

            foreach (var iniFile in iniFiles)
            {
                string fileName = ShortNamesHelper.GetComplexName(msi, iniFile.DirProperty, iniFile.FileName);
                foreach (var entry in iniFile.Entries)
                {
                    // Each entry gets its own row, so keys are made unique across entries of the
                    // same file.
                    string key = UniqueKey("IniFile", Path.GetFileNameWithoutExtension(iniFile.FileName));
                    NewRows.Add(TableHelper.AddRowToIniFileTable(msi, key, iniFile.DirProperty, fileName, entry.Item1, entry.Item2, IniFileComponent, entry.Item3, 0));
                }
            }
        }

        private void AddRegistry()
        {
            foreach (var value in (info.Registry ?? new List<ExtractedRegistryInformation>()).Where(value => !value.File.IsIgnored))
            {
                Table("Registry");
                // A file's own component wins over its normalised ComponentName.
                string component = value.File.Component != null ? value.File.Component.KeyName : BaseInfoContainer.Normalize(value.File.ComponentName);
                NewRows.Add(TableHelper.AddRowToRegistryTable(msi, UniqueKey("Registry", "Registry"), value.Root, value.Key, value.Name, value.Value, component));
            }
        }

        /// <summary>
        /// A shortcut to a file the import adds points at that file and goes with its component;
        /// other shortcuts are left out.
        /// </summary>
        private void AddShortcuts(List<Tuple<FileInfoContainer, string>> files)
        {
            foreach (var link in info.Shortcuts ?? new List<FileOperations.Shortcuts.ShellLink>())
            {
                // The target is found by source path, ignoring case; the first match is used.
                var target = files.FirstOrDefault(file => string.Equals(file.Item1.SourcePath, link.Target, StringComparison.OrdinalIgnoreCase));
                if (target != null)
                {
                    Table("Shortcut");
                    string name = Path.GetFileNameWithoutExtension(link.LinkPath);
                    NewRows.Add(TableHelper.AddRowToShortcutTable(
                        msi, UniqueKey("Shortcut", name), link.DirectoryKey, ShortNamesHelper.GetComplexName(msi, link.DirectoryKey, name), target.Item2,
                        "[#" + target.Item1.KeyName + "]", link.Arguments, link.Description, link.Hotkey, null, link.IconIndex, null));
                }
            }
        }

        /// <summary>
        /// The table, made now (and recorded in AddTablesOperations) when the package lacks it.
        /// </summary>
        private MsiTable Table(string tableName)
        {
            // After Do the table exists, so each table is made at most once per build.
            if (msi.Tables[tableName] == null)
            {
                var operation = new AddPredefinedTableOperation(tableName, msi);
                operation.Do();
                AddTablesOperations.Add(operation);
            }

            return msi.Tables[tableName];
        }

        private bool Exists(string tableName, string key)
        {
            var table = msi.Tables[tableName];
            return table != null && table.Rows.GetByKeys(key) != null;
        }

        /// <summary>
        /// A key made from the name that neither the table nor the rows made here hold.
        /// </summary>
        private string UniqueKey(string tableName, string name)
        {
            HashSet<string> taken;
            if (!keys.TryGetValue(tableName, out taken))
            {
                // The set is seeded once per table from its keys and then grows with every key
                // handed out, so keys made in one build never collide.
                taken = new HashSet<string>(DirectoryInfoContainer.TableKeys(msi, tableName));
                keys[tableName] = taken;
            }

            string key = Helper.GetUniqueIdentifier(taken, name);
            taken.Add(key);
            return key;
        }
    }
}
