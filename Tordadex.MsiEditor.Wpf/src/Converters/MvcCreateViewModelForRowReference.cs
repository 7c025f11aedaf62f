/*
 * Multi-value converter used only for its side effects on the row references panel, and it always
 * returns null. values[0] is the RowReferencesView and values[1] the current MsiRowView.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Tordadex.MsiEditor.Wpf.Controls.GridViewSorting;
using Tordadex.MsiEditor.Wpf.ViewModels;
using Tordadex.MsiEditor.Wpf.Views;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class MvcCreateViewModelForRowReference : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var rowReferenceView = values[0] as RowReferencesView;
            if (rowReferenceView == null)
                return null;
            // Sorting on the reference grid is reset before the view model is refilled; afterwards
            // the grid scrolls to the first link when there is one.
            GridViewSort.ResetSorting(rowReferenceView.RowReference);
            var viewModel = rowReferenceView.DataContext as RowReferencesViewModel;
            if (viewModel == null)
                return null;

            // A values[1] that is not an MsiRowView is passed on to UpdateViewModel as null.
            var currentRow = values[1] as MsiRowView;

            viewModel.UpdateViewModel(currentRow);


            if (viewModel.RowLinks != null && viewModel.RowLinks.Count > 0)
            {
                rowReferenceView.RowReference.ScrollIntoView(viewModel.RowLinks.First());
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw (new NotImplementedException());
        }

        #endregion
    }
}
