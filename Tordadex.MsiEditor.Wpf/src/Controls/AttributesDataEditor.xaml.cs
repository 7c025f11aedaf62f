/*
 * Provides a WPF editor for an integer bitmask: a text box holds the number, and a button opens a
 * context menu listing named flags as checkable items. Clicking the button parses the text into
 * AttributeValue, then rebuilds the flag list from the Msi lookup configuration and checks the
 * items whose bits are set. Checking or unchecking an item adds or subtracts its value and writes
 * the new number back to the text box. The list box lives inside the context menu's template, so
 * the constructor finds it once after forcing that template to apply.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tordadex.MsiEditor.Lookup;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public partial class AttributesDataEditor
    {
        /// <summary>
        /// Looked up from the context menu template in the constructor; it is null if the template
        /// has no element with that name.
        /// </summary>
        private readonly ListBox AttributesListBox;

        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(AttributesDataEditor));

        public static readonly DependencyProperty TableNameProperty = DependencyProperty.Register("TableName", typeof(string), typeof(AttributesDataEditor));

        public static readonly DependencyProperty KeysValuesProperty = DependencyProperty.Register("KeysValues", typeof(string), typeof(AttributesDataEditor));

        /// <summary>
        /// Supplies the lookup configuration and table list that GenerateMaskedAttributes reads.
        /// </summary>
        public static readonly DependencyProperty MsiProperty = DependencyProperty.Register("Msi", typeof(Msi), typeof(AttributesDataEditor));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(AttributesDataEditor));

        /// <summary>
        /// Replaced only when the Msi has a Control table; otherwise it keeps its previous
        /// contents, or null, which PopulateContextMenu skips.
        /// </summary>
        private ObservableCollection<MaskedAttributeCollectionItem> MaskedAttributes { get; set; }

        public int AttributeValue { get; set; }

        public AttributesDataEditor()
        {
            InitializeComponent();
            // ApplyTemplate builds the template now, so FindName can reach the list box before the
            // menu has ever been shown.
            AttributesButton.ContextMenu.ApplyTemplate();
            AttributesListBox = AttributesButton.ContextMenu.Template.FindName("AttributesListBox", AttributesButton.ContextMenu) as ListBox;
        }

        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }

        public string TableName
        {
            get { return (string)GetValue(TableNameProperty); }
            set { SetValue(TableNameProperty, value); }
        }

        public string KeysValues
        {
            get { return (string)GetValue(KeysValuesProperty); }
            set { SetValue(KeysValuesProperty, value); }
        }

        public Msi Msi
        {
            get { return (Msi)GetValue(MsiProperty); }
            set { SetValue(MsiProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        private void AttributesButton_OnClick(object sender, RoutedEventArgs e)
        {
            AttributesButton.ContextMenu.PlacementTarget = AttributesButton;
            AttributesButton.ContextMenu.IsOpen = true;

            int attValue;
            // Text that is not an integer leaves AttributeValue at its previous value.
            if (int.TryParse(AttributesTextBox.Text, out attValue))
                AttributeValue = attValue;

            UpdateListAttributes();
        }

        void MaskedAttributeMenuItemChecked(object sender, RoutedEventArgs e)
        {
            MaskedAttributeMenuItem menuItem = sender as MaskedAttributeMenuItem;
            if (menuItem != null)
            {
                // Plain addition: with AttributeValue 4, checking an item worth 8 gives 12.
                AttributeValue = AttributeValue + menuItem.Value;
                AttributesTextBox.Text = AttributeValue.ToString(CultureInfo.InvariantCulture);
                AttributesTextBox.Focus();
            }
        }

        public void UpdateListAttributes()
        {
            // Handlers are detached before the items are cleared and attached again only after
            // PopulateContextMenu. Setting IsChecked during population therefore raises no Checked
            // event, which would otherwise add each already-set flag to AttributeValue a second
            // time.
            foreach (var attrItem in AttributesListBox.Items)
            {
                var item = attrItem as MaskedAttributeMenuItem;
                if (item != null)
                {
                    item.Unchecked -= MaskedAttributeMenuItemUnchecked;
                    item.Checked -= MaskedAttributeMenuItemChecked;
                }
            }
            AttributesListBox.Items.Clear();
            GenerateMaskedAttributes();
            PopulateContextMenu(MaskedAttributes);
            foreach (var attrItem in AttributesListBox.Items)
            {
                var item = attrItem as MaskedAttributeMenuItem;
                if (item != null)
                {
                    item.Unchecked += MaskedAttributeMenuItemUnchecked;
                    item.Checked += MaskedAttributeMenuItemChecked;
                }
            }
        }

        void MaskedAttributeMenuItemUnchecked(object sender, RoutedEventArgs e)
        {
            MaskedAttributeMenuItem menuItem = sender as MaskedAttributeMenuItem;
            if (menuItem != null)
            {
                // With AttributeValue 12, unchecking an item worth 8 gives 4.
                AttributeValue = AttributeValue - menuItem.Value;
                AttributesTextBox.Text = AttributeValue.ToString(CultureInfo.InvariantCulture);
                AttributesTextBox.Focus();
            }
        }

        private void PopulateContextMenu(IEnumerable<MaskedAttributeCollectionItem> attributes)
        {
            if (attributes != null)
            {
                foreach (MaskedAttributeCollectionItem item in attributes)
                {
                    var menuItem = new MaskedAttributeMenuItem();
                    // Entries without a name become separators between groups.
                    if (item.AttributeName != null)
                    {
                        menuItem.IsCheckable = true;
                        menuItem.Value = item.AttributeValue;
                        menuItem.Description = item.AttributeDescription;
                        // A value of 16 shows as "0x10".
                        menuItem.HexValue = "0x" + item.AttributeValue.ToString("X");
                        menuItem.Header = item.AttributeName;
                        menuItem.OptionGroupType = item.GroupType;
                        menuItem.SetValue(MaskedAttributeMenuItem.OptionGroupNameProperty, item.AttributeGroup);
                        // The initial check state comes from the value parsed when the button was
                        // clicked.
                        menuItem.IsChecked = IsFlagSet(AttributeValue, item.AttributeValue);
                        menuItem.Template = (ControlTemplate)Resources["MaskedAttributeMenuItemTemplate"];
                        AttributesListBox.Items.Add(menuItem);
                    }
                    else
                        AttributesListBox.Items.Add(new Separator());
                }
                AttributesListBox.UpdateLayout();
            }
        }

        /// <summary>
        /// A zero flag counts as set when the value is 0 or positive. A positive value tests bits:
        /// with value 12, flag 4 is set and flag 2 is not. A negative value matches only when both
        /// value and flag are -1.
        /// </summary>
        private bool IsFlagSet(long value, long flagValue)
        {
            if (value == 0 && flagValue == 0)
                return true;
            if (value > 0)
            {
                if (flagValue == 0)
                    return true;
                return ((value & flagValue) == flagValue);
            }
            return (value == -1 && flagValue == -1);
        }

        private void GenerateMaskedAttributes()
        {
            if (Msi != null)
            {
                var lookupConfig = Msi.LookupConfig;

                // Without a Control table there is nothing to build, and MaskedAttributes is left
                // as it was.
                if (!Msi.Tables.Any(x => x.TableName.Equals(Lookup.MsiStandartTables.MsiStandardTables.Control.ToString())))
                    return;

                var controlTable = Msi.Tables[Lookup.MsiStandartTables.MsiStandardTables.Control];
                // The flag groups always come from the Control table's Hotkey field definition.
                var hotkeyfield = lookupConfig[controlTable.TableName, "Hotkey"];
                MaskedAttributes = LookupHelper.GenerateMaskedAttributesCollection(hotkeyfield.AttributeGroups);
            }
        }

        /// <summary>
        /// Clicking shows the button's tooltip at once instead of waiting for hover.
        /// </summary>
        private void InfoButton_OnClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var toolTip = button.ToolTip as ToolTip;
                if (toolTip != null)
                {
                    toolTip.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// The tooltip opened by a click is closed when the pointer leaves the button.
        /// </summary>
        private void InfoButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var toolTip = button.ToolTip as ToolTip;
                if ((toolTip != null) && (toolTip.IsOpen))
                {
                    toolTip.IsOpen = false;
                }
            }
        }
    }
}
