using System.Windows.Controls;
using System.Windows.Input;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views {
    /// <summary>
    ///     This Class displays the List of Rows Referenced by the Column that has focus.     .
    /// </summary>
    public partial class RowReferencesView : UserControl {
        /// <summary>
        ///     Initializes a new instance of the RowReferencesView class.
        /// </summary>
        public RowReferencesView() {
            InitializeComponent();
            // Each instance creates its own view model, replacing any inherited DataContext.
            DataContext = new RowReferencesViewModel();
        }


        /// <summary>
        ///     Handle mouse double click event in the list view.
        /// </summary>
        /// <param name="sender">listView that is clicked</param>
        /// <param name="e">listview clicked items</param>
        private void MouseDoubleClickHandler(object sender, MouseButtonEventArgs e) {
            // The clicked item is not passed on: GoToTable receives null, and sender and e are
            // unused.
            var rowRefViewModel = DataContext as RowReferencesViewModel;
            if (rowRefViewModel != null)
                rowRefViewModel.GoToTable(null);
        }
    }
}
