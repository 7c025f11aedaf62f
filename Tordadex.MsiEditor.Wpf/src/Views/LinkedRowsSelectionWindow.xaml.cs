/*
 * Window that focuses its RevLinkTreeView before showing modally.
 */
using System.Windows;

namespace Tordadex.MsiEditor.Wpf.Views {
    /// <summary>
    /// Interaction logic for LinkedRowsSelectionWindow.xaml
    /// </summary>
    public partial class LinkedRowsSelectionWindow : Window {
        public LinkedRowsSelectionWindow() {
            InitializeComponent();

        }
        /// <summary>
        /// Hides Window.ShowDialog with new, so the focus step runs only when called through this
        /// type.
        /// </summary>
        public new bool? ShowDialog() {
            this.RevLinkTreeView.Focus();
            return base.ShowDialog();
        }
    }
}
