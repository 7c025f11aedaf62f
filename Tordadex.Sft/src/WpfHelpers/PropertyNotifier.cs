/*
 * Base class that gives property-change notification through PropertyChanged, plus a selection
 * flag; subclasses call RaisePropertyChanged with the property name after storing a new value.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Tordadex.Sft.WpfHelpers
{
    [Serializable]
    public class PropertyNotifier : INotifyPropertyChanged
    {
        private bool _isSelected;

        [XmlIgnore]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;

                _isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// The handler field is left out of binary serialization, so attached listeners are not
        /// carried along with the data.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
