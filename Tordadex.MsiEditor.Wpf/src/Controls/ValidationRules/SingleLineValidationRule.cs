/*
 * Fails any value whose text contains a line feed. Null and empty values pass.
 */
using System;
using System.Globalization;
using System.Windows.Controls;


namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class SingleLineValidationRule : ValidationRule
	{
		public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			if (value == null)
			{
				return new ValidationResult(true, null);
			}
			// ToString lets non-string values be checked by their text.
			string strValue = value.ToString();
			if (string.IsNullOrEmpty(strValue))
			{
				return new ValidationResult(true, null);
			}
			// Only '\n' is searched for, so a lone carriage return passes.
			if (strValue.Contains("\n"))
			{
				return new ValidationResult(false, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("SingleLineRequired"));
			}
			return new ValidationResult(true, null);
		}
	}
}
