/*
 * Holds string constants whose names follow the WPF Key enum names. Each constant is the character
 * its key types unshifted on a US layout.
 */
namespace Tordadex.MsiEditor.Wpf.Controls
{
    public static class KeyboardSymbols
    {
        #region Alphanumerical Keys

        /// <summary>
        /// Digit keys D0 to D9 each map to their single digit character.
        /// </summary>
        public const string D0 = "0";
        public const string D1 = "1";
        public const string D2 = "2";
        public const string D3 = "3";
        public const string D4 = "4";
        public const string D5 = "5";
        public const string D6 = "6";
        public const string D7 = "7";
        public const string D8 = "8";
        public const string D9 = "9";

        /// <summary>
        /// Each numbered Oem name is paired with a descriptive alias that holds the same character,
        /// so looking up a name from a character finds more than one match.
        /// </summary>
        public const string Oem1 = ";";
        public const string OemSemicolon = ";";
        public const string OemPlus = "=";
        public const string OemComma = ",";
        public const string OemMinus = "-";
        public const string OemPeriod = ".";
        public const string Oem2 = "/";
        public const string OemQuestion = "/";
        public const string Oem3 = "`";
        public const string OemTilde = "`";
        public const string Oem4 = "[";
        public const string OemOpenBrackets = "[";
        public const string Oem5 = "\\";
        public const string OemPipe = "\\";
        public const string Oem6 = "]";
        public const string OemCloseBrackets = "]";
        public const string Oem7 = @"'";
        public const string OemQuotes = @"'";
        /// <summary>
        /// Oem102 and OemBackslash repeat the backslash of Oem5 and OemPipe, so four names share
        /// one value.
        /// </summary>
        public const string Oem102 = "\\";
        public const string OemBackslash = "\\";

        #endregion
    }
}
