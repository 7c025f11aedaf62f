/*
 * Checks identifier format with a regex: a letter or underscore, then up to 30 letters, digits,
 * underscores or dots, so at most 31 characters, ignoring case. Empty input passes.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using ResxTranslationProvider = TranslationByMarkupExtension.ResxTranslationProvider;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class MsiIdentifierValidationRule : ValidationRule
	{
		/// <summary>
		/// Shared static compiled instance. CultureInvariant keeps IgnoreCase independent of the UI
		/// culture. E.g. '_a.1' passes and '1abc' fails.
		/// </summary>
		private static readonly Regex validationRx = new Regex("^[a-z_][a-z_\\.\\d]{0,30}$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

		public override System.Windows.Controls.ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
		{
			var identifierStringValue = value as string;
			if (String.IsNullOrEmpty(identifierStringValue))
			{
				return new ValidationResult(true, null);
			}
			return !validationRx.IsMatch(identifierStringValue) ? new ValidationResult(false, ResxTranslationProvider.TranslateFromResource("WrongIdentifierFormat")) : new ValidationResult(true, null);
		}
	}
}
