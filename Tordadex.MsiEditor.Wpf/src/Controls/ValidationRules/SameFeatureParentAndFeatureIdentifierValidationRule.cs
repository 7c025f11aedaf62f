/*
 * Stops a feature from being chosen as its own parent. When the selected item in the
 * feature/component tree is a FeatureTreeItem and the value equals its Name, validation fails with
 * a fixed English message.
 */
using System.Globalization;
using System.Windows.Controls;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class SameFeatureParentAndFeatureIdentifierValidationRule : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			var currentFeatureValue = value as string;
			if (string.IsNullOrEmpty(currentFeatureValue))
			{
				return new ValidationResult(true, null);
			}

			var selectedItemInFeatureComponentTree = GeneralConfig.MainWindowViewModel.CurrentView.SelectedItemInFeatureComponentTree;
			// When any other kind of item is selected, no check is made and the value passes.
			if (selectedItemInFeatureComponentTree is FeatureTreeItem)
			{
				var curFeatureTreeItem = selectedItemInFeatureComponentTree as FeatureTreeItem;
				// The comparison is ordinal and case-sensitive, so the value 'Main' passes against
				// a feature named 'main'.
				if (currentFeatureValue.Equals(curFeatureTreeItem.Name))
				{
					return new ValidationResult(false, "Feature cannot be a parent to itself.");
				}
			}

			return new ValidationResult(true, null);
		}
	}
}
