/*
 * Scales a numeric value by the factor passed as the converter parameter, read with the invariant
 * culture, and raises results below MinSize to MinSize. For example, value 300 with parameter
 * "0.25" gives 75, and with MinSize 100 the result is 100.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class PercentageConverter : IValueConverter
    {
        public uint MinSize { get; set; }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var curValue = System.Convert.ToDouble(value) * System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            return curValue < MinSize ? MinSize : curValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
