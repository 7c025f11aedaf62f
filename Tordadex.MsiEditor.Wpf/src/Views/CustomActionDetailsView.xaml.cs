/*
 * Gives each instance of this view its own new CustomActionDetailsViewModel as its data context.
 */
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// Interaction logic for CustomActionDetailsView.xaml
    /// </summary>
    public partial class CustomActionDetailsView : UserControl
    {
        public CustomActionDetailsView()
        {
            InitializeComponent();

            DataContext = new CustomActionDetailsViewModel();
        }
    }
}
