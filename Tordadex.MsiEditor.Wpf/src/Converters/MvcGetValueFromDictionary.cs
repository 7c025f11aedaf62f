/*
 * Looks up a string value in a string dictionary for a multi-binding: values[0] gives the key
 * through ToString and values[1] gives the Dictionary<string, string>. A null or unset input, an
 * empty key, a second value of another type or a missing key each produce null instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class MvcGetValueFromDictionary : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Any(value => value == null || value == DependencyProperty.UnsetValue))
            {
                return null;
            }

            string key = values[0].ToString();
            Dictionary<string, string> dictionary = values[1] as Dictionary<string, string>;

            if (string.IsNullOrEmpty(key) || dictionary == null)
            {
                return null;
            }

            if (!dictionary.ContainsKey(key))
            {
                return null;
            }

            return dictionary[key];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
