using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Tordadex.MsiEditor.Wpf.Controls;
using Tordadex.MsiEditor.Wpf.Controls.DataEditors;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views.Tabs
{
    /// <summary>
    /// The tables tab (DataContext: the MsiViewModel): the table list, the grid with its column
    /// filters and sorting, the linked rows of the selected row and the validation results.
    /// </summary>
    public partial class TablesTabView : UserControl
    {
        public TablesTabView()
        {
            InitializeComponent();
            // The handler moves from the old model to the new one, so a replaced model no longer
            // refreshes this view.
            DataContextChanged += (sender, e) =>
                {
                    var oldModel = e.OldValue as INotifyPropertyChanged;
                    if (oldModel != null)
                    {
                        oldModel.PropertyChanged -= OnModelPropertyChanged;
                    }

                    var newModel = e.NewValue as INotifyPropertyChanged;
                    if (newModel != null)
                    {
                        newModel.PropertyChanged += OnModelPropertyChanged;
                    }
                };
        }

        private MsiViewModel Model
        {
            get { return DataContext as MsiViewModel; }
        }

        private MsiTableView TableView
        {
            get { return grid.DataSource as MsiTableView; }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowEmptyTables" && Model.TablesTab != null)
            {
                // Which tables show depends on ShowEmptyTables, so the list applies its filter
                // again.
                Model.TablesTab.TableList.Refresh();
            }
            else if (e.PropertyName == "IceValidationResults" && Model.IceValidationResults != null)
            {
                // The model hands back the same list, brought up to date as it is read: the list
                // view reads it again.
                validationResults.Items.Refresh();
            }
        }

        private void GridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Model != null && Model.TablesTab != null && Model.TablesTab.SelectedTableViewModel != null)
            {
                Model.TablesTab.SelectedTableViewModel.SelectedRowViews = grid.SelectedItems.OfType<MsiRowView>().ToList();
            }
        }

        /// <summary>
        /// A click on a column header sorts by the cells of the column, the other way on the next
        /// click.
        /// </summary>
        private void GridSorting(object sender, DataGridSortingEventArgs e)
        {
            // Handled stops the grid's own sorting; the order comes from CustomSort below.
            e.Handled = true;
            var column = e.Column as MsiTemplateColumn;
            if (column != null && column.Table != null)
            {
                // Switches the direction on each click. A column not sorted yet, or sorted
                // changes-first, sorts ascending.
                Sort(column, column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending, false);
            }
        }

        private void Sort(MsiTemplateColumn column, ListSortDirection direction, bool changesFirst)
        {
            // Only a ListCollectionView takes a CustomSort; with any other view nothing is sorted.
            var view = CollectionViewSource.GetDefaultView(grid.ItemsSource) as ListCollectionView;
            if (view == null)
            {
                return;
            }

            // Only the sorted column keeps a sort arrow.
            foreach (var other in grid.Columns)
            {
                other.SortDirection = null;
            }

            string columnName = (string)column.Header;
            // Changes-first shows no arrow, so the next header click sorts ascending.
            column.SortDirection = changesFirst ? (ListSortDirection?)null : direction;
            view.CustomSort = new RowComparer(columnName, direction, changesFirst);
        }

        private MsiTemplateColumn ColumnOf(object header)
        {
            // Columns are found by header; columns without a table are never sorted or filtered.
            return grid.Columns.OfType<MsiTemplateColumn>().FirstOrDefault(column => Equals(column.Header, header) && column.Table != null);
        }

        /// <summary>
        /// The filter list of a column shows its values, checked where they filter.
        /// </summary>
        private void FilterPopupOpened(object sender, EventArgs e)
        {
            // The popup's child must be a Border holding the FiltersView, or these casts throw.
            var filtersView = (FiltersView)((Border)((Popup)sender).Child).Child;
            var column = ColumnOf(filtersView.Tag);
            filtersView.FiltersList.ItemsSource = column == null || TableView == null ? null : TableView.GetFilterItems((string)column.Header);
        }

        private void FiltersViewClick(object sender, RoutedEventArgs e)
        {
            var filtersView = (FiltersView)sender;
            var column = ColumnOf(filtersView.Tag);
            var item = e.OriginalSource as MenuItem;
            if (column == null || item == null || TableView == null)
            {
                return;
            }

            string columnName = (string)column.Header;
            var filterItem = item.DataContext as FilterItem;
            switch (item.Name)
            {
                case "SortAscending":
                    Sort(column, ListSortDirection.Ascending, false);
                    break;
                case "SortDescending":
                    Sort(column, ListSortDirection.Descending, false);
                    break;
                case "ChangesFirst":
                    Sort(column, ListSortDirection.Ascending, true);
                    break;
                case "ShowDec":
                case "ShowHex":
                    column.NumericMode = item.Name == "ShowHex" ? NumericMode.Hex : NumericMode.Decimal;
                    // Cells are drawn again in the new number format.
                    grid.Items.Refresh();
                    break;
                case "ClearFilter":
                    TableView.RemoveFilter(columnName);
                    break;
                default:
                    // A click on something other than a filter value does nothing and leaves the
                    // popup open.
                    if (filterItem == null)
                    {
                        return;
                    }

                    if (filterItem.IsSelected)
                    {
                        TableView.RemoveFilter(filterItem, columnName);
                    }
                    else
                    {
                        TableView.AddFilter(filterItem, columnName);
                    }

                    // Toggling a filter value keeps the popup open for more choices. Every other
                    // action closes it below.
                    filtersView.FiltersList.Items.Refresh();
                    return;
            }

            var popup = filtersView.Parent is Border ? ((Border)filtersView.Parent).Parent as Popup : null;
            if (popup != null)
            {
                popup.IsOpen = false;
            }
        }

        private void ValidationResultsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Model != null)
            {
                Model.SelectedResultItems = validationResults.SelectedItems.OfType<Tordadex.MsiEditor.MsiIceValidationResultExt>().ToList();
            }
        }

        private void ValidationResultsDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Model != null && validationResults.SelectedItem != null)
            {
                Model.SelectValidationResultSourceCommand.Execute(validationResults.SelectedItem);
            }
        }

        /// <summary>
        /// Orders rows by the cells of a column (empty cells first, numbers by value, text
        /// regardless of case), or changed rows first.
        /// </summary>
        private class RowComparer : IComparer
        {
            private readonly string columnName;

            private readonly int sign;

            private readonly bool changesFirst;

            public RowComparer(string columnName, ListSortDirection direction, bool changesFirst)
            {
                this.columnName = columnName;
                // Descending turns every comparison around by multiplying it by -1.
                sign = direction == ListSortDirection.Ascending ? 1 : -1;
                this.changesFirst = changesFirst;
            }

            public int Compare(object x, object y)
            {
                var a = (MsiRowView)x;
                var b = (MsiRowView)y;
                if (changesFirst)
                {
                    // false sorts before true, and b is compared with a, so changed rows come
                    // first. Direction is ignored, and the order among changed rows is left to the
                    // sort.
                    return (b.RowState != MsiRowState.Unchanged).CompareTo(a.RowState != MsiRowState.Unchanged);
                }

                object first = a.Row[columnName];
                object second = b.Row[columnName];
                if (first == DBNull.Value || second == DBNull.Value)
                {
                    // Empty cells come first when ascending. If first is empty and second is "x",
                    // true.CompareTo(false) gives 1, which times -1 gives -1. Two empty cells are
                    // equal.
                    return sign * (first == DBNull.Value).CompareTo(second == DBNull.Value) * -1;
                }

                // Text and binary cells compare as text ignoring case, so "a" and "A" are equal.
                // Any other cell compares as a 64-bit integer.
                return sign * (first is string || first is MsiBinary
                                   ? string.Compare(first.ToString(), second.ToString(), StringComparison.OrdinalIgnoreCase)
                                   : Convert.ToInt64(first).CompareTo(Convert.ToInt64(second)));
            }
        }
    }
}
