/*
 * Dialog that records the tree's selected target item into the SelectFileOrFolderDialogViewModel
 * set as its DataContext.
 */
using Tordadex.MsiEditor.Wpf.ViewModels;
using System.Windows;
using Tordadex.MsiEditor.Wpf.ViewModels.Tree;

namespace Tordadex.MsiEditor.Wpf.Views
{
    public partial class SelectFileOrFolderDialog : Window
    {
        /// <summary>
        /// Sets no DataContext; the caller must assign that view model before any selection change,
        /// as the handler casts to it.
        /// </summary>
        public SelectFileOrFolderDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tree's selection is the dialog's choice.
        /// </summary>
        private void TreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ((SelectFileOrFolderDialogViewModel)DataContext).SelectedTagetTreeItem = e.NewValue as UITargetTreeItem;
        }
    }
}
