/*
 * Code-behind for a user control; it only loads the content declared in its XAML and adds no
 * logic.
 */
namespace Tordadex.MsiEditor.Wpf.Views
{
    using System.Windows.Controls;

    /// <summary>
    ///     Interaction logic for CustomActionsListView.xaml
    /// </summary>
    public partial class CustomActionsListView : UserControl
    {
        #region Constructors

        public CustomActionsListView()
        {
            // InitializeComponent builds the control tree declared in the XAML.
            this.InitializeComponent();
        }

        #endregion
    }
}
