/*
 * Validates a custom action source through CustomActionHelper.ValidateActionSource. Null,
 * non-string and empty values pass, so an unset source is never an error. A failing check reports
 * the helper's out message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Tordadex.MsiEditor.CustomAction;
using Tordadex.MsiEditor.SoftValidation;
using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class CustomActionSourceValidationRule : ValidationRule
	{
		public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			if (value == null)
			{
				return new ValidationResult(true, null);
			}
			// A value that is not a string becomes null here, so the empty check below lets it
			// pass.
			var customActionSource = value as string;
			if (String.IsNullOrEmpty(customActionSource))
			{
				return new ValidationResult(true, null);
			}

			string message;
			return CustomActionHelper.ValidateActionSource(customActionSource, out message, new SoftValidationConfig(GeneralConfig.SoftValidationConfigXmlPath)) ? new ValidationResult(true, null) : new ValidationResult(false, message);
		}
	}
}
