using System.Linq;
using Tordadex.MsiEditor.Schema;
using Tordadex.MsiEditor.UndoRedo;

namespace Tordadex.MsiEditor
{
    public partial class Msi
    {
        private UndoRedoHistory undoRedoHistory;

        /// <summary>
        /// The operations done on the package, to move back and forth through.
        /// </summary>
        public UndoRedoHistory UndoRedoHistory
        {
            get { return undoRedoHistory ?? (undoRedoHistory = new UndoRedoHistory(this)); }
        }

        /// <summary>
        /// Creates a dropped table again, with its columns and the rows it held.
        /// </summary>
        internal void RestoreTable(MsiTable table)
        {
            var columns = table.Columns.Select(column => new ColumnBase(column.ColumnName, IdtType(column), column.IsKeyColumn));
            Database.Execute(new TableBase(table.TableName, 0, columns).GetCreateSql(), new object[0]);
            foreach (var row in table.Rows)
            {
                Database.Insert(table, row.Values);
            }

            tableList.Add(table);
            OnSchemaChanged(table, TableListChangeType.Added);
        }

        /// <summary>
        /// The column's IDT type, e.g. "s72", "I2", "v0" (upper case allows null).
        /// </summary>
        private static string IdtType(MsiColumn column)
        {
            string type = column.DataType == typeof(short) ? "i2"
                        : column.DataType == typeof(int) ? "i4"
                        : column.DataType == typeof(MsiBinary) ? "v0"
                        : "s" + column.ColumnInfo.Size;
            return column.ColumnInfo.IsRequired ? type : type.ToUpperInvariant();
        }
    }

    public partial class MsiTable
    {
        public UndoRedoHistory UndoRedoHistory
        {
            get { return Msi.UndoRedoHistory; }
        }
    }
}
