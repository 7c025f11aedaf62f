/*
 * Decides whether a tree item's inline edit box is shown, and as a side effect sets the visibility
 * of the box and the item's selection border directly. The multi-binding supplies, in order, the
 * isExtended flag, the in-edit flag, the TreeItemBase, the CustomValidationControl and the
 * TreeViewItem. Both flags are parsed from their ToString text. Entering edit hides the border,
 * shows the box, focuses its inner text box and selects all of its text. Leaving edit shows the
 * border again and hides the box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Wpf.Controls;
using Tordadex.MsiEditor.Wpf.Helpers;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class MvcShowTextBoxForEditTreeItem : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Any(value => value == null || value == DependencyProperty.UnsetValue))
            {
                return Visibility.Collapsed;
            }

            bool isExtended, isInEdit;

            TreeItemBase baseItem = values[2] as TreeItemBase;
            CustomValidationControl customTextBox = values[3] as CustomValidationControl;
            TreeViewItem treeViewItem = values[4] as TreeViewItem;

            if (baseItem == null || customTextBox == null || treeViewItem == null || 
                !bool.TryParse(values[0].ToString(), out isExtended) || 
                !bool.TryParse(values[1].ToString(), out isInEdit))
            {
                return Visibility.Collapsed;
            }

            Border border = Helper.FindChild<Border>(treeViewItem, "Selection_Border");

            // Editing ends when isExtended is false, or when the box is already showing but
            // keyboard focus has left the tree item, for example after a click elsewhere. Only
            // this path resets IsInEdit on the item.
            if (!isExtended || (customTextBox.Visibility == Visibility.Visible && !treeViewItem.IsKeyboardFocusWithin))
            {
                EndEditing(baseItem, customTextBox, border);
                return Visibility.Collapsed;
            }

            if (isInEdit)
            {
                border.Visibility = Visibility.Collapsed;
                customTextBox.Visibility = Visibility.Visible;
                customTextBox.tbMain.Focus();
                customTextBox.tbMain.SelectAll();
                return Visibility.Visible;
            }
            
            // Passing null leaves IsInEdit untouched, because the flag is already false on this
            // path.
            EndEditing(null, customTextBox, border);
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        void EndEditing(TreeItemBase baseItem, CustomValidationControl customTextBox, Border border)
        {
            if (baseItem != null)
            {
                baseItem.IsInEdit = false;
            }
            customTextBox.Visibility = Visibility.Collapsed;
            border.Visibility = Visibility.Visible;
        }
    }
}
