/*
 * Shortens backslash-separated paths for display. Convert turns any non-null, non-empty value into
 * text and trims it to its first segment, "...", and its last two segments. Null or empty input
 * shows as an empty string, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class FilePathConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            if(value != null)
            {
                string filePath = value.ToString();
                if (!string.IsNullOrEmpty(filePath))
                {
                    return TrimFilePath(filePath, 2);
                }
            }
            return (string.Empty);
        }

        /// <summary>
        /// A path is trimmed only when it has more than nodes + 2 segments; otherwise it comes back
        /// unchanged, so with nodes = 2 "C:\a\b\f.txt" (four segments) stays as it is.
        /// </summary>
        public string TrimFilePath(string filePath, int nodes)
        {
            var splittedPath = filePath.Split(new[] { '\\' });
            string shorterPath = "";

            if (splittedPath.Length > nodes + 2)
            {
                // Walks backwards over the last nodes segments, prepending each one. For
                // "C:\a\b\c\d\f.txt" (six segments) i runs 5 then 4, giving "d\f.txt", and the
                // first segment then yields "C:\...\d\f.txt".
                for (var i = splittedPath.Length - 1; i > splittedPath.Length - (1 + nodes); i--)
                {
                    if (i == splittedPath.Length - 1)
                    {
                        shorterPath += splittedPath[i];
                        continue;
                    }
                    shorterPath = string.Format("{0}\\{1}", splittedPath[i], shorterPath);
                }
                // A UNC path splits into two leading empty segments. This branch keeps only the
                // server name and the last segment, so "\\srv\share\a\b\f" becomes "\\srv\...\f"
                // and the tail built above is not used.
                if(splittedPath[0] == string.Empty && splittedPath[1] == string.Empty)
                    shorterPath = string.Format("\\\\{0}\\...\\{1}", splittedPath[2], splittedPath.Last());
                else
                    shorterPath = string.Format("{0}\\...\\{1}", splittedPath.First(), shorterPath);
            }
            else
            {
                shorterPath = filePath;
            }
            return shorterPath;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
