using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Views.Tabs
{
    /// <summary>
    /// The application tab: the summary information of the current view's package.
    /// </summary>
    public partial class ApplicationTabView : UserControl
    {
        public ApplicationTabView()
        {
            InitializeComponent();
        }
    }
}
