/*
 * Produces the target text shown for a row of the Directory, File, IniFile or Component table from
 * the loaded lookup maps: full target paths for directories, target paths for files, and component
 * info for components. values[0] is the MsiRowView and values[1] the LookupMaps. Other tables,
 * empty keys, null maps or unloaded maps give null. A key missing from its map, or an entry
 * without a path, yields a translated error text, followed by the key in every case except
 * Component.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Lookup.LookupMaps.Interfaces;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class TargetPathDataConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null)
            {
                var rowView = values[0] as MsiRowView;
                var lookup = values[1] as LookupMaps;
                // Nothing is shown until both values have the expected types and the lookup maps
                // report IsLoaded.
                if (rowView == null || lookup == null || !lookup.IsLoaded)
                    return null;

                string tableName = rowView.Row.Table.TableName;

                if (!string.IsNullOrEmpty(tableName))
                {
                    string itemKeyColumn;
                    switch (tableName)
                    {
                        // Directory rows are keyed by their Directory column and resolved through
                        // DirectoryMap.
                        case "Directory":
                            itemKeyColumn = "Directory";
                            DirectoryMap dirMap = lookup.DirectoryMap;
                            string itemDirKey = rowView.Row[itemKeyColumn].ToString();
                            if (dirMap != null && !string.IsNullOrEmpty(itemDirKey))
                            {
                                DirectoryMapItem directoryMapItem = dirMap[itemDirKey];

                                if (directoryMapItem != null)
                                {
                                    // An entry with no FullTargetPath gives the
                                    // ErrorDirectoryLookupNoPath text plus the key. A key absent
                                    // from the map gives ErrorDirectoryLookupNoDir plus the key,
                                    // so for key "AppDir" the result is the translated text, a
                                    // space, then AppDir.
                                    return directoryMapItem.FullTargetPath ?? string.Format("{0} {1}",
                                                                                            TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorDirectoryLookupNoPath"),
                                                                                            itemDirKey);
                                }
                                return (string.Format("{0} {1}",
                                                      TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorDirectoryLookupNoDir"), itemDirKey));
                            }
                            break;
                        case "File":
                        case "IniFile":
                            {
                                // Works like the source path lookup but returns FileTargetPath. A
                                // FileTable map reads the File column, and any other map reads the
                                // IniFile column.
                                IFileMap fileMap = lookup.GetFileMap(tableName);
                                if (fileMap != null)
                                {
                                    itemKeyColumn = (fileMap.MapType == LookupMapType.FileTable)
                                                        ? "File"
                                                        : "IniFile";
                                    string itemKey = rowView.Row[itemKeyColumn].ToString();
                                    // An empty key leaves the switch, so the result is null.
                                    if (string.IsNullOrEmpty(itemKey)) break;
                                    IFileMapItem fileItemMapItem = fileMap[itemKey];
                                    // A found item without a target path and a key missing from
                                    // the map both get the same text: ErrorFileLookupNoComponent
                                    // for a FileTable map, otherwise ErrorDirectoryLookupNoDir,
                                    // each followed by a space and the key.
                                    if (fileItemMapItem != null)
                                        return fileItemMapItem.FileTargetPath ??
                                               (fileMap.MapType == LookupMapType.FileTable
                                                    ? string.Format("{0} {1}",
                                                                    TranslationByMarkupExtension.ResxTranslationProvider.
                                                                        TranslateFromResource("ErrorFileLookupNoComponent"),
                                                                    itemKey)
                                                    : string.Format("{0} {1}",
                                                                    TranslationByMarkupExtension.ResxTranslationProvider.
                                                                        TranslateFromResource("ErrorDirectoryLookupNoDir"),
                                                                    itemKey));

                                    return (fileMap.MapType == LookupMapType.FileTable
                                                ? string.Format("{0} {1}",
                                                                TranslationByMarkupExtension.ResxTranslationProvider.
                                                                    TranslateFromResource("ErrorFileLookupNoComponent"),
                                                                itemKey)
                                                : string.Format("{0} {1}",
                                                                TranslationByMarkupExtension.ResxTranslationProvider.
                                                                    TranslateFromResource("ErrorDirectoryLookupNoDir"),
                                                                itemKey));
                                }
                            }
                            break;
                        case "Component":
                            itemKeyColumn = "Component";
                            ComponentMap componentMap = lookup.ComponentMap;
                            string itemComponentKey = rowView.Row[itemKeyColumn].ToString();
                            // A null ComponentMap or an empty key skips to the final null.
                            if (componentMap != null && !string.IsNullOrEmpty(itemComponentKey))
                            {
                                var item = componentMap[itemComponentKey];
                                if (item != null)
                                    return (item.ComponentInfo);

                                // Unlike the other cases, the missing-component message carries no
                                // key.
                                return TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource(
                                    "ErrorComponentKeyNotFound");
                            }
                            break;
                    }
                }
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
