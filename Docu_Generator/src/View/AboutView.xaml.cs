namespace Docu_Generator.View
{
    using System.Windows;
    using Docu_Generator.ViewModel;

    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : Window
    {
        /// <summary>
        /// View model reference
        /// </summary>
        private readonly AboutViewModel viewModel = new AboutViewModel();

        /// <summary>
        /// Default constructor
        /// </summary>
        public AboutView()
        {
            InitializeComponent();
            DataContext = this.viewModel;
            // Lets the view model close this window without holding a reference to it.
            this.viewModel.RequestClose += (s, a) =>
                {
                    this.Close();
                };
        }
    }
}
