using System.ComponentModel;

namespace Tordadex.MsiEditor
{
    /// <summary>
    /// Kind of a value in a column's filter list.
    /// </summary>
    public enum FilterItemType
    {
        Other
    }

    /// <summary>
    /// A value of a column that a table view can be filtered on; IsSelected when rows with it
    /// are shown.
    /// </summary>
    public class FilterItem : INotifyPropertyChanged
    {
        private bool isSelected;

        public FilterItem(string value, FilterItemType type)
        {
            Value = value;
            Type = type;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Value { get; private set; }

        public FilterItemType Type { get; private set; }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                isSelected = value;
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// A filter value and the column it applies to.
    /// </summary>
    public class FilterBindingParamters
    {
        public FilterItem FilterItem { get; set; }

        public string ColumnName { get; set; }
    }
}
