using System.Windows;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// Shows a .reg parse or import while it runs; it closes when the operation ends.
    /// </summary>
    public partial class ProgressBarWindow : Window
    {
        public ProgressBarWindow(ImportProgressBarViewModel viewModel)
        {
            InitializeComponent();
            viewModel.CloseWindowEvent += Close;
        }
    }
}
