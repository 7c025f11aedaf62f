/*
 * Validates a GUID string with Guid.TryParse. A null or non-string value fails as empty, an empty
 * string passes as unset, and anything TryParse rejects fails with a not-valid message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using ResxTranslationProvider = TranslationByMarkupExtension.ResxTranslationProvider;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class GuidValidationRule : ValidationRule
	{
		public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			var strValue = value as string;
			if (strValue == null)
			{
				return new ValidationResult(false, ResxTranslationProvider.TranslateFromResource("EmptyValueTextMessage"));
			}
			if (strValue == string.Empty)
			{
				return new ValidationResult(true, null);
			}

			Guid guid;
			// TryParse accepts several layouts, e.g. with or without braces and hyphens.
			if (!Guid.TryParse(strValue, out guid))
			{
				return new ValidationResult(false, ResxTranslationProvider.TranslateFromResource("ErrorNotValidValue"));
			}

			return new ValidationResult(true, null);
		}
	}
}
