/*
 * Rejects a registry key name that contains a backslash, which separates registry key levels.
 * Empty or non-string input passes.
 */
using System.Globalization;
using System.Windows.Controls;


namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
    public class RegistryKeyNameValidationRule : ValidationRule
	{
		public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			var strValue = value as string;
			if (string.IsNullOrEmpty(strValue))
			{
				return new ValidationResult(true, null);
			}
			// E.g. 'Foo\Bar' fails and 'Foo.Bar' passes.
			if (strValue.Contains("\\"))
			{
				return new ValidationResult(false, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("WrongRegistryName"));
			}
			return new ValidationResult(true, null);
		}
	}
}
