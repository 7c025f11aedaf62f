using System;
using System.Reflection;
using System.Windows.Input;
using Docu_Generator.Tools;

namespace Docu_Generator.ViewModel
{
    /// <summary>
    /// The About box: the program's version; Close asks the view to close.
    /// </summary>
    public class AboutViewModel : ViewModelBase
    {
        private RelayCommand closeCommand;

        public string Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public ICommand CloseCommand
        {
            get { return this.closeCommand ?? (this.closeCommand = new RelayCommand(param => this.RaiseRequestClose(this, EventArgs.Empty), param => true)); }
        }
    }
}
