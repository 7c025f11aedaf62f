/*
 * A WPF validation rule that fails on null or empty input, returning ErrorMessage as the error
 * content; whitespace-only text passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Tordadex.Sft.WpfHelpers
{
    public class WpfEmptyStringValidator : ValidationRule
    {
        private string _errorMessage;

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult validationResult = new ValidationResult(true, null);
            // Null becomes an empty string, so null and "" both fail the check below.
            string strVal = (value ?? string.Empty).ToString();

            if (string.IsNullOrEmpty(strVal))
            {
                validationResult = new ValidationResult(false, ErrorMessage);
            }
            return validationResult;
        }
    }
}
