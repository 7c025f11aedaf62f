/*
 * Accepts empty input, or text that UInt32.TryParse reads as an unsigned 32-bit number from 0 to
 * 4294967295. Anything else fails with a number-required message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class UIntegerValidationRule : ValidationRule
	{
		public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			if (value == null)
			{
				return new ValidationResult(true, null);
			}
			if (String.IsNullOrEmpty(value.ToString()))
			{
				return new ValidationResult(true, null);
			}

			uint result;
			// E.g. '-1' and '4294967296' both fail.
			if (!UInt32.TryParse(value.ToString(), out result))
			{
				return new ValidationResult(false, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("NumberRequired"));
			}

			return new ValidationResult(true, null);
		}
	}
}
