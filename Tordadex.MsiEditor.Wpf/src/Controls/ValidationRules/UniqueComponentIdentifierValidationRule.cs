/*
 * Rejects a component identifier that is already a key in the current view's ComponentMap. The
 * check applies only while a component is selected in the feature/component tree and the value
 * differs from that component's own name.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class UniqueComponentIdentifierValidationRule : ValidationRule
	{
		public override System.Windows.Controls.ValidationResult Validate(Object value, CultureInfo cultureInfo)
		{
			var currentSelectedTreeItem = GeneralConfig.MainWindowViewModel.CurrentView.SelectedItemInFeatureComponentTree;
			var currentComponentValue = value as string;

			// Keeping the selected component's current name passes, so an unchanged identifier is
			// not reported as a duplicate of itself. When another item type is selected, the check
			// is skipped.
			if (string.IsNullOrEmpty(currentComponentValue) || currentSelectedTreeItem.TreeItemType != TreeItemType.Component || String.Equals(currentSelectedTreeItem.Name, currentComponentValue))
			{
				return new ValidationResult(true, null);
			}
			
			// With no maps loaded there is nothing to compare against, so the value passes.
			if (GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps == null || GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps.ComponentMap == null)
			{
				return new ValidationResult(true, null);
			}

			if (GeneralConfig.MainWindowViewModel.CurrentView.LookupMaps.ComponentMap.ContainsKey(currentComponentValue))
			{
				return new ValidationResult(false, "The same value is already exists.");
			}

			return new ValidationResult(true, null);
		}
	}
}
