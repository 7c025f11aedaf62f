/*
 * Turns a bool into Visible or Collapsed and back. An optional bool converter parameter inverts
 * the mapping in both directions.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AppvGenWpf.Converters
{
    /// <summary>
    /// Converts a Boolean value into a Visibility
    /// </summary>
    [ValueConversion(typeof (bool), typeof (Visibility))]
    public class VcBoolToVisiblity : IValueConverter
    {
        /// <summary>
        /// Shared stateless instance, so bindings can reuse one converter instead of creating their
        /// own.
        /// </summary>
        public static VcBoolToVisiblity Instance = new VcBoolToVisiblity();

        /// <summary>
        /// Returns Visibility.Visible when value is true
        /// Returns Visibility.Collapsed when value is false
        /// A parameter of true inverts the result
        /// </summary>
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            var target = (bool) value;

            // Only a boxed bool inverts the result. A string such as "True", which is what a plain
            // XAML ConverterParameter supplies, is ignored.
            if (parameter is bool)
            {
                if ((bool) parameter)
                {
                    target = !target;
                }
            }

            if (target)
            {
                return Visibility.Visible;
            }
            else
            {
                // Hidden is never produced, so a false value frees the element's layout space.
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            var target = (Visibility)value;

            // Hidden is folded into Collapsed, so both mean false, or true when inverted.
            if (target == Visibility.Hidden) target = Visibility.Collapsed;

            if (parameter is bool)
            {
                if ((bool)parameter)
                {
                    if (target == Visibility.Visible)
                    {
                        target = Visibility.Collapsed;
                    }
                    else
                    {
                        target = Visibility.Visible;
                    }
                }
            }
            // Example: Visible with parameter true is flipped to Collapsed, so the result is
            // false.
            return target == Visibility.Visible;
        }

    }
}
