/*
 * Resolves the special lookup data for one grid cell from a multi-binding, where values[0] is the
 * row source and values[1] is the column name. The three source types are tested in turn. The
 * matching branch walks from the source to its table and Msi to reach the LookupHelper, then
 * indexes SpecialLookupStorage by table name and column name. A missing link, an unknown source
 * type or an unloaded helper yields null, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    /// <summary>
    /// Picks the special lookup data for one cell, keyed by table and column, from a row view, a
    /// new-row view model or a tab cell view model.
    /// </summary>
    public class SpecialLookupDataConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null values array skips every branch and reaches the final null return.
            if (values != null)
            {
                // values[1] is the column name; null or empty gives null in every branch.
                var columnName = values[1] as string;
                if (values[0] is MsiRowView)
                {
                    // The is test above means view is never null here, so the check below in
                    // effect guards only the column name.
                    var view = values[0] as MsiRowView;
                    if (view == null || string.IsNullOrEmpty(columnName))
                        return null;
                    // Each link from row to table to Msi is checked, so a row without a table or
                    // Msi returns null rather than throwing.
                    if (view.Row != null && view.Row.Table != null && view.Row.Table.Msi != null)
                    {
                        string tableName = view.Row.Table.TableName;
                        LookupHelper lookupHelper = view.Row.Table.Msi.LookupHelper;
                        // In FeatureComponents the Component column uses the lookup of the
                        // Component table's Component_ column.
                        if (tableName.Equals(Lookup.MsiStandartTables.MsiCustomTables.FeatureComponents.ToString()) && columnName.Equals("Component"))
                        {
                            // Example: FeatureComponents with column Component reads the
                            // Component/Component_ entry, while any other FeatureComponents column
                            // keeps its own name.
                            tableName = Lookup.MsiStandartTables.MsiStandardTables.Component.ToString();
                            columnName = "Component_";
                        }
                        // Until the helper is loaded the result is null, so the cell shows no
                        // list.
                        if (lookupHelper != null && lookupHelper.IsLoaded)
                        {
                            // The indexer takes the table name first and the column name second,
                            // and the stored entry is returned as it is.
                            var dependencyPropertyCurrentValue = lookupHelper.SpecialLookupStorage[tableName, columnName];
                            return (dependencyPropertyCurrentValue);
                        }
                    }
                }
                else if (values[0] is NewRowViewModel)
                {
                    var viewModel = values[0] as NewRowViewModel;
                    if (viewModel == null || string.IsNullOrEmpty(columnName))
                        return null;
                    // A new row has no row object, so the table comes straight from the view
                    // model, and this branch applies no FeatureComponents remap.
                    if (viewModel.Table != null && viewModel.Table.Msi != null)
                    {
                        string tableName = viewModel.Table.TableName;
                        LookupHelper lookupHelper = viewModel.Table.Msi.LookupHelper;
                        if (lookupHelper != null && lookupHelper.IsLoaded)
                        {
                            var dependencyPropertyCurrentValue = lookupHelper.SpecialLookupStorage[tableName, columnName];
                            return (dependencyPropertyCurrentValue);
                        }
                    }
                }
                else if (values[0] is CellViewModelForTabs)
                {
                    var viewModel = values[0] as CellViewModelForTabs;
                    if (viewModel == null || string.IsNullOrEmpty(columnName))
                        return null;
                    // Tab cells resolve the same way as new rows, again without the remap.
                    if (viewModel.Table != null && viewModel.Table.Msi != null)
                    {
                        string tableName = viewModel.Table.TableName;
                        LookupHelper lookupHelper = viewModel.Table.Msi.LookupHelper;
                        if (lookupHelper != null && lookupHelper.IsLoaded)
                        {
                            var dependencyPropertyCurrentValue = lookupHelper.SpecialLookupStorage[tableName, columnName];
                            return (dependencyPropertyCurrentValue);
                        }
                    }
                }
            }
            // Reached when values[0] matches none of the three types, or when a table, Msi or
            // loaded helper is missing.
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The lookup data flows only from source to target, so writing back through this
            // converter throws.
            throw new NotImplementedException();
        }
    }
}
