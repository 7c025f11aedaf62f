/*
 * Applies the component rule to features. The value fails only when a feature is selected, the
 * value differs from that feature's Name, and FeatureMap already contains it.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class UniqueFeatureIdentifierValidationRule : ValidationRule
	{
		public override System.Windows.Controls.ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			var currentSelectedTreeItem = GeneralConfig.MainWindowViewModel.CurrentView.SelectedItemInFeatureComponentTree;
			var currentFeatureValue = value as string;

			// This equality is ordinal and case-sensitive, so renaming 'Main' to 'MAIN' goes on to
			// the map lookup.
			if (String.IsNullOrEmpty(currentFeatureValue) || currentSelectedTreeItem.TreeItemType != TreeItemType.Feature || string.Equals(currentSelectedTreeItem.Name, currentFeatureValue))
			{
				return new ValidationResult(true, null);
			}

			if (GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps == null || GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps.FeatureMap == null)
			{
				return new ValidationResult(true, null);
			}

			// A hit means another feature already holds the identifier. The message is fixed
			// English text, not translated.
			if (GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps.FeatureMap.ContainsKey(currentFeatureValue))
			{
				return new ValidationResult(false, "The same value is already exists.");
			}

			return new ValidationResult(true, null);
		}
	}
}
