/*
 * View-model entry for a named column with a checkbox state; setting Cheked raises a change
 * notification so bound controls refresh.
 */
using System;
using Tordadex.MsiEditor.Wpf;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public class Column : ViewModelBase, IComparable<Column>
    {
        private bool ischecked;

        public bool Cheked
        {
            get
            {
                return ischecked;
            }

            set
            {
                ischecked = value;
                OnPropertyChanged("Cheked");
            }
        }

        public string Name { get; set; }
        #region IComparable<Column> Members

        public int CompareTo(Column other)
        {
            // Uses culture-sensitive string comparison of Name to sort columns; a null Name on
            // this instance throws.
            return this.Name.CompareTo(other.Name);
        }
        #endregion
    }
}
