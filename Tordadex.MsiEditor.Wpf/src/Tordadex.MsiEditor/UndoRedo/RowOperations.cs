namespace Tordadex.MsiEditor.UndoRedo
{
    /// <summary>
    /// Adds a row made by MsiTable.NewRow to its table; undo takes the same row out again.
    /// </summary>
    public class AddRowOperation : BaseUndoRedo
    {
        private MsiRow row;

        public AddRowOperation(MsiRow row)
            : base(OperationType.AddRow, row.Table.TableName)
        {
            this.row = row;
            Description = row.GetDictionaryKey();
        }

        public override void Do()
        {
            row.Table.AddRow(row);
            Refresh(row.Table);
        }

        public override void Undo()
        {
            row.Table.RemoveRow(row);
            Refresh(row.Table);
        }

        internal override void Rebind(MsiTableCollection tables)
        {
            row = FindRow(tables, row);
        }
    }

    /// <summary>
    /// Takes a row out of its table; undo gives the same row back, with its streams.
    /// </summary>
    public class RemoveRowOperation : BaseUndoRedo
    {
        private MsiRow row;

        public RemoveRowOperation(MsiRow row)
            : base(OperationType.RemoveRow, row.Table.TableName)
        {
            this.row = row;
            Description = row.GetDictionaryKey();
        }

        public override void Do()
        {
            row.Table.RemoveRow(row);
            Refresh(row.Table);
        }

        public override void Undo()
        {
            row.Table.AddRow(row);
            Refresh(row.Table);
        }

        internal override void Rebind(MsiTableCollection tables)
        {
            row = FindRow(tables, row);
        }
    }

    /// <summary>
    /// Writes a new value to a cell; undo writes the old one back. A stream cell keeps a copy of
    /// its bytes first, so that undo can write them again.
    /// </summary>
    public class EditCellOperation : BaseUndoRedo
    {
        private readonly MsiColumn column;

        private readonly object oldValue;

        private readonly object newValue;

        private MsiRow row;

        public EditCellOperation(MsiRow row, MsiColumn column, object oldValue, object newValue)
            : base(column.DataType == typeof(MsiBinary) ? OperationType.EditStream : OperationType.EditCell, row.Table.TableName)
        {
            this.row = row;
            this.column = column;
            this.oldValue = oldValue;
            this.newValue = newValue;
            Description = string.Format("{0}.{1}", row.GetDictionaryKey(), column.ColumnName);
        }

        public override void Do()
        {
            if (column.DataType == typeof(MsiBinary) && row.IndexOf >= 0)
            {
                row.Table.Msi.Database.KeepStreams(row.Table, row);
            }

            Write(newValue);
        }

        public override void Undo()
        {
            Write(oldValue);
        }

        internal override void Rebind(MsiTableCollection tables)
        {
            row = FindRow(tables, row);
        }

        private void Write(object value)
        {
            row[column.IndexOf] = value;
            Refresh(row.Table);
        }
    }
}
