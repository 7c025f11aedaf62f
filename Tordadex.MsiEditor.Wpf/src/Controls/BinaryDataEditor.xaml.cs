/*
 * A grid-cell editor for binary column data that binds its inner text box to the cell's binding
 * and switches between an edit panel and an insert panel as the cell mode changes.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public partial class BinaryDataEditor : CellControl, IComponentConnector
    {
        public BinaryDataEditor()
        {
            InitializeComponent();
        }

        protected override void SetBindingMode()
        {
            base.SetBindingMode();
            // Reuses the control's Binding so the text box shows and edits the same cell value.
            this.tbText.SetBinding(TextBox.TextProperty, Binding);
        }

        protected override void SetFocus()
        {
            base.SetFocus();
        }

        protected override void OnModePropertyChanged()
        {
            base.OnModePropertyChanged();
            // Any mode other than Edit shows the insert panel instead, so exactly one panel is
            // visible.
            if (Mode == CellMode.Edit)
            {
                editPanel.Visibility = System.Windows.Visibility.Visible;
                insertPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                editPanel.Visibility = System.Windows.Visibility.Collapsed;
                insertPanel.Visibility = System.Windows.Visibility.Visible;
            }
        }

        public override void SetColumnName(string columnName)
        {
            base.SetColumnName(columnName);
            // Passes the column name on to the inner text box as well.
            tbText.ColumnName = columnName;
        }
    }
}
