using System.Windows;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// The options: language and history auto-save (OptionsDialogViewModel).
    /// </summary>
    public partial class OptionsDialog : Window
    {
        public OptionsDialog()
        {
            InitializeComponent();
            var viewModel = new OptionsDialogViewModel();
            // The view model closes the dialog through this event.
            viewModel.WindowClose += (sender, e) => Close();
            DataContext = viewModel;
        }
    }
}
