using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Tordadex.Common.Logging;
using Tordadex.Common.Localization;

namespace Tordadex.MsiEditor.Wpf.Views.Tabs {
    /// <summary>
    ///     This Control displays the Feature Component Tree along with Feature Properties
    ///     and Feature Table List.     .
    /// </summary>
    public partial class FeatureTabView : UserControl {
        /// <summary>
        ///     Initializes a new instance of the FeatureTabView class.
        /// </summary>
        public FeatureTabView() {
            InitializeComponent();
        }


        /// <summary>
        ///     Bring selected item into wiev.     
        /// </summary>
        /// <param name="sender">selected item</param>
        /// <param name="e">
        ///     A <see cref="System.Windows.RoutedEventArgs">RoutedEventArgs</see> that
        ///     contains the event data.
        /// </param>
        private void OnTreeViewItemSelected(object sender, RoutedEventArgs e) {
            var item = sender as TreeViewItem;
            // TreeViewItem.Selected bubbles, so marking it handled keeps ancestor items from
            // scrolling themselves into view and taking focus.
            if (item != null) {
                item.BringIntoView();
                e.Handled = true;
                // Focus moves to the item so keyboard navigation continues from the selection.
                item.Focus();
            }
        } 
    }
}
