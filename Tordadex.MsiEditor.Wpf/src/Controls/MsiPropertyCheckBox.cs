/*
 * Check box tied to one row of an Msi's "Property" table: it is checked when that row's Value cell
 * has non-empty text, and clicking it writes "1" or an empty string back to the cell. Setting Msi
 * subscribes to that Msi's MsiChanged event, and setting either Msi or PropertyName queues a
 * re-read of the cell. Later change notifications re-read the cell only for schema updates or for
 * Property-table rows whose key equals PropertyName.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.Helpers;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public class MsiPropertyCheckBox : CheckBox
    {
        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register("PropertyName", typeof(String), typeof(MsiPropertyCheckBox), new PropertyMetadata(PropertyChangedCallback));
        public static readonly DependencyProperty MsiProperty = DependencyProperty.Register("Msi", typeof(Msi), typeof(MsiPropertyCheckBox), new PropertyMetadata(null, PropertyChangedCallback));

        public Msi Msi
        {
            get { return (Msi)GetValue(MsiProperty); }
            set { SetValue(MsiProperty, value); }
        }

        public String PropertyName
        {
            get { return (String)GetValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
        }

        public MsiPropertyCheckBox()
        {
            // CheckBoxStyle is applied only when a ResourceDictionaryGen dictionary containing
            // that key is found; otherwise the default style stays.
            var resourceDicitionary = TryFindResource("ResourceDictionaryGen") as ResourceDictionary;
            if (resourceDicitionary == null)
            {
                return;
            }
            if (resourceDicitionary.Contains("CheckBoxStyle"))
            {
                Style = resourceDicitionary["CheckBoxStyle"] as Style;
            }
        }

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var checkBox = dependencyObject as MsiPropertyCheckBox;
            if (checkBox == null)
            {
                return;
            }

            if (dependencyPropertyChangedEventArgs.Property.Name == "Msi")
            {
                checkBox.SubscribeToTableChange();
            }

            // Passes SchemaUpdated so ChangeIsSelected reads the cell instead of taking the
            // deleted-row shortcut.
            DispatcherHelper.CheckBeginInvokeOnUI(() => 
                checkBox.ChangeIsSelected(MsiChangeType.SchemaUpdated));
        }

        private void ChangeIsSelected(MsiChangeType changeType)
        {
            // A deleted row unchecks the box without reading the cell. Otherwise any non-empty
            // text counts as checked, so "0" checks it as well.
            if (changeType == MsiChangeType.RowDeleted)
            {
                IsChecked = false;
                return;
            }

            string text = Helper.GetCellText(Msi, "Property", PropertyName, "Value");
            IsChecked = !String.IsNullOrEmpty(text);
        }

        private void SubscribeToTableChange()
        {
            if (Msi != null)
                Msi.MsiChanged += OnMsiChanged;
        }

        private void OnMsiChanged(MsiTable table, MsiRow row, MsiColumn column, MsiChangeType changeType)
        {
            if (changeType == MsiChangeType.SchemaUpdated)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    ChangeIsSelected(changeType));

                return;
            }

            if (table == null || row == null)
            {
                return;
            }

            // The key is read before queuing; the table name and PropertyName are compared only
            // when the queued action runs.
            var key = row.GetDictionaryKey();
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (table.TableName == "Property" && this.PropertyName == key)
                {
                    ChangeIsSelected(changeType);
                }
            });
        }


        protected override void OnClick()
        {
            base.OnClick();
            if (Msi == null || String.IsNullOrEmpty(PropertyName))
            {
                return;
            }
            // base.OnClick has already toggled IsChecked. Because && binds tighter than ??, the
            // condition reads as IsChecked ?? false, so a checked box writes "1" and an unchecked
            // or indeterminate one writes an empty string.
            Helper.SetCellText(Msi, "Property", PropertyName, "Value", IsChecked ?? false && IsChecked.HasValue ? "1" : String.Empty, true);
        }
    }
}
