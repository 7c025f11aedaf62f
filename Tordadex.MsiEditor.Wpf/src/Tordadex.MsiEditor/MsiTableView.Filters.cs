using System;
using System.Collections.Generic;
using System.Linq;

namespace Tordadex.MsiEditor
{
    /// <summary>
    /// What a filter value stands for: every value, the empty cells, or one value.
    /// </summary>
    public enum FilterItemType
    {
        All,
        Empty,
        Other
    }

    /// <summary>
    /// A value of a column that a table view can be filtered by; IsSelected when rows with it
    /// are shown.
    /// </summary>
    public class FilterItem
    {
        public FilterItem(string value, FilterItemType type)
        {
            Value = value;
            Type = type;
        }

        public string Value { get; private set; }

        public FilterItemType Type { get; private set; }

        public bool IsSelected { get; set; }

        public override string ToString()
        {
            return Type == FilterItemType.Empty ? "(empty)" : Type == FilterItemType.All ? "(all)" : Value;
        }

        internal bool Matches(object cellValue)
        {
            string text = cellValue == null || cellValue == DBNull.Value ? string.Empty : cellValue.ToString();
            return Type == FilterItemType.All || (Type == FilterItemType.Empty ? text.Length == 0 : text == Value);
        }
    }

    /// <summary>
    /// Filters of the view: per column the values whose rows are shown; a column without values
    /// filters nothing.
    /// </summary>
    public partial class MsiTableView
    {
        private readonly Dictionary<string, List<FilterItem>> filters = new Dictionary<string, List<FilterItem>>();

        /// <summary>
        /// Raised when the filters changed or the rows should be filtered again.
        /// </summary>
        public event EventHandler FiltersChanged;

        /// <summary>
        /// The filters as the user left them, kept by SaveCurrentFiltersCheckedByUser.
        /// </summary>
        public Dictionary<string, List<FilterItem>> SavedFilters { get; private set; }

        public bool IsFiltered
        {
            get { return filters.Count > 0; }
        }

        /// <summary>
        /// Whether the row has, in every filtered column, one of the selected values.
        /// </summary>
        public bool PassesFilters(MsiRowView rowView)
        {
            return filters.All(filter => Table.Columns[filter.Key] == null || filter.Value.Any(item => item.Matches(rowView.Row[Table.Columns[filter.Key].IndexOf])));
        }

        /// <summary>
        /// Shows the rows with the value too (only those, when the column had no filter).
        /// </summary>
        public void AddFilter(FilterItem filterItem, string columnName)
        {
            List<FilterItem> items;
            if (!filters.TryGetValue(columnName, out items))
            {
                filters[columnName] = items = new List<FilterItem>();
            }

            filterItem.IsSelected = true;
            items.RemoveAll(item => item.Type == filterItem.Type && item.Value == filterItem.Value);
            items.Add(filterItem);
            OnFiltersChanged();
        }

        /// <summary>
        /// Hides the rows with the value again; a column left without values is no longer
        /// filtered.
        /// </summary>
        public void RemoveFilter(FilterItem filterItem, string columnName)
        {
            List<FilterItem> items;
            if (filters.TryGetValue(columnName, out items))
            {
                filterItem.IsSelected = false;
                items.RemoveAll(item => item.Type == filterItem.Type && item.Value == filterItem.Value);
                if (items.Count == 0)
                {
                    filters.Remove(columnName);
                }

                OnFiltersChanged();
            }
        }

        /// <summary>
        /// Drops the filter of one column.
        /// </summary>
        public void RemoveFilter(string columnName)
        {
            if (filters.Remove(columnName))
            {
                OnFiltersChanged();
            }
        }

        public void RemoveFilters()
        {
            filters.Clear();
            OnFiltersChanged();
        }

        public void SaveCurrentFiltersCheckedByUser()
        {
            SavedFilters = filters.ToDictionary(filter => filter.Key, filter => filter.Value.ToList());
        }

        /// <summary>
        /// Puts back the filters kept by SaveCurrentFiltersCheckedByUser, once.
        /// </summary>
        public void RestoreFiltersCheckedByUser()
        {
            if (SavedFilters == null)
            {
                return;
            }

            filters.Clear();
            foreach (var filter in SavedFilters)
            {
                filters[filter.Key] = filter.Value;
            }

            SavedFilters = null;
            OnFiltersChanged();
        }

        /// <summary>
        /// The values a column can be filtered by: the empty cells and each value of the column,
        /// selected as the filter stands.
        /// </summary>
        public List<FilterItem> GetFilterItems(string columnName)
        {
            var column = Table.Columns[columnName];
            List<FilterItem> selected;
            filters.TryGetValue(columnName, out selected);
            var values = Table.Rows.Select(row => row[column.IndexOf]).Where(value => value != DBNull.Value && !(value is MsiBinary))
                              .Select(value => value.ToString()).Distinct().OrderBy(value => value, StringComparer.OrdinalIgnoreCase);
            var items = new[] { new FilterItem(string.Empty, FilterItemType.Empty) }.Concat(values.Select(value => new FilterItem(value, FilterItemType.Other))).ToList();
            items.ForEach(item => item.IsSelected = selected != null && selected.Any(s => s.Type == item.Type && s.Value == item.Value));
            return items;
        }

        internal void OnFiltersChanged()
        {
            var handler = FiltersChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public partial class MsiTable
    {
        /// <summary>
        /// Asks the grid of the table to end an edit in progress (it commits it).
        /// </summary>
        public event EventHandler CancelEditEvent;

        /// <summary>
        /// Filters the rows again, after they changed.
        /// </summary>
        public void ReloadFilters()
        {
            DefaultView.OnFiltersChanged();
        }
    }
}
