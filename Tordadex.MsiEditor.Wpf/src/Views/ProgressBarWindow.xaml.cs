using System.Windows;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// Shows a background run of an import (ImportProgressBarViewModel) and closes when it ends.
    /// </summary>
    public partial class ProgressBarWindow : Window
    {
        public ProgressBarWindow(ImportProgressBarViewModel model)
        {
            InitializeComponent();
            DataContext = model;
            model.CloseWindowEvent += Close;
        }
    }
}
