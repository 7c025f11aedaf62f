using System;

namespace Tordadex.MsiEditor
{
    public delegate void TableListChangedEventHandler(object sender, TableListChangedEventArgs e);

    /// <summary>
    /// Tells which table of the list changed, and how; row and column are null when the change is
    /// not about one of them.
    /// </summary>
    public class TableListChangedEventArgs : EventArgs
    {
        public TableListChangedEventArgs(MsiTable table, MsiRow row, string columnName, TableListChangeType changeType)
        {
            Table = table;
            Row = row;
            ColumnName = columnName;
            ChangeType = changeType;
        }

        public MsiTable Table { get; private set; }

        public MsiRow Row { get; private set; }

        public string ColumnName { get; private set; }

        public TableListChangeType ChangeType { get; private set; }
    }
}
