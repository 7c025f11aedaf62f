/*
 * Groups styles by what they apply to: cell, row or table.
 */
namespace Tordadex.MsiEditor.Wpf.Controls
{
    public enum CustomStyleType
    {
        CellStyleType,
        RowStyleType,
        TableStyleType
    }
}
