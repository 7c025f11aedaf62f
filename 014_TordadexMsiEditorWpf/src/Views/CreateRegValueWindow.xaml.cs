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
        /// Cancel only closes the window; this handler keeps nothing that was entered.
        /// </summary>
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion
    }
}
