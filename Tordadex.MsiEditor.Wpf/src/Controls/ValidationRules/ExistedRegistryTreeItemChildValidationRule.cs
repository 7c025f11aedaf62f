/*
 * Rejects renaming the registry key selected in the current view's tree to a name that a sibling
 * key already has, compared case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class ExistedRegistryTreeItemChildValidationRule : ValidationRule
	{
		public override System.Windows.Controls.ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
		{
			var keyName = value as string;
			var translatedErrorMessage = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("RegistryKeyExists");
			var curSelectedRegistryTreeItem = GeneralConfig.MainWindowViewModel.CurrentView.SelectedRegistryInTree;

			// With no selection, or a key with no parent, there are no siblings, so any name
			// passes.
			if (keyName == null || curSelectedRegistryTreeItem == null || curSelectedRegistryTreeItem.Parent == null)
			{
				return new ValidationResult(true, null);
			}
			
			// The children are copied so that removing the selected key below leaves the tree's
			// own collection unchanged.
			var parentKeys = new List<TreeItemBase>(curSelectedRegistryTreeItem.Parent.Children);
			if (!parentKeys.Any())
			{
				return new ValidationResult(true, null);
			}

			// Removing the selected key stops its own name from counting as a clash, e.g. renaming
			// 'Software' to 'SOFTWARE'.
			parentKeys.Remove(curSelectedRegistryTreeItem);
			// Unlike the directory rule, no sibling is exempt from the comparison.
			bool neightborKeyWithSameNameExist = parentKeys.FirstOrDefault(el => String.Equals(el.Name, keyName, StringComparison.InvariantCultureIgnoreCase)) != null;
			return !neightborKeyWithSameNameExist ? new ValidationResult(true, null) : new ValidationResult(false, translatedErrorMessage);
		}
	}
}
