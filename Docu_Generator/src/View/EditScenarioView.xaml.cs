using System.Windows;

namespace Docu_Generator.View
{
    /// <summary>
    /// Interaction logic for EditScenarioView.xaml
    /// </summary>
    public partial class EditScenarioView
    {
        /// <summary>
        /// Only loads the XAML; no view model is attached here.
        /// </summary>
        public EditScenarioView()
        {
            this.InitializeComponent();
        }
    }
}
