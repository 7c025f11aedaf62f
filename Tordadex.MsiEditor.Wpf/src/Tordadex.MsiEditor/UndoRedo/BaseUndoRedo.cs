using System.Collections.Generic;

namespace Tordadex.MsiEditor.UndoRedo
{
    /// <summary>
    /// An edit of the package that can be done, undone and done again. Callers record it with
    /// Msi.UndoRedoHistory.Do and run it with Do; the history undoes and redoes it when the user
    /// moves through the history.
    /// </summary>
    public abstract class BaseUndoRedo
    {
        protected BaseUndoRedo(OperationType operationType, string tableName)
        {
            OperationType = operationType;
            TableName = tableName;
        }

        public OperationType OperationType { get; protected set; }

        public string TableName { get; protected set; }

        /// <summary>
        /// What the operation does, as the history shows it.
        /// </summary>
        public string Description { get; protected set; }

        /// <summary>
        /// Set by callers that run Do on a worker thread (Helper.AsyncBusyAction); the views that
        /// listen to the model bring their updates to the UI thread themselves.
        /// </summary>
        public bool RunFromSeparateThread { get; set; }

        /// <summary>
        /// Set when a group runs the operation: the group asks the views of its tables to show
        /// them again once, after all its operations.
        /// </summary>
        internal bool IsInGroup { get; set; }

        /// <summary>
        /// Names of the tables the operation changes.
        /// </summary>
        internal virtual IEnumerable<string> TableNames
        {
            get { yield return TableName; }
        }

        public abstract void Do();

        public abstract void Undo();

        /// <summary>
        /// Points the operation at the rows of the tables as they were read again
        /// (Msi.NeedReloadMsi, a transform): a row that stood in its table is replaced by the row
        /// of the same keys.
        /// </summary>
        internal virtual void Rebind(MsiTableCollection tables)
        {
        }

        internal static MsiRow FindRow(MsiTableCollection tables, MsiRow row)
        {
            if (row.RowState == MsiRowState.New || row.RowState == MsiRowState.Delete || row.IndexOf >= 0)
            {
                return row;
            }

            var table = tables[row.Table.TableName];
            return (table == null ? null : table.Rows.GetByKeys(row.Keys)) ?? row;
        }

        /// <summary>
        /// Asks the views of the table to show its rows again, unless a group does it.
        /// </summary>
        protected void Refresh(MsiTable table)
        {
            if (!IsInGroup && table != null)
            {
                table.UpdateLayout();
            }
        }
    }

    /// <summary>
    /// Kind of an operation, for the icon of the history (Converters.MsgTypeToIcon).
    /// </summary>
    public enum OperationType
    {
        AddRow,
        AddRows,
        AddTable,
        EditCell,
        EditStream,
        RemoveRow,
        ReplaceMsiFile,
        TransformOperation
    }

    /// <summary>
    /// An entry of the history list; the entry without an operation (IsNullOperation) stands
    /// for the package before the first operation.
    /// </summary>
    public class OperationInfo
    {
        public OperationInfo(BaseUndoRedo operation)
        {
            Operation = operation;
        }

        public BaseUndoRedo Operation { get; private set; }

        public string TableName { get; set; }

        public bool IsNullOperation { get; set; }
    }
}
