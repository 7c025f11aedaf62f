/*
 * Edits a grid cell through the editable SpecialLookup combo box: its Text is bound to the cell's
 * Binding, and focus and the column name go to the MsiTextBox in the combo's template.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public partial class StringSpecialLookupDataEditor : CellControl {
        #region Fields

        private MsiTextBox _msiTextBox;

        #endregion

        #region ctor

        public StringSpecialLookupDataEditor()
        {
            InitializeComponent();

            // The template is applied in the constructor so the named part exists. If the part is
            // absent or is not an MsiTextBox, the field is null and focus and the column name are
            // not forwarded.
            this.SpecialLookup.ApplyTemplate();
            this._msiTextBox = SpecialLookup.Template.FindName("PART_EditableTextBox", this.SpecialLookup) as MsiTextBox;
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

            this.SpecialLookup.SetBinding(ComboBox.TextProperty, this.Binding);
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
