/*
 * Requires text that parses as a 16-bit signed integer, from -32768 to 32767. Empty text fails
 * with its own message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	/// <summary>
	/// Validation rule used for Custom Action value
	/// </summary>

	public class IntValidationRule : ValidationRule
	{
		public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			// A null value makes ToString throw, and the catch turns that, or any other exception,
			// into the not-valid message.
			try
			{
				if (String.IsNullOrEmpty(value.ToString()))
				{
					return new ValidationResult(false, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("IsNullWarningCA"));
				}
                short tempParsedValue;
                // Parsing into a short limits the range, so '40000' fails even though it is a
                // number.
                if (!short.TryParse(value.ToString(), out tempParsedValue))
				{
					return new ValidationResult(false, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorNotValidValue"));
				}
			}
			catch
			{
				return new ValidationResult(false, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorNotValidValue"));
			}
			return new ValidationResult(true, null);
		}
	}
}
