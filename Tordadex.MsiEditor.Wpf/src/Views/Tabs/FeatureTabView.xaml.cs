using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tordadex.Common.Logging;
using TranslationByMarkupExtension;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Wpf.Controls;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.ViewModels;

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

        /// <summary>
        ///     Return or Tab ends renaming a tree item: the name is taken when it has no validation
        ///     error. Escape gives the renaming up.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e) {
            var contentControl = sender as ContentControl;
            var treeItem = contentControl == null ? null : contentControl.DataContext as TreeItemBase;
            if (treeItem == null || !treeItem.IsInEdit)
                return;
            if (e.Key == Key.Escape) {
                ((MsiViewModel)DataContext).CancelRenameFeatureComponentCommand.Execute(treeItem);
            } else if (e.Key == Key.Return || e.Key == Key.Tab) {
                var validationControl = contentControl.FindFirstChild<CustomValidationControl>();
                treeItem.IsInEdit = false;
                if (!validationControl.HasError)
                    treeItem.EditedName = validationControl.MainText;
            }
        }
    }
}
