/*
 * Validates a custom action name in a WPF binding. A null value passes, and a value that is not a
 * string fails with no message. Any string is judged by CustomActionHelper.ValidateActionName, and
 * its out message becomes the error text.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Tordadex.MsiEditor.CustomAction;
using Tordadex.MsiEditor.SoftValidation;
using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class CustomActionNameValidationRule : ValidationRule
	{
		public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			if (value == null)
			{
				return new ValidationResult(true, null);
			}
			var customActionName = value as string;
			if (customActionName == null)
			{
				return new ValidationResult(false, null);
			}
			// A new SoftValidationConfig is built from GeneralConfig.SoftValidationConfigXmlPath
			// on every call, so a changed path applies to the next validation.
			string message;
			return CustomActionHelper.ValidateActionName(customActionName, out message, new SoftValidationConfig(GeneralConfig.SoftValidationConfigXmlPath)) ? new ValidationResult(true, null) : new ValidationResult(false, message);
		}
	}
}
