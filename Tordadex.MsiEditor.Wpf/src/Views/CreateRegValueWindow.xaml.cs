namespace Tordadex.MsiEditor.Wpf.Views
{
    using System.Windows;

    /// <summary>
    ///     Interaction logic for CreateRegValueWindow.xaml
    /// </summary>
    public partial class CreateRegValueWindow : Window
    {
        #region Constructors

        public CreateRegValueWindow()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the value to the key selected in the registry tab (the window's DataContext is its
        /// MsiViewModel), then closes.
        /// </summary>
        private void BtnAdd_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (ViewModels.MsiViewModel)this.DataContext;
            viewModel.AddRegistryValue(viewModel.SelectedRegistryInTree, this.NameBox.Text, this.ValueBox.Text, this.ComponentBox.Text);
            this.Close();
        }

        /// <summary>
        /// Cancel only closes the window; this handler keeps nothing that was entered.
        /// </summary>
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
