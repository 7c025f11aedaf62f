/*
 * Rejects renaming the directory selected in the Files tab tree to a name a sibling already uses.
 * The parent's children are copied, the selected item is removed from the copy, and the rest are
 * searched case-insensitively, skipping system folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Lookup.LookupMaps.Tree;
using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.Controls.ValidationRules
{
	public class ExistedDirectoryTreeItemChildValidationRule : ValidationRule
	{
		public override System.Windows.Controls.ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
		{
			var directoryName = value as string;
			var translatedErrorMessage = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("DirectoryExists");
			ITreeItem curSelectedDirectoryTreeItem = GeneralConfig.MainWindowViewModel.CurrentView.FilesTabViewModel.SelectedDirectoryInTree.CurrentItem;

			// With no selection, or a root item with no parent, there are no siblings to clash
			// with, so any name passes.
			if (directoryName == null || curSelectedDirectoryTreeItem == null || curSelectedDirectoryTreeItem.Parent == null)
			{
				return new ValidationResult(true, null);
			}

			// A copy is made so that the Remove below does not change the tree's own Children
			// collection.
			var parentDirectories = new List<ITreeItem>(curSelectedDirectoryTreeItem.Parent.Children);
			if (!parentDirectories.Any())
			{
				return new ValidationResult(true, null);
			}

			// The selected item is removed so that its current name does not match itself, e.g.
			// renaming 'Bin' to 'bin'.
			parentDirectories.Remove(curSelectedDirectoryTreeItem);
			// Siblings are cast to DirectoryTreeItem so their IsSystemFolder flag can be read. A
			// system folder with the same name never counts as a clash.
			bool neighborDirectoryWithSameNameExist = parentDirectories.Cast<DirectoryTreeItem>().FirstOrDefault(el => String.Equals(el.Name, directoryName, StringComparison.InvariantCultureIgnoreCase) && !el.IsSystemFolder) != null;
			return !neighborDirectoryWithSameNameExist ? new ValidationResult(true, null) : new ValidationResult(false, translatedErrorMessage);
		}
	}
}
