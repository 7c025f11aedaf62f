using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tordadex.MsiEditor.FileOperations
{
    /// <summary>
    /// A file of an import: where it comes from (SourcePath), its File key (one that neither the
    /// package nor the other files of the import hold), size and version, the directory it goes
    /// to and its component. UpdateComponents puts it into a component: the existing one that
    /// ComponentName names (the file then is IsExisting and has no Component), else the new
    /// component of ComponentInfos that ComponentName or its directory gives, else a new one.
    /// </summary>
    public class FileInfoContainer : BaseInfoContainer
    {
        private readonly Msi msi;

        private string componentName;

        public FileInfoContainer(string sourcePath, DirectoryInfoContainer directoryInfo, Msi msi, List<FileInfoContainer> files)
        {
            this.msi = msi;
            SourcePath = sourcePath;
            Name = Path.GetFileName(sourcePath);
            DirectoryInfo = directoryInfo;
            DirectoryKey = directoryInfo == null ? null : directoryInfo.KeyName;
            KeyName = Helpers.Helper.GetUniqueIdentifier(DirectoryInfoContainer.TableKeys(msi, "File").Concat(files.Select(file => file.KeyName)), Name);
            FileSize = (int)new FileInfo(sourcePath).Length;
            var version = FileVersionInfo.GetVersionInfo(sourcePath);
            if (!string.IsNullOrEmpty(version.FileVersion))
            {
                Version = string.Format("{0}.{1}.{2}.{3}", version.FileMajorPart, version.FileMinorPart, version.FileBuildPart, version.FilePrivatePart);
            }

            ComponentInfos = new List<ComponentInfoContainer>();
        }

        public string SourcePath { get; private set; }

        public string Name { get; private set; }

        public string TargetPath { get; set; }

        public int FileSize { get; private set; }

        public string Version { get; private set; }

        public DirectoryInfoContainer DirectoryInfo { get; set; }

        /// <summary>
        /// Key of the directory the file goes to.
        /// </summary>
        public string DirectoryKey { get; set; }

        /// <summary>
        /// Set for a file that is not added as a File row (e.g. an INI file written to the IniFile
        /// table instead).
        /// </summary>
        public bool IsIgnored { get; set; }

        /// <summary>
        /// Set when the file's component is one the package has.
        /// </summary>
        public bool IsExisting { get; set; }

        public ComponentInfoContainer Component { get; private set; }

        /// <summary>
        /// The component the file had before it was moved to a fixed one, to go back to.
        /// </summary>
        public ComponentInfoContainer SwitchComponent { get; set; }

        /// <summary>
        /// The component of the file; naming a component of the package moves the file to that
        /// component's directory.
        /// </summary>
        public string ComponentName
        {
            get
            {
                return componentName;
            }

            set
            {
                componentName = value;
                var table = msi.Tables["Component"];
                var row = table == null || value == null ? null : table.Rows.GetByKeys(value);
                if (row != null)
                {
                    DirectoryKey = row["Directory_"].ToString();
                }
            }
        }

        /// <summary>
        /// The new components of the import.
        /// </summary>
        public List<ComponentInfoContainer> ComponentInfos { get; set; }

        /// <summary>
        /// The components to choose from: the package's and the new ones ("*" before the name).
        /// </summary>
        public ObservableCollection<SpecialLookupCollectionItem> Components { get; set; }

        public bool IsIni
        {
            get { return string.Equals(Path.GetExtension(Name), ".ini", StringComparison.OrdinalIgnoreCase); }
        }

        public bool CanBeParsedAsIni
        {
            get { return IsIni && IniFile.Parse(SourcePath) != null; }
        }

        public override string InformationField
        {
            get { return TargetPath; }
        }

        public void UpdateComponents()
        {
            if (Component != null)
            {
                Component.Files.Remove(this);
            }

            var table = msi.Tables["Component"];
            IsExisting = ComponentName != null && table != null && table.Rows.GetByKeys(ComponentName) != null;
            if (IsExisting)
            {
                Component = null;
                return;
            }

            string name = Normalize(ComponentName);
            Component = ComponentInfos.FirstOrDefault(component => component.KeyName == name)
                        ?? ComponentInfos.FirstOrDefault(component => component.DirectoryInfo == DirectoryInfo && component.KeyName != "IniFile");
            if (Component == null)
            {
                var keys = DirectoryInfoContainer.TableKeys(msi, "Component").Concat(ComponentInfos.Select(component => component.KeyName));
                Component = new ComponentInfoContainer(Helpers.Helper.GetUniqueIdentifier(keys, DirectoryInfo.KeyName), DirectoryInfo);
                ComponentInfos.Add(Component);
            }

            Component.Files.Add(this);
            componentName = Component.KeyName;
            DirectoryKey = Component.DirectoryInfo.KeyName;
        }
    }
}
