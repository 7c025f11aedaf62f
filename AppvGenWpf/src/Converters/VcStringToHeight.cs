using System;
using System.Windows.Data;

namespace AppvGenWpf.Converters
{
    /// <summary>
    /// Converts a String value into a Double width
    /// </summary>
    [ValueConversion(typeof(string), typeof(double))]
    public class VcStringToHeight : IValueConverter
    {
        public static VcStringToHeight Instance = new VcStringToHeight();

        /// <summary>
        /// Returns NaN when not Empty
        /// target != null | ''
        /// Returns 0 when value empty
        /// target = null | ''
        /// </summary>
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or an empty string gives height 0, which hides the element. Any other text
            // gives NaN, meaning automatic height.
            if (value == null)
            {
                return 0d;
            }
            var target = value.ToString();
            if (string.IsNullOrEmpty(target))
            {
                return 0d;
            }
            return double.NaN;
        }
        /// <summary>
        /// Returns true if target = 0
        /// Returns false if target = NaN
        /// </summary>

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            double target = (double)value;
            // NaN never equals NaN, so this branch never runs. A NaN height therefore maps back to
            // false.
            if (target == double.NaN)
            {
                target = 0d;
            }

            return target == 0d;
        }
    }
}
