/*
 * Each time its bindings update, decides whether the inline edit box of a directory tree item is
 * shown, and switches the item's selection border and the edit control to match. Showing the
 * editor hides the border named Selection_Border, focuses the text box and selects its text.
 * Ending the edit reverses that and, when focus has left the item, also clears the item's IsInEdit
 * flag.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tordadex.MsiEditor.Wpf.Controls;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.ViewModels.Tree;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class MvcShowTextBoxForEditDirectoryTreeItem : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Converts values to show/hide textbox for editing in directory tree view
        /// </summary>
        /// <param name="values">Array: 0 - boolean IsKeyboardFocusWithin 1 - boolean IsMouseOver 2 - directory UI-item 3 - custom validation control 4 - treevieweditem</param>
        /// <param name="targetType">Visibility</param>
        /// <param name="parameter">null</param>
        /// <param name="culture"></param>
        /// <returns>Visibility of the textbox</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Any(value => value == null || value == DependencyProperty.UnsetValue))
                return Visibility.Collapsed;
            bool isKeyboardFocusWithin;
            bool isMouseOver;
            var directory = values[2] as UIDirectoryTreeItem;
            var customValidationControl = values[3] as CustomValidationControl;
            var treeViewItem = values[4] as TreeViewItem;
            // The two flags are read by parsing their text, so either a bool or a "True"/"False"
            // string works. Any other value, or a wrong type in slots 2 to 4, hides the editor.
            if (directory == null || customValidationControl == null || treeViewItem == null ||
                !bool.TryParse(values[0].ToString(), out isKeyboardFocusWithin) ||
                !bool.TryParse(values[1].ToString(), out isMouseOver))
                return Visibility.Collapsed;

            var border = treeViewItem.FindChild<Border>("Selection_Border");

            // The tree item's live IsKeyboardFocusWithin is checked as well as the bound flag, so
            // an editor that is already visible closes when the item itself no longer holds
            // keyboard focus.
            if (!isKeyboardFocusWithin || (customValidationControl.Visibility == Visibility.Visible && !treeViewItem.IsKeyboardFocusWithin))
            {
                EndEditing(directory, customValidationControl, border);
                return (Visibility.Collapsed);
            }
            // Focus is inside and the editor is not being closed, so hovering opens it.
            if (isMouseOver)
            {
                border.Visibility = Visibility.Collapsed;
                customValidationControl.Visibility = Visibility.Visible;
                customValidationControl.tbMain.Focus();
                customValidationControl.tbMain.SelectAll();
                return (Visibility.Visible);
            }
            else
            {
                // Focus is still inside but the mouse has left. The editor is hidden without
                // clearing IsInEdit, because null is passed for the item.
                EndEditing(null, customValidationControl, border);
                return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Hides the edit control and restores the selection border. IsInEdit is reset only when an
        /// item is given.
        /// </summary>
        private void EndEditing(UIDirectoryTreeItem baseItem, CustomValidationControl customTextBox, Border border)
        {
            if (baseItem != null)
                baseItem.IsInEdit = false;
            customTextBox.Visibility = Visibility.Collapsed;
            border.Visibility = Visibility.Visible;
        }
    }
}
