/*
 * Shows a dialog for editing a custom action's target, binds it to the given view model and closes
 * itself when that view model raises WindowClose.
 */
namespace Tordadex.MsiEditor.Wpf.Views
{
    using Tordadex.MsiEditor.Wpf.ViewModels;

    public partial class EditTargetForCustomActionWindow
    {
        #region Constructors

        public EditTargetForCustomActionWindow(
            EditTargetForCustomActionViewModel CustomActionDetailsViewModel)
        {
            // InitializeComponent builds the XAML-defined elements, which must exist before the
            // DataContext is assigned.
            this.InitializeComponent();

            // A null view model throws here. Raising WindowClose closes this window.
            CustomActionDetailsViewModel.WindowClose += (s, e) => this.Close();

            this.DataContext = CustomActionDetailsViewModel;
        }

        #endregion
    }
}
