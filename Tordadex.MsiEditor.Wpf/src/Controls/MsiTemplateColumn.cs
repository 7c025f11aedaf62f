using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Wpf.Controls.DataEditors;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    /// <summary>
    /// A column of the tables grid. Its templates hold CellControl editors (or a bare text box or
    /// text block), which get the cell's binding (DataPath, one way: the editors write the row
    /// through undoable operations), the column name, the table and the row.
    /// </summary>
    public class MsiTemplateColumn : DataGridTemplateColumn
    {
        private static readonly IValueConverter NumberDisplay = new NumberDisplayConverter();

        public MsiTemplateColumn()
        {
            NumericMode = NumericMode.Decimal;
        }

        /// <summary>
        /// The cell's path on the row view, e.g. "[Feature].Value".
        /// </summary>
        public string DataPath { get; set; }

        public Type Type { get; set; }

        public int Size { get; set; }

        public bool IsGuid { get; set; }

        public bool IsKeyColumn { get; set; }

        public bool IsRequired { get; set; }

        public MsiTable Table { get; set; }

        public ObservableCollection<MaskedAttributeCollectionItem> MaskedAttributeCollection { get; set; }

        /// <summary>
        /// How the numbers of the column are shown (the column filter's "Show hexadecimal").
        /// </summary>
        public NumericMode NumericMode { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return Prepare(CellTemplate, dataItem, CellMode.Display) ?? base.GenerateElement(cell, dataItem);
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return Prepare(CellEditingTemplate ?? CellTemplate, dataItem, CellMode.Edit) ?? base.GenerateEditingElement(cell, dataItem);
        }

        protected override object PrepareCellForEdit(FrameworkElement editingElement, RoutedEventArgs editingEventArgs)
        {
            var cell = editingElement as CellControl;
            if (cell != null)
            {
                var numeric = cell.Content as MsiNumericTextBox;
                if (numeric != null && NumericMode == NumericMode.Hex)
                {
                    // Hex mode first, so the hex text is not checked as a decimal.
                    numeric.CurrentMode = NumericMode.Hex;
                    numeric.SwitchToHex();
                }

                cell.FocusEditor();
            }

            return base.PrepareCellForEdit(editingElement, editingEventArgs);
        }

        /// <summary>
        /// Writes what the editor's text boxes hold to the row.
        /// </summary>
        protected override bool CommitCellEdit(FrameworkElement editingElement)
        {
            foreach (var textBox in TextBoxes(editingElement))
            {
                textBox.CommitToRow();
            }

            return base.CommitCellEdit(editingElement);
        }

        private static IEnumerable<MsiTextBox> TextBoxes(DependencyObject parent)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is MsiTextBox)
                {
                    yield return (MsiTextBox)child;
                }
                else
                {
                    foreach (var textBox in TextBoxes(child))
                    {
                        yield return textBox;
                    }
                }
            }
        }

        private FrameworkElement Prepare(DataTemplate template, object dataItem, CellMode mode)
        {
            var element = template == null || DataPath == null ? null : template.LoadContent() as FrameworkElement;
            if (element == null)
            {
                return null;
            }

            var rowView = dataItem as MsiRowView;
            element.DataContext = dataItem;
            var binding = new Binding(DataPath) { Mode = BindingMode.OneWay };
            if (mode == CellMode.Display && NumericMode == NumericMode.Hex)
            {
                binding.Converter = NumberDisplay;
            }

            var cellControl = element as CellControl;
            if (cellControl != null)
            {
                cellControl.Mode = mode;
                cellControl.Table = Table;
                cellControl.CellRow = rowView == null ? null : rowView.Row;
                cellControl.MaskedAttributes = MaskedAttributeCollection;
                cellControl.Binding = binding;
                cellControl.SetColumnName((string)Header);
                var numeric = cellControl.Content as MsiNumericTextBox;
                if (numeric != null)
                {
                    numeric.Type = Type;
                }
            }
            else if (element is TextBlock)
            {
                ((TextBlock)element).SetBinding(TextBlock.TextProperty, binding);
            }

            return element;
        }

        /// <summary>
        /// Shows a number as hexadecimal, e.g. 256 as "0x100".
        /// </summary>
        private class NumberDisplayConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is short || value is int ? "0x" + System.Convert.ToInt32(value).ToString("X", CultureInfo.InvariantCulture) : value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// A row of the tables grid; its style follows the row's state (RowStyleConverter).
    /// </summary>
    public class MsiDataGridRow : DataGridRow
    {
    }

    /// <summary>
    /// Hosts a cell editor outside the grid.
    /// </summary>
    public class MsiContentControl : ContentControl
    {
    }
}
