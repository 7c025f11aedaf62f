using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tordadex.MsiEditor.Lookup;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    /// <summary>
    /// A cell of the tables grid as shown or edited: MsiTemplateColumn gives it the cell's
    /// binding, column, table and row. The editors derive from it; used as it is, it binds its
    /// content (a TextBox or a TextBlock, else Value) to the cell, and tells its MsiTextBoxes the
    /// column.
    /// </summary>
    public class CellControl : UserControl
    {
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(CellMode), typeof(CellControl), new PropertyMetadata(CellMode.Display, (d, e) => ((CellControl)d).OnModePropertyChanged()));

        public static readonly DependencyProperty ColumnNameProperty =
            DependencyProperty.Register("ColumnName", typeof(string), typeof(CellControl));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(CellControl));

        private BindingBase binding;

        public CellControl()
        {
            Loaded += (sender, e) =>
                {
                    if (Mode != CellMode.Display)
                    {
                        SetFocus();
                    }
                };
        }

        public CellMode Mode
        {
            get { return (CellMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// The binding of the cell's value, relative to the row view.
        /// </summary>
        public BindingBase Binding
        {
            get
            {
                return binding;
            }

            set
            {
                binding = value;
                SetBindingMode();
            }
        }

        public string ColumnName
        {
            get { return (string)GetValue(ColumnNameProperty); }
            private set { SetValue(ColumnNameProperty, value); }
        }

        /// <summary>
        /// The value an editor holds apart from the cell.
        /// </summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public MsiTable Table { get; set; }

        public MsiRow CellRow { get; set; }

        public ObservableCollection<MaskedAttributeCollectionItem> MaskedAttributes { get; set; }

        /// <summary>
        /// The cell for the binary commands (MsiViewModel.LoadBinaryFromFileCommand, ...).
        /// </summary>
        public CellParameters CellParameters
        {
            get
            {
                return new CellParameters { TableName = Table == null ? null : Table.TableName, RowIndex = CellRow == null ? -1 : CellRow.IndexOf, ColumnName = ColumnName };
            }
        }

        public virtual void SetColumnName(string columnName)
        {
            ColumnName = columnName;
            foreach (var textBox in TextBoxes(this))
            {
                textBox.ColumnName = columnName;
            }
        }

        /// <summary>
        /// Moves the keyboard focus into the editor.
        /// </summary>
        internal void FocusEditor()
        {
            SetFocus();
        }

        protected virtual void SetFocus()
        {
            var textBox = TextBoxes(this).FirstOrDefault();
            if (textBox != null)
            {
                textBox.Focus();
            }
        }

        /// <summary>
        /// Binds Value, and a TextBox or TextBlock content, to the cell; other content binds to
        /// Value itself.
        /// </summary>
        protected virtual void SetBindingMode()
        {
            SetBinding(ValueProperty, Binding);
            if (Content is TextBox)
            {
                ((TextBox)Content).SetBinding(TextBox.TextProperty, Binding);
            }
            else if (Content is TextBlock)
            {
                ((TextBlock)Content).SetBinding(TextBlock.TextProperty, Binding);
            }
        }

        protected virtual void OnModePropertyChanged()
        {
        }

        /// <summary>
        /// The MsiTextBoxes of the editor (an InteliSenseTextBox's too), from the logical tree.
        /// </summary>
        private static IEnumerable<MsiTextBox> TextBoxes(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                if (child is MsiTextBox)
                {
                    yield return (MsiTextBox)child;
                }

                foreach (var textBox in TextBoxes(child))
                {
                    yield return textBox;
                }
            }
        }
    }
}
