using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tordadex.MsiEditor.Lookup.LookupMaps;

namespace Tordadex.MsiEditor.Lookup.SpecialLookups
{
    /// <summary>
    /// The choices of a column whose cells take keys of other tables: the References of its
    /// lookup configuration, or for a column named "Table_" that table. Each choice is a key with
    /// what the maps tell of it: the target path of a folder or file, the folder of a component.
    /// </summary>
    public class SpecialLookupStorage
    {
        private readonly Msi msi;

        internal SpecialLookupStorage(Msi msi)
        {
            this.msi = msi;
        }

        /// <summary>
        /// The choices for a cell of the column; null when the column takes no keys.
        /// </summary>
        public ObservableCollection<SpecialLookupCollectionItem> this[string tableName, string columnName]
        {
            get
            {
                var column = msi.LookupConfig[tableName, columnName];
                var references = column != null && column.References != null ? column.References
                                 : columnName.EndsWith("_") ? new List<string> { columnName.TrimEnd('_') }
                                 : null;
                if (references == null)
                {
                    return null;
                }

                var maps = msi.LookupMaps;
                return new ObservableCollection<SpecialLookupCollectionItem>(
                    references.SelectMany(reference => LookupMaps.LookupMaps.Rows(msi, reference).Select(row => row.GetDictionaryKey())
                        .Select(key => new SpecialLookupCollectionItem(key, Describe(maps, reference, key)))));
            }
        }

        private static string Describe(LookupMaps.LookupMaps maps, string tableName, string key)
        {
            switch (tableName)
            {
                case "Directory":
                    var directory = maps.DirectoryMap[key];
                    return directory == null ? null : directory.FullTargetPath;
                case "Component":
                    var component = maps.ComponentMap[key];
                    return component == null ? null : component.ComponentInfo;
                case "File":
                    var file = maps.FileMap[key];
                    return file == null ? null : file.FileTargetPath;
                default:
                    return null;
            }
        }
    }
}
