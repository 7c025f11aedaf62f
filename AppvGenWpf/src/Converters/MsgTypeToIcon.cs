/*
 * Maps a log message's DebugInfoType to a coloured flag image for WPF bindings: red for ERROR,
 * green for INFO. The conversion works one way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Tordadex.Sft.Debug;

namespace AppvGenWpf.Converters
{
    /// <summary>
    /// Converts a DebugInfoType into a Icon
    /// </summary>
    public class MsgTypeToIcon : IValueConverter
    {
        /// <summary>
        /// Returns alert icons 
        /// </summary>
        public object Convert(object value, Type targetType,
                          object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing requires the bound value to be a DebugInfoType; a null or any other type
            // throws here instead of falling through to null.
            DebugInfoType debug = (DebugInfoType)value;
            switch (debug)
            {
                case DebugInfoType.ERROR:
                    {
                        // Relative pack URI that points to an image resource compiled into the
                        // assembly named "App-V Generator".
                        return new BitmapImage(new Uri(@"/App-V Generator;component/Images/flag_red.png", UriKind.Relative));
                    }
                case DebugInfoType.WARN:
                    {
                        return new BitmapImage(new Uri(@"/App-V Generator;component/Images/flag_yellow.png", UriKind.Relative));
                    }
                case DebugInfoType.INFO:
                    {
                        return new BitmapImage(new Uri(@"/App-V Generator;component/Images/flag_green.png", UriKind.Relative));
                    }
                case DebugInfoType.DEBUG:
                    {
                        return new BitmapImage(new Uri(@"/App-V Generator;component/Images/flag_black.png", UriKind.Relative));
                    }
            }
            // Any other DebugInfoType value yields no image.
            return null;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            // Icons cannot be turned back into message types, so two-way bindings are rejected.
            throw new NotSupportedException();
        }
    }
}
