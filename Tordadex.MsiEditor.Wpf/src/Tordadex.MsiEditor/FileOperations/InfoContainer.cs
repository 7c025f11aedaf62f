using System.Collections.Generic;
using System.Linq;
using Tordadex.MsiEditor.FileOperations.Shortcuts;

namespace Tordadex.MsiEditor.FileOperations
{
    /// <summary>
    /// What the import-files wizard adds to a package (BuildOperations makes the rows): the new
    /// directories and components with their files, files that go to components the package has
    /// (Files), INI files, registry values taken from COM files, shortcuts, and where the files'
    /// bytes are (Media: a new cabinet, the cabinet SelectedDiskId, or uncompressed).
    /// </summary>
    public class InfoContainer
    {
        public List<ComponentInfoContainer> Components { get; set; }

        public List<DirectoryInfoContainer> Directories { get; set; }

        /// <summary>
        /// The destination directory chosen in the wizard.
        /// </summary>
        public string Directory { get; set; }

        public List<FileInfoContainer> Files { get; set; }

        public List<FileInfoContainer> ExistingFiles { get; set; }

        public string Feature { get; set; }

        public List<IniFile> IniFiles { get; set; }

        public List<ExtractedRegistryInformation> Registry { get; set; }

        public List<ShellLink> Shortcuts { get; set; }

        public bool IsCompressed { get; set; }

        /// <summary>
        /// Set when no file is added, so the Media table stays as it is.
        /// </summary>
        public bool IsCabIgnored { get; set; }

        public bool IsNewCabRequired { get; set; }

        public string SelectedCabName { get; set; }

        public string SelectedDiskId { get; set; }
    }

    /// <summary>
    /// A directory, component or file of an import: KeyName is the key of its row, and
    /// InformationField the text a lookup list shows beside it.
    /// </summary>
    public abstract class BaseInfoContainer
    {
        public string KeyName { get; protected set; }

        public abstract string InformationField { get; }

        /// <summary>
        /// The name without the "*" that marks an entry not yet in the package.
        /// </summary>
        internal static string Normalize(string name)
        {
            return name == null ? null : name.TrimStart('*');
        }
    }

    /// <summary>
    /// A directory of an import. An existing one (isNew false) keeps its key as KeyName and Name;
    /// a new one takes a key made from its name that neither the package nor the other
    /// directories of the import hold. Parent is the key of its parent ("*" marks a new one).
    /// </summary>
    public class DirectoryInfoContainer : BaseInfoContainer
    {
        public DirectoryInfoContainer(string name, string parent, Msi msi, bool isNew, List<DirectoryInfoContainer> directories)
        {
            Name = name;
            Parent = parent;
            KeyName = isNew ? Helpers.Helper.GetUniqueIdentifier(TableKeys(msi, "Directory").Concat(directories.Select(directory => directory.KeyName)), name) : name;
        }

        public string Name { get; private set; }

        public string Parent { get; set; }

        /// <summary>
        /// The target path of the directory, as the lookups show it.
        /// </summary>
        public string RelativeTargetPath { get; set; }

        /// <summary>
        /// The destination directory itself.
        /// </summary>
        public bool IsRoot { get; set; }

        /// <summary>
        /// DefaultDir of an existing directory.
        /// </summary>
        public string ExitingFolderName { get; set; }

        public override string InformationField
        {
            get { return RelativeTargetPath; }
        }

        internal static IEnumerable<string> TableKeys(Msi msi, string tableName)
        {
            var table = msi.Tables[tableName];
            return table == null ? Enumerable.Empty<string>() : table.Rows.DictionaryOfRows.Keys;
        }
    }

    /// <summary>
    /// A new component of an import: its directory, the feature it joins and its files (the first
    /// is its key path). IsRequired keeps a component without files.
    /// </summary>
    public class ComponentInfoContainer : BaseInfoContainer
    {
        public ComponentInfoContainer(string keyName, DirectoryInfoContainer directoryInfo)
        {
            KeyName = keyName;
            DirectoryInfo = directoryInfo;
            Files = new List<FileInfoContainer>();
        }

        public DirectoryInfoContainer DirectoryInfo { get; set; }

        public string Feature { get; set; }

        public List<FileInfoContainer> Files { get; private set; }

        public bool IsRequired { get; set; }

        public override string InformationField
        {
            get { return DirectoryInfo == null ? null : DirectoryInfo.RelativeTargetPath; }
        }
    }
}
