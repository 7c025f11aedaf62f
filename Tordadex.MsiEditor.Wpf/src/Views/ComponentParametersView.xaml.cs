/*
 * Gives each instance of this view its own new ComponentParametersViewModel as its data context.
 */
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ComponentParametersView.xaml
    /// </summary>
    public partial class ComponentParametersView : UserControl
    {
        public ComponentParametersView()
        {
            InitializeComponent();

            DataContext = new ComponentParametersViewModel();
        }
    }
}
