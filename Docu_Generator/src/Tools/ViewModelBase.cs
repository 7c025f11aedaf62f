using System;
using System.ComponentModel;

namespace Docu_Generator.Tools
{
    /// <summary>
    /// Base of the view models: property change notification and a close request for the view.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the view model asks its view to close; the arguments may carry the outcome.
        /// </summary>
        public event EventHandler RequestClose;

        protected void RaisePropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void RaiseRequestClose(object sender, EventArgs e)
        {
            var handler = this.RequestClose;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
