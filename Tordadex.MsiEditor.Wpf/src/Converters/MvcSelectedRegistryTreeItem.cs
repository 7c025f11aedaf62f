/*
 * Mirrors the feature tree converter for the registry tree. values[0] must be a RegistryTreeItem
 * and values[1] a MainWindowViewModel with a current view, which then receives the item as
 * SelectedRegistryInTree. Any null, unset or mistyped value changes nothing, and the result is
 * always null.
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
    public class MvcSelectedRegistryTreeItem : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter,
                              CultureInfo culture)
        {
            if (values.Any(value => value == null || value == DependencyProperty.UnsetValue))
                return null;
            var viewModel = values[1] as MainWindowViewModel;
            var selectedRegistryTreeItem = values[0] as RegistryTreeItem;
            if (selectedRegistryTreeItem == null || viewModel == null || viewModel.CurrentView == null)
                return null;
            viewModel.CurrentView.SelectedRegistryInTree = selectedRegistryTreeItem;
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
