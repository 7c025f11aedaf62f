using System;
using System.ComponentModel;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// Base of the editor's view models: change notification, and a request to close the view
    /// that shows the model.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event System.EventHandler RequestClose;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void RaiseRequestClose(object sender, EventArgs e)
        {
            var handler = RequestClose;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
