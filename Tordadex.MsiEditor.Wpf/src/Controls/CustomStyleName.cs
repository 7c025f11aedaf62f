/*
 * Names the styles for cells, rows, tables and the selected data grid cell, one per state such as
 * selected, modified, error or warning.
 */
namespace Tordadex.MsiEditor.Wpf.Controls
{
    public enum CustomStyleName
    {
        CellStyle,
        CellSelectedStyle,
        CellErrorStyle,
        CellWarningStyle,
        CellSoftValStyle,
        CellModifiedStyle,
        RowAddedStyle,
        RowDeletedStyle,
        RowSelectedStyle,
        TableAddedStyle,
        TableDeletedStyle,
        TableModifiedStyle,
        TableErrorStyle,
        TableWarningStyle,
        TableSelectedStyle,
        TableEmptyStyle,
        DataGridCellSelectedStyle
    }
}
