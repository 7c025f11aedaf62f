/*
 * Checks that a feature identifier is a key in the current view's FeatureMap. Empty input passes,
 * and so does any input while the lookup maps are missing. An unknown identifier fails with a
 * translated message.
 */
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class ExistedFeatureIdentifierValidationRule : ValidationRule
	{
		public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			string featureId = value as string;
			if (string.IsNullOrEmpty(featureId))
			{
				return new ValidationResult(true, null);
			}
			// Until the maps exist nothing can be checked, so the value is accepted.
			if (GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps == null || GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps.FeatureMap == null)
			{
				return new ValidationResult(true, null);
			}
			return !GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps.FeatureMap.ContainsKey(featureId) ? new ValidationResult(false, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("DontExistsFeatureInMSI")) : new ValidationResult(true, null);
		}
	}
}
