/*
 * Checks that a typed directory identifier is a key in the current view's DirectoryMap, and fails
 * with a translated message when it is not.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class ExistedDirectoryIdentifierValidationRule : ValidationRule
	{
		public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			var directoryId = value as string;
			if (String.IsNullOrEmpty(directoryId))
			{
				return new ValidationResult(true, null);
			}
			// Until the lookup maps exist there is nothing to compare against, so the value is
			// accepted rather than blocked.
			if (GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps == null || 
				GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps.DirectoryMap == null)
			{
				return new ValidationResult(true, null);
			}
			return !GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps.DirectoryMap.ContainsKey(directoryId) ? 
				new ValidationResult(false, TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("DontExistsDirectoryInMSI")) : 
				new ValidationResult(true, null);
		}
	}
}
