/*
 * Pushes the directory tree selection into the files tab view model as a binding side effect and
 * always returns null. values[0] is the selected UIDirectoryTreeItem and values[1] the
 * FilesTabViewModel.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Tordadex.MsiEditor.Wpf.ViewModels;
using Tordadex.MsiEditor.Wpf.ViewModels.Tabs;
using Tordadex.MsiEditor.Wpf.ViewModels.Tree;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class MvcSelectedDirectoryTreeItem : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // Needs at least two values. A null or DependencyProperty.UnsetValue in any slot, as
            // can happen while bindings are being set up, leaves the selection untouched.
            if (values.Length < 2 || values.Any(value => value == null || value == DependencyProperty.UnsetValue))
                return null;
            var viewModel = values[1] as FilesTabViewModel;
            var uiDirectoryTreeItem = values[0] as UIDirectoryTreeItem;
            if (uiDirectoryTreeItem == null || viewModel == null)
                return null;
            viewModel.SelectedDirectoryInTree = uiDirectoryTreeItem;
            return (null);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                    CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
