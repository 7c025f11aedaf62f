/*
 * Plain data holder grouping a table name, a row index and a column name.
 */
namespace Tordadex.MsiEditor.Wpf.Controls
{
    public class CellParameters
    {
        public string TableName { get; set; }
        public int RowIndex { get; set; }
        public string ColumnName { get; set; }
    }
}
