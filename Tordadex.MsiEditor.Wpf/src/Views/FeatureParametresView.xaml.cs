using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    ///     Control that displays and allows to modify feature parameters
    /// </summary>
    public partial class FeatureParametresView : UserControl
    {
        /// <summary>
        ///     Initializes a new instance of the FeatureParametresView class.
        /// </summary>
        public FeatureParametresView()
        {
            InitializeComponent();
            // Each instance creates its own view model, replacing any DataContext inherited from
            // the parent.
            DataContext = new FeatureParametersViewModel();
        }
    }
}
