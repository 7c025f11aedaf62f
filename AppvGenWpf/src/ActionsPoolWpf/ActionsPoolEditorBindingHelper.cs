/*
 * Shared, lazily created view model for the pool editor that exposes a name, a description and a
 * resource collection for binding. Name and Description notify listeners only when the new value
 * differs. ResourceList is a plain property whose replacement raises no event, though the
 * ObservableCollection itself reports item changes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Tordadex.Sft.ActionsPool.XML;

namespace AppvGenWpf.ActionsPoolWpf
{
    public class ActionsPoolEditorBindingHelper : INotifyPropertyChanged
    {
        #region Поля

        private static ActionsPoolEditorBindingHelper instance;
        private string name;
        private string _description;

        public event PropertyChangedEventHandler PropertyChanged;

        #region Свойства

        public ObservableCollection<ActionsPoolItemResource> ResourceList { get; set; }

        public static ActionsPoolEditorBindingHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ActionsPoolEditorBindingHelper();
                }
                return instance;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                // Strings compare by value here, so assigning an equal string raises nothing and
                // avoids redundant binding updates.
                if (name != value)
                {
                    name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    RaisePropertyChanged("Description");
                }
            }
        }

        #endregion

        #endregion

        #region методы

        /// <summary>
        /// Public so outside code can force bound views to re-read a property; in WPF a null or
        /// empty name signals that all properties changed.
        /// </summary>
        public void RaisePropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
        }

        #endregion
    }
}
