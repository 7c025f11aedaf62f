/*
 * Code-behind for a window that only loads the content declared in its XAML.
 */
namespace Tordadex.MsiEditor.Wpf.Views
{
    public partial class EditSummaryInfoWindow
    {
        #region Constructors

        public EditSummaryInfoWindow()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
