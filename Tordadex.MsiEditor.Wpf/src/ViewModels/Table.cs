/*
 * View-model entry for a named table with a checkbox state; setting Cheked raises a change
 * notification so bound controls refresh.
 */
using System;
using Tordadex.MsiEditor.Wpf;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public class Table : ViewModelBase, IComparable<Table>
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
        public string TableName { get; set; }
         

        #region IComparable<Table> Members

   

        public int CompareTo(Table other)
        {
            // Uses culture-sensitive string comparison of TableName to sort tables; a null
            // TableName on this instance throws.
            return this.TableName.CompareTo(other.TableName);
        }

        #endregion
    }
}
