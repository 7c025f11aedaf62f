/*
 * Two attached properties work as a pair: TreeViewItem holds a reference to the tree item an
 * element belongs to, and the change callback on IsInEdit moves keyboard focus back to that item
 * when editing ends. TreeViewItem must be set before IsInEdit turns false, or the callback finds
 * nothing to focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class FocusSelectedTreeItemOnEndEditAttached
    {
        public static readonly DependencyProperty TreeViewItemProperty =
            DependencyProperty.RegisterAttached("TreeViewItem", typeof(Object), typeof(FocusSelectedTreeItemOnEndEditAttached));

        public static readonly DependencyProperty IsInEditProperty =
            DependencyProperty.RegisterAttached("IsInEdit", typeof(bool), typeof(FocusSelectedTreeItemOnEndEditAttached), new PropertyMetadata(OnIsInEditChanged));

        public static bool GetIsInEdit(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsInEditProperty);
        }

        public static void SetIsInEdit(DependencyObject obj, bool value)
        {
            obj.SetValue(IsInEditProperty, value);
        }

        public static object GetTreeViewItem(DependencyObject obj)
        {
            return (object)obj.GetValue(TreeViewItemProperty);
        }

        public static void SetTreeViewItem(DependencyObject obj, object value)
        {
            obj.SetValue(TreeViewItemProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value really changes, so an old value of true means
        /// IsInEdit has just become false, and the stored item is then focused. A stored value that
        /// is not a TreeViewItem is ignored.
        /// </summary>
        private static void OnIsInEditChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var oldValue = (bool)dependencyPropertyChangedEventArgs.OldValue;
            var treeViewItem = GetTreeViewItem(dependencyObject) as TreeViewItem;
            if (treeViewItem != null)
            {
                if (oldValue == true)
                {
                    treeViewItem.Focus();
                }
            }
        }
    }
}
