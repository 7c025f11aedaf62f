namespace Tordadex.MsiEditor.Wpf.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Tordadex.MsiEditor.Lookup;

    /// <summary>
    /// Interaction logic for MaskedAttributesDataEditor.xaml
    /// </summary>
    public partial class MaskedAttributesDataEditor : CellControl
    {
        /// <summary>
        /// Integer valued attribute.
        /// </summary>
        private int attributeValue;


        /// <summary>
        /// ListBox control with MaskedAttributeMenuItemContainer items.
        /// </summary>
        private ListBox AttributesListBox;

        /// <summary>
        /// Is Enter or multiple item was checked in context menu.
        /// No Validation occur when Enter in context menu, because the Enter client to add new item.
        /// </summary>
        private bool isEnterInContextMenu;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaskedAttributesDataEditor" /> class.
        /// </summary>
        public MaskedAttributesDataEditor()
        {
            // The attribute list box lives inside the context menu's template, and that menu is
            // not in the visual tree until it opens.
            this.InitializeComponent();

            // The template must be applied before FindName can resolve the list box; otherwise
            // AttributesListBox stays null and populating the list throws.
            this.AttributesButton.ContextMenu.ApplyTemplate();
            this.AttributesListBox = this.AttributesButton.ContextMenu.Template.FindName("AttributesListBox",
                                                                      this.AttributesButton.ContextMenu) as ListBox;
        }

        /// <summary>
        /// Gets or sets integer valued attribute.
        /// </summary>
        public int AttributeValue
        {
            get
            {
                return this.attributeValue;
            }

            set
            {
                this.attributeValue = value;
            }
        }

        /// <summary>
        /// AttributesButtonClick method handles the event generated when the user clicks on the button .
        /// </summary>
        /// <param name="sender">The object sender.</param>
        /// <param name="e">The RoutedEventArgs event args value.</param>
        private void AttributesButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting the placement target and opening the menu here lets a left click on the
            // button show the list under it, not only a right click.
            this.AttributesButton.ContextMenu.PlacementTarget = this.AttributesButton;
            this.AttributesButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Initialize MenuContext items.
        /// </summary>
        /// <param name="attributes">The IEnumerable of MaskedAttributeCollectionItem value.</param>
        private void PopulateContextMenu(IEnumerable<MaskedAttributeCollectionItem> attributes)
        {
            if (attributes != null)
            {
                MaskedAttributeMenuItem mainItem;
                foreach (var item in attributes)
                {
                    // An entry with a null AttributeName becomes a Separator, so the source
                    // collection can divide the list into sections.
                    mainItem = new MaskedAttributeMenuItem();
                    if (item.AttributeName != null)
                    {
                        mainItem.IsCheckable = true;
                        mainItem.Value = item.AttributeValue;
                        mainItem.Description = item.AttributeDescription;
                        // Shown as uppercase hex with a prefix, e.g. 256 gives "0x100".
                        mainItem.HexValue = "0x" + item.AttributeValue.ToString("X");
                        mainItem.Header = item.AttributeName;
                        mainItem.OptionGroupType = item.GroupType;
                        mainItem.SetValue(MaskedAttributeMenuItem.OptionGroupNameProperty, item.AttributeGroup);

                        // The initial check state is set before the Checked and Unchecked handlers
                        // are attached in SetBindingMode, so building the list never changes
                        // AttributeValue.
                        mainItem.IsChecked = this.IsFlagSet(this.AttributeValue, item.AttributeValue);
                        mainItem.Template = (ControlTemplate)this.Resources["MaskedAttributeMenuItemTemplate"];

                        this.AttributesListBox.Items.Add(mainItem);
                    }
                    else
                    {
                        this.AttributesListBox.Items.Add(new Separator());
                    }
                }
            }
        }

        /// <summary>
        /// Initialize MenuControlUiContext items.
        /// </summary>
        /// <param name="attributes">The IEnumerable of MaskedAttributeCollectionItem value.</param>
        /// <param name="cellRow">The MsiRow value.</param>
        private void PopulateControlContextMenu(IEnumerable<MaskedAttributeCollectionItem> attributes, MsiRow cellRow)
        {
            // The row's Type column decides which attribute groups apply to this control row.
            var cellControlType = cellRow["Type"].ToString();

            this.GenerateMaskedAttributeMenuItems(attributes, cellControlType);
        }

        /// <summary>
        /// Populate masked attribute list items.
        /// </summary>
        /// <param name="attributes">Masked attributes collection.</param>
        /// <param name="dependencyControlName">The dependency control name.</param>
        private void GenerateMaskedAttributeMenuItems(IEnumerable<MaskedAttributeCollectionItem> attributes, string dependencyControlName)
        {
            MaskedAttributeMenuItem mainItem;
            foreach (var item in attributes)
            {
                // A substring test, so a group that names several control types matches each of
                // them. Entries in the "AllControls" group are always kept.
                if ((item.AttributeGroup != null && item.AttributeGroup.Contains(dependencyControlName)) ||
                    (item.AttributeGroup == "AllControls"))
                {
                    mainItem = new MaskedAttributeMenuItem();
                    if (item.AttributeName != null)
                    {
                        mainItem.IsCheckable = true;
                        mainItem.Value = item.AttributeValue;
                        mainItem.Description = item.AttributeDescription;
                        mainItem.HexValue = "0x" + item.AttributeValue.ToString("X");
                        mainItem.Header = item.AttributeName;
                        mainItem.OptionGroupType = item.GroupType;
                        mainItem.SetValue(MaskedAttributeMenuItem.OptionGroupNameProperty, item.AttributeGroup);

                        mainItem.IsChecked = this.IsFlagSet(this.AttributeValue, item.AttributeValue);
                        mainItem.Template = (ControlTemplate)this.Resources["MaskedAttributeMenuItemTemplate"];

                        this.AttributesListBox.Items.Add(mainItem);
                    }
                    else
                    {
                        this.AttributesListBox.Items.Add(new Separator());
                    }
                }
            }
        }

        /// <summary>
        /// MSI masked attribute menu item checked.
        /// </summary>
        /// <param name="sender">Menu item.</param>
        /// <param name="e">A System.Windows.RoutedEventArgs event args value.</param>
        private void MaskedAttributeMenuItemChecked(object sender, RoutedEventArgs e)
        {
            var mamenuItem = sender as MaskedAttributeMenuItem;
            if (mamenuItem != null)
            {
                // Adds rather than ORs, so this relies on Checked firing only on a real
                // unchecked-to-checked change. For example, 0 with 0x4 and then 0x10 checked gives
                // 20. A flag whose value is 0 adds nothing.
                AttributeValue += mamenuItem.Value;
                this.AttributesTextBox.Text = AttributeValue.ToString(CultureInfo.InvariantCulture);
                // From here on, the lost-focus handler no longer copies the text box into Value.
                this.isEnterInContextMenu = true;
            }
        }

        /// <summary>
        /// MSI masked attribute menu item unchecked.
        /// </summary>
        /// <param name="sender">Menu item.</param>
        /// <param name="e">A System.Windows.RoutedEventArgs event args value.</param>
        private void MaskedAttributeMenuItemUnchecked(object sender, RoutedEventArgs e)
        {
            var mamenuItem = sender as MaskedAttributeMenuItem;
            if (mamenuItem != null)
            {
                // Reverses the add made when the item was checked. For example, 20 with 0x4
                // unchecked gives 16.
                AttributeValue -= mamenuItem.Value;
                this.AttributesTextBox.Text = AttributeValue.ToString(CultureInfo.InvariantCulture);
                this.isEnterInContextMenu = true;
            }
        }

        /// <summary>
        /// Checks the checkbox: special for checked AttributeValue zero and AttributeValue with -1 value.
        /// </summary>
        /// <param name="value">The value of AttributesTextBox text property.</param>
        /// <param name="flagValue">The value of mamenuItem value property.</param>
        /// <returns>True if checked.</returns>
        private bool IsFlagSet(long value, long flagValue)
        {
            // A zero flag counts as set when the value is 0 or positive. With a positive value, a
            // nonzero flag is set only if all its bits are present: 5 with 4 is true, 5 with 6 is
            // false.
            if (value == 0 &&
                flagValue == 0)
            {
                return true;
            }

            if (value > 0)
            {
                if (flagValue == 0)
                {
                    return true;
                }

                return (value & flagValue) == flagValue;
            }

            // For negative values, only -1 against a -1 flag matches, so any other negative value
            // leaves every item unchecked.
            return value == -1 &&
                   flagValue == -1;
        }

        /// <summary>
        /// Event LostFocus.
        /// </summary>
        /// <param name="sender">The object sender.</param>
        /// <param name="e">A System.Windows.RoutedEventArgs event args value.</param>
        private void CellControlLostFocus(object sender, RoutedEventArgs e)
        {
            // Marks the event handled so LostFocus does not bubble further to the parent elements.
            e.Handled = true;

            if (!this.isEnterInContextMenu)
            {
                this.Value = this.AttributesTextBox.Text;
            }
        }

        /// <summary>
        /// Sets the BindingMode of the mask attribute data editor .
        /// </summary>
        protected override void SetBindingMode()
        {
            base.SetBindingMode();

            // The binding is applied before parsing, so the parse below reads the cell's current
            // text.
            this.AttributesTextBox.SetBinding(TextBox.TextProperty, this.Binding);

            // Empty or non-numeric text leaves attributeValue at 0, so zero-valued flags show as
            // checked.
            int.TryParse(this.AttributesTextBox.Text, out this.attributeValue);
            this.FillAttributesList();
        }

        /// <summary>
        /// A number typed since the list was built gets its check marks before the list shows, so
        /// checking an item adds to that number.
        /// </summary>
        private void AttributesContextMenuOpened(object sender, RoutedEventArgs e)
        {
            int typedValue;
            if (int.TryParse(this.AttributesTextBox.Text, out typedValue) && typedValue != this.AttributeValue)
            {
                this.AttributeValue = typedValue;
                this.AttributesListBox.Items.Clear();
                this.FillAttributesList();
            }
        }

        /// <summary>
        /// Fills the list with the attributes, checked as AttributeValue has them.
        /// </summary>
        private void FillAttributesList()
        {
            // Rows of the Control table get a list filtered by their Type. Every other table gets
            // the full attribute list.
            if (this.Table != null &&
                this.Table.TableName == "Control" &&
                this.CellRow != null)
            {
                this.PopulateControlContextMenu(this.MaskedAttributes, this.CellRow);
            }
            else
            {
                this.PopulateContextMenu(this.MaskedAttributes);
            }

            // Handlers are attached only after every IsChecked has been set, so the initial state
            // is not counted into AttributeValue.
            foreach (var item in this.AttributesListBox.Items)
            {
                var menuItem = item as MaskedAttributeMenuItem;
                if (menuItem != null)
                {
                    menuItem.Unchecked += this.MaskedAttributeMenuItemUnchecked;
                    menuItem.Checked += this.MaskedAttributeMenuItemChecked;
                }
            }
        }

        /// <summary>
        /// Sets the focus on maskAttribute edit control.
        /// </summary>
        protected override void SetFocus()
        {
            this.AttributesTextBox.Focus();
        }

        /// <summary>
        /// Sets the private column name of the mask attribute data.
        /// </summary>
        /// <param name="columnName">The name of column.</param>
        public override void SetColumnName(string columnName)
        {
            base.SetColumnName(columnName);
            // The inner text box needs the column name as well as this control.
            this.AttributesTextBox.ColumnName = columnName;
        }

        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                // The tooltip opens on click here, without waiting for hover, and closes again in
                // InfoButton_MouseLeave.
                var toolTip = button.ToolTip as ToolTip;
                if (toolTip != null)
                {
                    toolTip.IsOpen = true;
                }
            }
        }

        private void InfoButton_MouseLeave(object sender, MouseEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
            {
                var toolTip = button.ToolTip as ToolTip;
                if (toolTip != null &&
                    toolTip.IsOpen)
                {
                    toolTip.IsOpen = false;
                }
            }
        }
    }
}
