/*
 * Base for view models that gives property change notification and a helper that closes a window
 * passed as a command parameter.
 */
using System.ComponentModel;
using System.Windows;

namespace AppvGenWpf.Models
{
    public abstract class ViewModeBase:INotifyPropertyChanged
    {

        protected void CloseWindows(object param)
        {
            // Parameters that are not a Window, null included, are ignored.
            var win = param as Window;
            
            if (win != null)
                win.Close();
        }
        public event PropertyChangedEventHandler PropertyChanged;


        internal void RaisePropertyChanged(string PropertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
        }
    }
}
