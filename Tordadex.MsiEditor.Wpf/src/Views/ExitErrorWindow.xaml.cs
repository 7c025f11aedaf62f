/*
 * Shows an ExitErrorWindowViewModel through data binding in a window that closes when its button
 * is clicked.
 */
using System.Windows;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ExitErrorWindow.xaml
    /// </summary>
    public partial class ExitErrorWindow : Window
    {
        public ExitErrorWindow(ExitErrorWindowViewModel context)
        {
            InitializeComponent();
            DataContext = context;
        }

        /// <summary>
        /// Only closes the window; it sets no dialog result.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
