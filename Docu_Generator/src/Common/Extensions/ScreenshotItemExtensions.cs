using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Docu_Generator.Common.Configuration;
using Docu_Generator.Common.Model;
using TranslationByMarkupExtension;

namespace Docu_Generator.Common.Extensions
{
    /// <summary>
    /// What the document writers put into a document for a screenshot, after the save options of
    /// GeneralConfiguration.
    /// </summary>
    public static class ScreenshotItemExtensions
    {
        // RTF groups whose text is no part of the note.
        private static readonly string[] SkippedGroups = { "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer", "listtable", "listoverridetable", "generator", "themedata", "latentstyles" };

        /// <summary>
        /// The image as PNG, with a red ring at the click point when the mouse position is shown.
        /// </summary>
        public static byte[] GetImageData(this ScreenshotItem item)
        {
            // Without a ring to draw, the file's bytes are returned as stored, without decoding
            // the image.
            if (!GeneralConfiguration.IsShowMousePosition || !item.MousePosition.HasValue)
            {
                return File.ReadAllBytes(item.Source);
            }

            using (var image = new Bitmap(item.Source))
            using (var graphics = Graphics.FromImage(image))
            using (var pen = new Pen(Color.Red, 3))
            using (var stream = new MemoryStream())
            {
                var point = item.MousePosition.Value;
                // The ring is a 24-pixel circle centred on the click. A click at (100, 40) gives
                // the box 88..112 by 28..52.
                graphics.DrawEllipse(pen, point.X - 12, point.Y - 12, 24, 24);
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The text lines written under the image: the chosen details, then the note.
        /// </summary>
        public static IList<string> GetTextLines(this ScreenshotItem item)
        {
            var lines = new List<string>();
            if (GeneralConfiguration.IsSaveUserAction && !string.IsNullOrEmpty(item.UserAction))
            {
                lines.Add(item.UserAction);
            }

            if (GeneralConfiguration.IsShowStartedApplicationInfo && !string.IsNullOrEmpty(item.ApplicationInfo))
            {
                lines.Add(string.Format(TranslationManager.Instance["Document.Application"], item.ApplicationInfo));
            }

            if (GeneralConfiguration.IsShowContentOfEditFields && !string.IsNullOrEmpty(item.EditContent))
            {
                lines.Add(string.Format(TranslationManager.Instance["Document.EditContent"], item.EditContent));
            }

            if (item.HasAnnotation)
            {
                // Trailing breaks are cut first, so a final \par adds no empty last line. The note
                // "a\nb\n" gives two lines.
                lines.AddRange(item.Annotation.RtfToText().TrimEnd('\n').Split('\n'));
            }

            return lines;
        }

        /// <summary>
        /// The plain text of an RTF note, one line a paragraph; other text is returned as it is.
        /// </summary>
        public static string RtfToText(this string rtf)
        {
            // Only text that starts with the RTF header is parsed; a plain note passes through as
            // it is.
            if (!rtf.StartsWith(@"{\rtf", StringComparison.Ordinal))
            {
                return rtf;
            }

            var text = new StringBuilder();
            // Each group saves the skipping state of its enclosing group, and its closing brace
            // restores it. A '}' with no open group ends skipping.
            var outerSkipping = new Stack<bool>();
            // Hex escapes are read in code page 1252 until \ansicpg names another.
            var encoding = Encoding.GetEncoding(1252);
            bool skipping = false;
            int i = 0;
            while (i < rtf.Length)
            {
                char c = rtf[i++];
                if (c == '{')
                {
                    outerSkipping.Push(skipping);
                }
                else if (c == '}')
                {
                    skipping = outerSkipping.Count > 0 && outerSkipping.Pop();
                }
                else if (c != '\\')
                {
                    // Raw line breaks in the RTF source are layout only; paragraphs come from \par
                    // and \line.
                    if (!skipping && c != '\r' && c != '\n')
                    {
                        text.Append(c);
                    }
                }
                else if (i < rtf.Length && "\\{}".IndexOf(rtf[i]) >= 0)
                {
                    if (!skipping)
                    {
                        text.Append(rtf[i]);
                    }

                    i++;
                }
                else if (i < rtf.Length && rtf[i] == '\'')
                {
                    // \'hh is one byte in the current code page. The quote and both digits are
                    // stepped over even when the digits are cut off at the end.
                    if (!skipping && i + 3 <= rtf.Length)
                    {
                        text.Append(encoding.GetString(new[] { byte.Parse(rtf.Substring(i + 1, 2), NumberStyles.HexNumber) }));
                    }

                    i += 3;
                }
                else if (i < rtf.Length && rtf[i] == '*')
                {
                    // \* marks an optional destination, and the rest of its group is dropped.
                    skipping = true;
                    i++;
                }
                else if (i < rtf.Length && !char.IsLetter(rtf[i]))
                {
                    // Other control symbols (\~, \-, \_) carry no text of the note.
                    i++;
                }
                else
                {
                    int start = i;
                    while (i < rtf.Length && char.IsLetter(rtf[i]))
                    {
                        i++;
                    }

                    string word = rtf.Substring(start, i - start);
                    start = i;
                    // The parameter is an optional minus followed by digits. Without one, or when
                    // it does not parse, number is 0.
                    while (i < rtf.Length && (char.IsDigit(rtf[i]) || (i == start && rtf[i] == '-')))
                    {
                        i++;
                    }

                    int number;
                    int.TryParse(rtf.Substring(start, i - start), out number);
                    // One space after a control word only ends the word and is not text.
                    if (i < rtf.Length && rtf[i] == ' ')
                    {
                        i++;
                    }

                    // The name of a skipped group turns skipping on until that group's closing
                    // brace.
                    if (SkippedGroups.Contains(word))
                    {
                        skipping = true;
                    }
                    else if (word == "ansicpg")
                    {
                        encoding = Encoding.GetEncoding(number);
                    }
                    else if (!skipping && (word == "par" || word == "line"))
                    {
                        text.Append('\n');
                    }
                    else if (!skipping && word == "tab")
                    {
                        text.Append('\t');
                    }
                    else if (word == "u")
                    {
                        if (!skipping)
                        {
                            text.Append((char)(number < 0 ? number + 65536 : number));
                        }

                        // The character that stands in for readers without Unicode.
                        i += i < rtf.Length && rtf[i] == '\\' ? 4 : 1;
                    }
                }
            }

            return text.ToString();
        }
    }
}
