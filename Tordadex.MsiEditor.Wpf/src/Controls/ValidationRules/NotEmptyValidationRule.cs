/*
 * Fails when the value is null, not a string, empty or only spaces, using a translated empty-value
 * message. Any other text passes.
 */
using System;
using System.Globalization;
using System.Windows.Controls;


namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class NotEmptyValidationRule : ValidationRule
	{
		#region Public implementation
		public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			var strValue = value as string;
			if (String.IsNullOrEmpty(strValue))
			{
				strValue = String.Empty;
			}
			// Only space characters are trimmed, so a value made only of tabs counts as non-empty.
			strValue = strValue.Trim(' ');
			if (!String.IsNullOrEmpty(strValue))
			{
				return new ValidationResult(true, null);
			}
			return new ValidationResult(false, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("EmptyValueTextMessage"));
		}
		#endregion
	}
}
