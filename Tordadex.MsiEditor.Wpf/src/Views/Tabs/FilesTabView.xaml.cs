using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Input;
using Tordadex.MsiEditor.Wpf.Helpers;
using TranslationByMarkupExtension;
using Tordadex.MsiEditor.Wpf.ViewModels;
using Tordadex.MsiEditor.Wpf.ViewModels.Tabs;
using Tordadex.MsiEditor.Wpf.ViewModels.Tree;
using Tordadex.MsiEditor.Wpf.Controls;

namespace Tordadex.MsiEditor.Wpf.Views.Tabs {
    /// <summary>
    /// This Component Displays the Directory Tree and the Files Corresponding to the Directory along with their Properties.
    /// </summary>
    public partial class FilesTabView : UserControl {
        /// <summary>
        /// Initializes a new instance of the FilesTabView class.
        /// </summary>
        public FilesTabView() {
            InitializeComponent();
            // The file view tells of new rows through its Update event; the grid reads them again.
            DataContextChanged += (sender, e) => {
                var viewModel = e.NewValue as FilesTabViewModel;
                if (viewModel != null)
                    viewModel.FileSystemCustomTable.Update += (table, args) => Dispatcher.BeginInvoke(new System.Action(FilesGrid.Items.Refresh));
            };
        }

        /// <summary>
        /// Handle Key Down Event in Text Box within the Hierarchy Tree View Control
        /// </summary>
        /// <param name="sender">TextBox</param>
        /// <param name="e">KeyDown Event Arguments</param>
        private void TextBox_KeyDown(object sender, KeyEventArgs e) {
            // Despite the handler's name, sender must be a ContentControl whose DataContext is a
            // directory item in edit mode; otherwise the key is ignored.
            ContentControl cc = sender as ContentControl;
            if (cc == null)
                return;
            UIDirectoryTreeItem item = cc.DataContext as UIDirectoryTreeItem;
            if (item == null || !item.IsInEdit)
                return;
            CustomValidationControl ctr = cc.FindFirstChild<CustomValidationControl>();
            if (e.Key == Key.Return || e.Key == Key.Tab) {
                // Return and Tab both end editing, but the name is taken only when validation
                // reports no error, so invalid text is discarded.
                item.IsInEdit = false;
                if (!ctr.HasError)
                    item.EditedName = ctr.MainText;
            }
        }
    }
}
