/*
 * Forwards the selected feature tree item to the main window's current view as a binding side
 * effect, returning null in every case. values[0] is the TreeItemBase and values[1] the
 * MainWindowViewModel.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    /// <summary>
    /// Passes the feature tree selection to the current view, but only for feature, component,
    /// file and component child items.
    /// </summary>
    public class MvcSelectedFeatureTreeItem : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter,
                              CultureInfo culture)
        {
            // Any null or unset value, a wrong type in either slot, or a missing current view ends
            // the call with nothing changed.
            if (values.Any(value => value == null || value == DependencyProperty.UnsetValue))
                return null;
            var viewModel = values[1] as MainWindowViewModel;
            var selectedFeatureTreeItem = values[0] as TreeItemBase;
            if (selectedFeatureTreeItem == null || viewModel == null || viewModel.CurrentView == null)
                return null;
            // An item of any other type leaves the current view's previous selection in place
            // rather than clearing it.
            if (selectedFeatureTreeItem.TreeItemType == TreeItemType.Feature ||
                selectedFeatureTreeItem.TreeItemType == TreeItemType.Component ||
                selectedFeatureTreeItem.TreeItemType == TreeItemType.File ||
                selectedFeatureTreeItem.TreeItemType == TreeItemType.ComponentChild)
                viewModel.CurrentView.SelectedItemInFeatureComponentTree = selectedFeatureTreeItem;
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                                    CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
