using System;
using System.IO;
using System.Windows.Media;
using Tordadex.MsiEditor.Lookup.LookupMaps.Interfaces;
using Tordadex.MsiEditor.Wpf.Helpers;

namespace Tordadex.MsiEditor.Lookup.LookupMaps
{
    public enum LookupMapType
    {
        FileTable,
        IniFileTable
    }

    /// <summary>
    /// Msi: a row of the Shortcut table. Lnk: an internet shortcut, a .url file of the IniFile table.
    /// </summary>
    public enum ShortcutItemType
    {
        Lnk,
        Msi
    }

    /// <summary>
    /// A row of a map, under its key (MapItemId).
    /// </summary>
    public class MapItem : IMapItem
    {
        public MapItem(MsiRow row)
        {
            CurrentMsiRow = row;
            MapItemId = row.GetDictionaryKey();
        }

        public string MapItemId { get; private set; }

        public MsiRow CurrentMsiRow { get; private set; }

        /// <summary>
        /// The text of a cell, null for a null cell.
        /// </summary>
        internal static string Text(MsiRow row, string columnName)
        {
            var value = row[columnName];
            return value == DBNull.Value ? null : value.ToString();
        }

        /// <summary>
        /// The long name of "short|long", or the name itself.
        /// </summary>
        internal static string LongName(string name)
        {
            return name == null ? null : name.Substring(name.IndexOf('|') + 1);
        }

        /// <summary>
        /// A path and a name joined by "\", an empty path giving the name alone; null when the
        /// path is null.
        /// </summary>
        internal static string Combine(string path, string name)
        {
            return path == null ? null : path.Length == 0 ? name : path + "\\" + name;
        }
    }

    public class FeatureMapItem : MapItem
    {
        public FeatureMapItem(MsiRow row)
            : base(row)
        {
        }
    }

    public class ComponentMapItem : MapItem
    {
        public ComponentMapItem(MsiRow row, DirectoryMap directories)
            : base(row)
        {
            string directoryId = Text(row, "Directory_");
            var directory = directories[directoryId];
            ComponentInfo = directory == null ? directoryId : directory.FullTargetPath;
        }

        /// <summary>
        /// What the views show of the component: the target path of its folder.
        /// </summary>
        public string ComponentInfo { get; private set; }
    }

    /// <summary>
    /// A row of the Directory table with the paths the DirectoryMap works out for it.
    /// </summary>
    public class DirectoryMapItem : MapItem
    {
        public DirectoryMapItem(MsiRow row)
            : base(row)
        {
        }

        /// <summary>
        /// The folder of Directory_Parent; null for a root folder or an unknown parent.
        /// </summary>
        public DirectoryMapItem Parent { get; internal set; }

        /// <summary>
        /// The name of the folder in the tree: its long target name, or its key for a standard
        /// or root folder; for "." the name of the parent.
        /// </summary>
        public string CurrentTarget { get; internal set; }

        /// <summary>
        /// The target path from the nearest standard or root folder, which stands by its key:
        /// e.g. "ProgramFilesFolder\Demo\bin".
        /// </summary>
        public string FullTargetPath { get; internal set; }

        /// <summary>
        /// The FullPathInTree of the folder's node in DirectoryTree.
        /// </summary>
        public string FullTreePath { get; internal set; }

        /// <summary>
        /// The path below the source root, from the source parts of DefaultDir.
        /// </summary>
        internal string RelativeSourcePath { get; set; }
    }

    public class FileMapItem : MapItem, IFileMapItem
    {
        public FileMapItem(MsiRow row, DirectoryMapItem directory)
            : base(row)
        {
            FileName = LongName(Text(row, "FileName"));
            DirectoryMapItem = directory;
        }

        public string FileName { get; private set; }

        public DirectoryMapItem DirectoryMapItem { get; private set; }

        public string FullTargetDirectory
        {
            get { return DirectoryMapItem == null ? null : DirectoryMapItem.FullTargetPath; }
        }

        public string FileTargetPath
        {
            get { return Combine(FullTargetDirectory, FileName); }
        }

        public string FileRelativeSourcePath
        {
            get { return DirectoryMapItem == null ? null : Combine(DirectoryMapItem.RelativeSourcePath, FileName); }
        }
    }

    /// <summary>
    /// A line of an INI file (a row of the IniFile table); DirectoryId is its DirProperty.
    /// </summary>
    public class IniFileMapItem : FileMapItem
    {
        public IniFileMapItem(MsiRow row, DirectoryMapItem directory)
            : base(row, directory)
        {
            OriginalFileName = Text(row, "FileName");
            DirectoryId = Text(row, "DirProperty");
            Section = Text(row, "Section");
            Key = Text(row, "Key");
            Value = Text(row, "Value");
            ComponentId = Text(row, "Component_");
        }

        /// <summary>
        /// The FileName cell as written, "short|long" or one name.
        /// </summary>
        public string OriginalFileName { get; private set; }

        public string DirectoryId { get; private set; }

        public string Section { get; private set; }

        public string Key { get; private set; }

        public string Value { get; private set; }

        public string ComponentId { get; private set; }

        /// <summary>
        /// The URL line of an internet shortcut: key URL of section InternetShortcut.
        /// </summary>
        public bool IsInternetShortcut
        {
            get
            {
                return string.Equals(Section, "InternetShortcut", StringComparison.OrdinalIgnoreCase) &&
                       string.Equals(Key, "URL", StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    public class RegistryMapItem : MapItem
    {
        public RegistryMapItem(MsiRow row)
            : base(row)
        {
        }
    }

    /// <summary>
    /// A row of the Shortcut table; FileName is the long name of the shortcut.
    /// </summary>
    public class ShortcutMapItem : MapItem
    {
        public ShortcutMapItem(MsiRow row)
            : base(row)
        {
            FileName = LongName(Text(row, "Name"));
        }

        public string FileName { get; private set; }
    }

    /// <summary>
    /// A row of the Icon table. Its image is read when first asked for: the stream is written to
    /// the package's icon folder and decoded there (null when it is no icon).
    /// </summary>
    public class IconMapItem : MapItem
    {
        private readonly Msi msi;

        private object iconImageSource;

        public IconMapItem(MsiRow row, Msi msi)
            : base(row)
        {
            this.msi = msi;
        }

        public ImageSource IconImageSource
        {
            get
            {
                if (iconImageSource == null && CurrentMsiRow.IndexOf >= 0)
                {
                    string path = Path.Combine(msi.TempMsiIconsFolderPath, MapItemId + ".ico");
                    msi.SaveBinaryToFile(CurrentMsiRow.Table.TableName, CurrentMsiRow.IndexOf, "Data", path);
                    iconImageSource = IconBitmapDecoderHelper.DecodeIconBitmap(new Uri(path));
                }

                return (ImageSource)iconImageSource;
            }
        }
    }
}
