using System.Windows.Input;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// Model of AddFilesWindow: WindowClose closes the window, and ExecutedCommandOnShowForm,
    /// when set, runs once the window is shown.
    /// </summary>
    public class AddFilesViewModel : ViewModelBase
    {
        public event System.EventHandler WindowClose;

        public ICommand ExecutedCommandOnShowForm { get; set; }
    }
}
