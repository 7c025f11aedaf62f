/*
 * Joins a lookup string and an enabled flag into one text, marking disabled entries with a leading
 * asterisk, and splits such text again in ConvertBack. Example: ("Foo", false) becomes "*Foo" and
 * converts back to {"Foo", false}, while ("Foo", true) stays "Foo".
 */
using System;
using System.Windows.Data;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class SpecialLookupToStringConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var str = value[0] as string;

            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            bool isEnabled = false;

            // If value[1] does not parse as a bool, isEnabled stays false and the asterisk is
            // added.
            bool.TryParse(value[1].ToString(), out isEnabled);

            if (!isEnabled)
            {
                str = str.Insert(0, "*");
            }

            return str;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var str = value as string;

            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            var result = new object[] { str, true };
            if (str.StartsWith("*"))
            {
                result[0] = str.Remove(0, 1);
                result[1] = false;
            }

            return result;
        }
    }
}
