/*
 * Picks a row style from an MsiRowState. Added rows get the RowAddedStyle application resource and
 * Removed rows get RowDeletedStyle. Any other state, or a value that is not an MsiRowState, gets
 * null.
 */
namespace Tordadex.MsiEditor.Wpf.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using Configuration;
    using Tordadex.MsiEditor.Wpf.ViewModels;

    public class RowStyleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Style editStyle = null;
            // With highlighting turned off in GeneralConfig, every row gets null, meaning no extra
            // style is applied.
            if (!GeneralConfig.EnableHighlighting)
            {
                return editStyle;
            }

            if (value is MsiRowState)
            {
                var state = (MsiRowState)value;
                if (state == MsiRowState.Added)
                {
                    editStyle = (Style)Application.Current.Resources["RowAddedStyle"];
                }

                if (state == MsiRowState.Removed)
                {
                    editStyle = (Style)Application.Current.Resources["RowDeletedStyle"];
                }
            }

            return editStyle;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is supported.
            throw new Exception();
        }
    }
}
