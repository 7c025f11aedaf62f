/*
 * Numeric text box whose text can be shown either as a decimal number or as a "0x"-prefixed
 * hexadecimal number for a short, int or long column. Callers set Type and CurrentMode and call
 * SwitchToHex or SwitchToDec to rewrite the text; neither switch method changes CurrentMode. While
 * CurrentMode is Hex, each text change is checked by ValidateHexValue against the column type,
 * errors are shown in a tooltip owned by this class, and the base MsiTextBox handling is skipped.
 * Losing focus in Hex mode turns the text back into decimal before the base lost-focus handling
 * runs.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Tordadex.MsiEditor.Wpf.Controls.DataEditors;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    /// <summary>
    /// This class extends MsiTextBox to represent a numeric textbox that could be
    /// switched beetween DecValue/HexValue modes
    /// </summary>
    public class MsiNumericTextBox : MsiTextBox
    {
        /// <summary>
        /// Picks the path taken in OnTextChanged and OnLostFocus; nothing in this class changes it,
        /// so whoever calls SwitchToHex or SwitchToDec also sets this.
        /// </summary>
        public NumericMode CurrentMode = NumericMode.Decimal;

        /// <summary>
        /// Target integer type for both conversions; only typeof(short), typeof(int) and
        /// typeof(long) are handled, and any other value, null included, makes both conversions
        /// return an empty string.
        /// </summary>
        public Type Type;

        /// <summary>
        ///     Tooltip for hex validation errors
        /// </summary>
        private ToolTip ToolTipText
        {
            // Created lazily by ValidateHexValue and dropped on lost focus; it is separate from
            // the base class's own error tooltip.
            get;
            set;
        }

        /// <summary>
        /// Sets Text property value to Dec value of the text
        /// </summary>
        public void SwitchToDec()
        {
            // Input that is not valid hex for Type becomes an empty string; for example "0x1F"
            // with Type int becomes "31". Setting Text raises OnTextChanged with whatever
            // CurrentMode holds at that moment.
            Text = HexToDec(Text);
        }

        /// <summary>
        /// Sets Text property value to Hex value of the text
        /// </summary>
        public void SwitchToHex()
        {
            // An unparseable decimal becomes "".
            Text = DecToHex(Text);
        }

        /// <summary>
        /// On Lost focus sets the value depending on it's current mode
        /// </summary>
        /// <param name="e"> RoutedEventArgs </param>
        protected override void OnLostFocus(System.Windows.RoutedEventArgs e)
        {
            // Hex text is turned back into decimal so the box holds decimal text once editing
            // ends; the assignment raises OnTextChanged while still in Hex mode, so the decimal
            // digits pass through ValidateHexValue and are read there as hex digits.
            if (CurrentMode == NumericMode.Hex)
            {
                Text = HexToDec(Text);
            }
            // Closes the hex tooltip and drops it so the next hex edit builds a fresh one with its
            // starting message.
            if (ToolTipText != null)
            {
                ToolTipText.IsOpen = false;
                ToolTipText = null;
            }
            // Clears the element's own ToolTip property as well before the base lost-focus
            // handling runs.
            ToolTip = null;
            base.OnLostFocus(e);
        }

        /// <summary>
        /// On text changed checks the switch mode and accodrdingly calls corresponding
        /// methods
        /// </summary>
        /// <param name="e"> TextChangedEventArgs</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // In Hex mode the base handler is not called, so MsiTextBox's selection, OldText and
            // validation logic, and the TextChanged event raised by TextBoxBase, are all skipped
            // for that change.
            switch (CurrentMode)
            {
                case NumericMode.Hex:
                    ValidateHexValue(Text);
                    break;
                case NumericMode.Decimal:
                    base.OnTextChanged(e);
                    break;
            }
        }

        /// <summary>
        /// Checks the value type i.e. whether it is short, int or long
        /// </summary>
        /// <param name="text"> To be checked </param>
        /// <param name="type"> Expected type of the value </param>
        /// <param name="numberStyles"> Dec or Hex </param>
        /// <returns></returns>
        private bool CheckForType(string text, Type type, NumberStyles numberStyles)
        {
            // Only a whole-string match such as "0x7F" loses its prefix; "0X7F" or " 0x7F" keep it
            // and then fail to parse.
            if (numberStyles == NumberStyles.HexNumber)
            {
                var hex = new Regex(@"^0x[0-9A-Fa-f]+$");
                if (hex.IsMatch(text))
                {
                    text = text.Remove(0, 2);
                }
            }

            // Hex parsing reads the digits as a two's-complement bit pattern, so "FFFF" fits a
            // short as -1 while "10000" does not. Any type other than the three gives false.
            short sh;
            if (type == typeof(short))
            {
                return Int16.TryParse(text, numberStyles, null, out sh);
            }
            int i;
            if (type == typeof(int))
            {
                return Int32.TryParse(text, numberStyles, null, out i);
            }
            long l;
            if (type == typeof(long))
            {
                return Int64.TryParse(text, numberStyles, null, out l);
            }

            return false;
        }

        /// <summary>
        /// Converts decimal to hex
        /// </summary>
        /// <param name="decValue"> value to be converted </param>
        /// <returns></returns>
        private string DecToHex(string decValue)
        {
            // Parses with the current culture's integer rules; an unparseable or out-of-range
            // value, or an unhandled Type, gives an empty string. "X" writes negatives in two's
            // complement, so short -1 gives "0xFFFF", while 255 gives "0xFF".
            string hexValue = string.Empty;
            if (Type == typeof(short))
            {
                short sh;
                if (Int16.TryParse(decValue, out sh))
                {
                    hexValue = "0x" + sh.ToString("X");
                }
            }
            else if (Type == typeof(int))
            {
                int i;
                if (Int32.TryParse(decValue, out i))
                {
                    hexValue = "0x" + i.ToString("X");
                }
            }
            else if (Type == typeof(long))
            {
                long l;
                if (Int64.TryParse(decValue, out l))
                {
                    hexValue = "0x" + l.ToString("X");
                }
            }

            return hexValue;
        }

        /// <summary>
        /// Converts hex value to decimal
        /// </summary>
        /// <param name="hexValue"> value to be converted </param>
        /// <returns></returns>
        private string HexToDec(string hexValue)
        {
            string decValue = string.Empty;
            if (Type == typeof(short) || Type == typeof(int) || Type == typeof(long))
            {
                // Same prefix rule as CheckForType: "0x" is removed only when the whole text is 0x
                // followed by hex digits.
                var hex = new Regex(@"^0x[0-9A-Fa-f]+$");
                if (hex.IsMatch(hexValue))
                {
                    hexValue = hexValue.Remove(0, 2);
                }

                if (Type == typeof(short))
                {
                    short sh;
                    // HexNumber parsing fails on a leftover prefix, sign or space, leaving
                    // decValue empty; the invariant culture fixes the format of the decimal
                    // output.
                    bool isFound = Int16.TryParse(hexValue, NumberStyles.HexNumber, null, out sh);
                    if (isFound)
                    {
                        decValue = sh.ToString(CultureInfo.InvariantCulture);
                    }
                }
                if (Type == typeof(int))
                {
                    int i;
                    bool isFound = Int32.TryParse(hexValue, NumberStyles.HexNumber, null, out i);
                    if (isFound)
                    {
                        decValue = i.ToString(CultureInfo.InvariantCulture);
                    }
                }
                if (Type == typeof(long))
                {
                    long l;
                    bool isFound = Int64.TryParse(hexValue, NumberStyles.HexNumber, null, out l);
                    if (isFound)
                    {
                        decValue = l.ToString(CultureInfo.InvariantCulture);
                    }
                }
            }

            return decValue;
        }

        /// <summary>
        /// Validates the hex value
        /// </summary>
        /// <param name="hexValue"> Hex value to be checked </param>
        private void ValidateHexValue(string hexValue)
        {
            // Matches any character other than digits, hex letters and 'x', so a misplaced 'x'
            // such as in "1x2" passes this check and is caught later by the parse.
            var notHex = new Regex("[^0-9xA-Fa-f]");
            if (hexValue == null)
            {
                return;
            }

            // The tooltip is built once per focus session, with the not-hex message as its
            // starting content.
            if (ToolTipText == null)
            {
                ToolTipText = new ToolTip
                {
                    Content = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorHexNotHex"),
                    PlacementTarget = this,
                    Placement = PlacementMode.Bottom,
                    IsOpen = false,

                };
            }

            // Defaults to int unless the row view supplies the column's DataType, looked up
            // through the base ColumnName.
            Type type = typeof(int);

            if (DataContext is MsiRowView)
            {
                var rowView = DataContext as MsiRowView;
                type = rowView.Row.Table.Columns[ColumnName].DataType;
            }

            // Any character outside the allowed set, such as the G in "0xG1", shows the
            // not-a-number message and skips the range checks.
            if (notHex.Matches(hexValue).Count > 0)
            {
                ToolTipText.Content = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueNotNum");
                ToolTipText.IsOpen = true;
                return;
            }
            bool isError = false;
            // For short, text that fits an int but not a short gets the too-large message, for
            // example "0x10000" is 65536; any other failure, empty text included, shows whatever
            // message the tooltip already holds.
            if (type == typeof(short))
            {
                bool isInt = CheckForType(hexValue, typeof(int), NumberStyles.HexNumber);
                bool isShort = CheckForType(hexValue, typeof(short), NumberStyles.HexNumber);
                if (isInt && !isShort)
                {
                    ToolTipText.Content = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorHexGreaterThanShort");

                    isError = true;
                }
                else if (!isShort)
                {
                    isError = true;
                }
            }
            else if (type == typeof(int))
            {
                // For int, text that fits a long but not an int gets the message set here; text
                // that fits neither still counts as an error with the tooltip's current content.
                bool isLong = CheckForType(hexValue, typeof(long), NumberStyles.HexNumber);
                bool isInt = CheckForType(hexValue, typeof(int), NumberStyles.HexNumber);
                if (isLong && !isInt)
                {
                    ToolTipText.Content = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorHexGreaterThanShort");
                    isError = true; ;
                }
                if (!isInt)
                {
                    isError = true;
                }
            }
            else if (type == typeof(long))
            {
                bool isLong = CheckForType(hexValue, typeof(long), NumberStyles.HexNumber);
                if (!isLong)
                {
                    isError = true;
                }
            }
            // The tooltip is only opened or closed here and gets no new message on success, so the
            // last message stays for the next error.
            if (isError)
            {
                if (ToolTipText != null)
                {
                    ToolTipText.IsOpen = true;
                }
            }
            else
            {
                if (ToolTipText != null)
                {
                    ToolTipText.IsOpen = false;
                }
            }

        }


    }
}
