/*
 * Dialog for save options, bound to a SaveOptionsViewModel built from the template path and the
 * HTML flag; any RequestClose from the view model sets the dialog result to true and closes the
 * window.
 */
using Docu_Generator.ViewModel;
using Window = System.Windows.Window;

namespace Docu_Generator.View
{
    /// <summary>
    /// Interaction logic for SaveOptionsView.xaml
    /// </summary>
    public partial class SaveOptionsView
    {
        readonly SaveOptionsViewModel viewModel;

        public SaveOptionsView(bool isHtml = false, string templatePath = null)
        {
            this.InitializeComponent();
            this.viewModel = new SaveOptionsViewModel(templatePath, isHtml);
            this.DataContext = this.viewModel;
            this.viewModel.RequestClose += delegate
            {
                this.DialogResult = true;
                this.Close();
            };
        }
    }
}
