/*
 * About window that binds to its own AboutViewModel, closes when that model raises RequestClose,
 * and hands focus back to its owner window as it closes.
 */
using System.ComponentModel;
using System.Windows;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : Window
    {
        private readonly AboutViewModel viewModel = new AboutViewModel();

        public AboutView()
        {
            this.InitializeComponent();

            this.DataContext = viewModel;
            
            viewModel.RequestClose += (s, a) => Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A window with no owner just closes.
            if(Owner != null)
                Owner.Focus();

            base.OnClosing(e);
        }
    }
}
