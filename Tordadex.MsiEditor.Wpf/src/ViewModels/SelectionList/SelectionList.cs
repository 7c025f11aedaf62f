using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Tordadex.MsiEditor.Wpf.ViewModels.SelectionList
{
    /// <summary>
    /// A list whose items the user selects, each with a check box.
    /// </summary>
    public class SelectionList<T> : ObservableCollection<SelectionItem<T>>
    {
        public SelectionList()
        {
        }

        /// <summary>
        /// The items are added in order, each starting unselected.
        /// </summary>
        public SelectionList(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public IEnumerable<T> AllItems
        {
            // This is a copy taken at read time. Later additions or selection changes do not show
            // in it.
            get { return this.Select(item => item.Item).ToList(); }
        }

        public IEnumerable<T> SelectedItems
        {
            get { return this.Where(item => item.IsSelected).Select(item => item.Item).ToList(); }
        }

        public void Add(T item)
        {
            Add(new SelectionItem<T>(item));
        }
    }

    public class SelectionItem<T> : ViewModelBase
    {
        /// <summary>
        /// False until set, so new items start unchecked.
        /// </summary>
        private bool isSelected;

        public SelectionItem(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
