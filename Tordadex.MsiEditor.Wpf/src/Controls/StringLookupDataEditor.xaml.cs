/*
 * Edits a grid cell through the editable Lookup combo box: its Text is bound to the cell's
 * Binding, and focus and the column name are passed to the MsiTextBox inside the combo's template.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public partial class StringLookupDataEditor : CellControl {
        #region Fields

        private MsiTextBox _msiTextBox;

        #endregion

        #region ctor

        public StringLookupDataEditor()
        {
            InitializeComponent();

            // Applying the template first makes PART_EditableTextBox findable. The field stays
            // null if that part is missing or is not an MsiTextBox, and the overrides below then
            // skip it.
            this.Lookup.ApplyTemplate();
            this._msiTextBox = Lookup.Template.FindName("PART_EditableTextBox", this.Lookup) as MsiTextBox;
        }

        #endregion

        #region Helpers
        protected override void SetFocus()
        {
            base.SetFocus();

            if (this._msiTextBox != null)
                this._msiTextBox.Focus();
        }

        protected override void SetBindingMode()
        {
            base.SetBindingMode();

            this.Lookup.SetBinding(ComboBox.TextProperty, this.Binding);
        }

        public override void SetColumnName(string columnName)
        {
            base.SetColumnName(columnName);
            if (this._msiTextBox != null)
            {
                this._msiTextBox.ColumnName = columnName;
            }
        } 
        #endregion
    }
}
