/*
 * Holds a delegate for reading a TextBox's text; null until assigned.
 */
using System.Windows.Controls;

namespace Tordadex.Sft.TextBoxInvoke
{
    public static class TextBoxInvoke
    {
        public delegate string GetText(TextBox tb);
        public static GetText GetTextBoxText;
    }
}
