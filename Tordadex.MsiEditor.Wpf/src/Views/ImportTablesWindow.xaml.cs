using System.Windows;

namespace Tordadex.MsiEditor.Wpf.Views {
    /// <summary>
    /// Interaction logic for ImportTablesWindow.xaml
    /// </summary>
    public partial class ImportTablesWindow : Window {
        public ImportTablesWindow() {
            // No DataContext is assigned here, so bindings use whatever the creator sets.
            InitializeComponent();
        }
    }
}
