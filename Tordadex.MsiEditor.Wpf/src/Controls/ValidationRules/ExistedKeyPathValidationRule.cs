/*
 * Checks a key path once the current view has completely loaded. The value must not be empty, and
 * it must name an entry in the ODBC data source, file or registry lookup map, tried in that order.
 * Otherwise a translated error is returned.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.Configuration;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class ExistedKeyPathValidationRule : ValidationRule
	{
		public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			// While there is no view model or view, or the view is still loading, every value
			// passes, so the check never runs during loading.
			if (value == null
				|| GeneralConfig.MainWindowViewModel == null
				|| GeneralConfig.MainWindowViewModel.CurrentView == null
				|| !GeneralConfig.MainWindowViewModel.CurrentView.CompletelyLoaded)
			{
				return new ValidationResult(true, null);
			}

			var curValue = value.ToString();
			// Unlike most rules here, an empty key path is an error, not a pass.
			if (curValue.Equals(""))
			{
				return new ValidationResult(false, ResxTranslationProvider.TranslateFromResource("KeyPathValidationRule.KeyPathIsEmpty"));
			}

			// A match in any one of the three maps is enough, and the order only decides which
			// lookup runs first.
			if (GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps.OdbcDataSourceMap.ContainsKey(curValue))
			{
				return new ValidationResult(true, null);
			}

			if (GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps.FileMap.ContainsKey(curValue))
			{
				return new ValidationResult(true, null);
			}

			if (GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps.RegistryMap.ContainsKey(curValue))
			{
				return new ValidationResult(true, null);
			}

			return new ValidationResult(false, ResxTranslationProvider.TranslateFromResource("KeyPathValidationRule.KeyPathDoesNotExistInCurMsi"));
		}
	}
}
