namespace Tordadex.MsiEditor.Lookup.LookupMaps.Interfaces
{
    /// <summary>
    /// An entry of a lookup map: the key of its row and the row.
    /// </summary>
    public interface IMapItem
    {
        string MapItemId { get; }

        MsiRow CurrentMsiRow { get; }
    }

    /// <summary>
    /// A file the package installs: a File row, or an IniFile row (the INI file it writes).
    /// </summary>
    public interface IFileMapItem : IMapItem
    {
        /// <summary>
        /// The long file name, e.g. "readme.txt" of "README~1.TXT|readme.txt".
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// The folder the file goes to; null when it is not in the Directory table.
        /// </summary>
        DirectoryMapItem DirectoryMapItem { get; }

        string FullTargetDirectory { get; }

        /// <summary>
        /// The target folder's path and the file name; null when the folder is unknown.
        /// </summary>
        string FileTargetPath { get; }

        /// <summary>
        /// Where the file lies in an uncompressed source image, from the source parts of the
        /// folders' DefaultDir; null when the folder is unknown.
        /// </summary>
        string FileRelativeSourcePath { get; }
    }

    /// <summary>
    /// The File map or the IniFile map; the indexer gives null for a key it does not hold.
    /// </summary>
    public interface IFileMap
    {
        LookupMapType MapType { get; }

        IFileMapItem this[string key] { get; }
    }
}
