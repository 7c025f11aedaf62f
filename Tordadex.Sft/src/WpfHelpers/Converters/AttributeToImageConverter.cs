/*
 * Turns a bound value into a folder icon for WPF bindings: a true bool gives the blue icon,
 * anything else gives the plain one, and converting back always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;


namespace Tordadex.Sft.WpfHelpers.Converters
{
    [ValueConversion(typeof(object), typeof(object))]
    public class AttributeToImageConverter : IValueConverter
    {
        /// <summary>
        /// A shared instance, so bindings can reuse one converter instead of creating new ones.
        /// </summary>
        public static AttributeToImageConverter Instance = new AttributeToImageConverter();


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, a non-bool or false all take the second branch and get dir.png.
            var imgPath = value is bool && (bool)value ? new Uri(@"pack://application:,,,/Images/dir_blue.png") : new Uri(@"pack://application:,,,/Images/dir.png");
            return new BitmapImage(@imgPath);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back");
        }
    }
}
