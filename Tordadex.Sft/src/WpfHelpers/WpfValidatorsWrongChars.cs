/*
 * A WPF validation rule that fails when the text contains any of a fixed set of punctuation and
 * symbol characters, returning ErrorMessage as the error content. Null, empty text and text
 * without those characters all pass.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Tordadex.Sft.WpfHelpers
{
    public class WpfValidatorsWrongChars : ValidationRule
    {
        private string _errorMessage;

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult validationResult = new ValidationResult(true,null);
            // Null is turned into an empty string so ToString is never called on null; empty text
            // then skips the character checks and passes.
            string strVal = (value ?? string.Empty).ToString();

            // Each Contains is an ordinal match on one string; spaces, dashes, underscores and
            // dots are not listed, so "my-file_1.txt" passes while "a/b" or "x:y" fails.
            if (!string.IsNullOrEmpty(strVal) && (strVal.Contains("*")
                || strVal.Contains("`")
                || strVal.Contains("~")
                || strVal.Contains("!")
                || strVal.Contains("@")
                || strVal.Contains("#")
                || strVal.Contains("$")
                || strVal.Contains("%")
                || strVal.Contains("^")
                || strVal.Contains("&")
                || strVal.Contains("(")
                || strVal.Contains(")")
                || strVal.Contains("}")
                || strVal.Contains("{")
                || strVal.Contains("]")
                || strVal.Contains("[")
                || strVal.Contains(@"""")
                || strVal.Contains(@"'")
                || strVal.Contains(",")
                || strVal.Contains("?")
                || strVal.Contains("<")
                || strVal.Contains(">")
                || strVal.Contains("/")
                || strVal.Contains(@"\")
                || strVal.Contains(";")
                || strVal.Contains(":")
                || strVal.Contains("+")
                || strVal.Contains("=")
                || strVal.Contains("||"))
            )
            {
                // Any single match is enough to fail, and which character matched is not reported.
                validationResult = new ValidationResult(false, ErrorMessage);
            }
            return validationResult;
        }
    }
}
