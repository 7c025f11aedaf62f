/*
 * Binds an enum property to a boolean such as a radio button's IsChecked. Convert is true when the
 * value's name equals the parameter ignoring case; for example, value Add with parameter "add"
 * gives true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class EnumMatchToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;
            string checkValue = value.ToString();
            string targetValue = parameter.ToString();
            return checkValue.Equals(targetValue, StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return null;
            var useValue = (bool)value;
            string targetValue = parameter.ToString();
            if (useValue)
                return Enum.Parse(targetType, targetValue);

            return null;
        }
    }
}
