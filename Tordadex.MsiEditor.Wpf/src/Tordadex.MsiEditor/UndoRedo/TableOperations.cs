namespace Tordadex.MsiEditor.UndoRedo
{
    /// <summary>
    /// Adds a table of the Windows Installer schema (Msi.AddPredefinedTable); undo drops it, and
    /// redo creates the same table again. A table the package has already is left alone.
    /// </summary>
    public class AddPredefinedTableOperation : BaseUndoRedo
    {
        private readonly Msi msi;

        private MsiTable table;

        public AddPredefinedTableOperation(string tableName, Msi msi)
            : base(OperationType.AddTable, tableName)
        {
            this.msi = msi;
            Description = tableName;
        }

        /// <summary>
        /// For a table that is in the package already, e.g. one a transform added.
        /// </summary>
        internal AddPredefinedTableOperation(MsiTable table)
            : this(table.TableName, table.Msi)
        {
            this.table = table;
        }

        public override void Do()
        {
            if (table != null)
            {
                msi.RestoreTable(table);
            }
            else if (msi.Tables[TableName] == null)
            {
                table = msi.AddPredefinedTable(TableName);
            }
        }

        public override void Undo()
        {
            if (table != null)
            {
                msi.DropTable(table);
            }
        }
    }

    /// <summary>
    /// Drops a table with its rows; undo creates it again with the same columns and rows.
    /// </summary>
    public class DropTableOperation : BaseUndoRedo
    {
        private readonly MsiTable table;

        public DropTableOperation(MsiTable table)
            : base(OperationType.AddTable, table.TableName)
        {
            this.table = table;
            Description = table.TableName;
        }

        public override void Do()
        {
            foreach (var row in table.Rows)
            {
                table.Msi.Database.KeepStreams(table, row);
            }

            table.Msi.DropTable(table);
        }

        public override void Undo()
        {
            table.Msi.RestoreTable(table);
        }
    }
}
