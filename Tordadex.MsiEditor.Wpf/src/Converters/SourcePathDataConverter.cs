/*
 * Produces the source path text shown for a row of the File or IniFile table, using the loaded
 * lookup maps. values[0] is the MsiRowView and values[1] the LookupMaps. Rows of other tables,
 * empty keys, or a call before the maps are loaded give null. When the key has an entry without a
 * relative source path, or no entry at all, a translated error text followed by the key is
 * returned instead.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Lookup.LookupMaps.Interfaces;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class SourcePathDataConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null)
            {
                var rowView = values[0] as MsiRowView;
                var lookup = values[1] as LookupMaps;
                // Both slots must hold the expected types and the maps must report IsLoaded; until
                // then the bound cell stays empty.
                if (rowView == null || lookup == null || !lookup.IsLoaded)
                    return null;
                string tableName = rowView.Row.Table.TableName;
                if (!string.IsNullOrEmpty(tableName))
                {
                    string itemKeyColumn;
                    switch (tableName)
                    {
                        case "File":
                        case "IniFile":
                            IFileMap fileMap = lookup.GetFileMap(tableName);
                            if (fileMap != null)
                            {
                                // The key column follows the map type rather than the table name:
                                // a FileTable map reads the File column, and any other map reads
                                // the IniFile column.
                                itemKeyColumn = (fileMap.MapType == LookupMapType.FileTable) ? "File" : "IniFile";
                                string itemKey = rowView.Row[itemKeyColumn].ToString();
                                // An empty key falls out of the switch and yields null.
                                if (!string.IsNullOrEmpty(itemKey))
                                {
                                    // For example, a File row keyed "readme" that is missing from
                                    // the map returns the ErrorFileLookupNoComponent text, a
                                    // space, then "readme". For a map that is not a FileTable, the
                                    // ErrorDirectoryLookupNoDir text is used instead.
                                    IFileMapItem fileItemMapItem = fileMap[itemKey];
                                    if (fileItemMapItem != null)
                                        return fileItemMapItem.FileRelativeSourcePath ??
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
