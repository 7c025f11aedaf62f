using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Controls.GridViewSorting
{
    /// <summary>
    /// Sorting of a ListView's GridView by its column headers: with AutoSort set on the ListView,
    /// a click on the header of a column that has a PropertyName sorts the items by it, and a
    /// second click sorts them the other way.
    /// </summary>
    public static class GridViewSort
    {
        public static readonly DependencyProperty AutoSortProperty =
            DependencyProperty.RegisterAttached("AutoSort", typeof(bool), typeof(GridViewSort), new PropertyMetadata(false, OnAutoSortChanged));

        public static readonly DependencyProperty PropertyNameProperty =
            DependencyProperty.RegisterAttached("PropertyName", typeof(string), typeof(GridViewSort));

        public static bool GetAutoSort(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoSortProperty);
        }

        public static void SetAutoSort(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoSortProperty, value);
        }

        public static string GetPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(PropertyNameProperty);
        }

        public static void SetPropertyName(DependencyObject obj, string value)
        {
            obj.SetValue(PropertyNameProperty, value);
        }

        /// <summary>
        /// Shows the items in their own order again.
        /// </summary>
        public static void ResetSorting(ItemsControl listView)
        {
            if (listView != null)
            {
                listView.Items.SortDescriptions.Clear();
            }
        }

        private static void OnAutoSortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // AutoSort set on anything but a ListView does nothing.
            var listView = d as ListView;
            if (listView == null)
            {
                return;
            }

            // Removing first means setting AutoSort twice still leaves one handler. Removing a
            // handler that was never added does nothing.
            listView.RemoveHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(OnHeaderClick));
            if ((bool)e.NewValue)
            {
                listView.AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(OnHeaderClick));
            }
        }

        private static void OnHeaderClick(object sender, RoutedEventArgs e)
        {
            var header = e.OriginalSource as GridViewColumnHeader;
            // A header with no Column, and a column with no PropertyName, leave the order as it
            // is.
            string propertyName = header == null || header.Column == null ? null : GetPropertyName(header.Column);
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            var items = ((ListView)sender).Items;
            // Only a click on the column that is now first and ascending turns it descending; any
            // other click sorts ascending. For example: Name, then Name again gives ascending,
            // then descending, and a third click gives ascending again.
            var direction = items.SortDescriptions.Count > 0 && items.SortDescriptions[0].PropertyName == propertyName && items.SortDescriptions[0].Direction == ListSortDirection.Ascending
                                ? ListSortDirection.Descending
                                : ListSortDirection.Ascending;
            // One column sorts at a time, so the earlier sort is dropped.
            items.SortDescriptions.Clear();
            items.SortDescriptions.Add(new SortDescription(propertyName, direction));
        }
    }
}
