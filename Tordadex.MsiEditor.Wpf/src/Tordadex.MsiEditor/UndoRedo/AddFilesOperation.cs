using System;
using System.Collections.Generic;
using System.Linq;

namespace Tordadex.MsiEditor.UndoRedo
{
    /// <summary>
    /// The import of files (BuildOperations) as one entry of the history: the tables it needs,
    /// then its rows, then the cells it changes; undo takes them back in reverse order.
    /// </summary>
    public class AddFilesOperation : GroupOperation
    {
        private readonly Msi msi;

        private readonly int rowCount;

        public AddFilesOperation(List<BaseUndoRedo> editCellOperations, List<BaseUndoRedo> addTablesOperations, List<MsiRow> newRows, Msi msi)
            : base(
                addTablesOperations.Concat(newRows.Select(row => (BaseUndoRedo)new AddRowOperation(row))).Concat(editCellOperations),
                msi,
                "Add files. Suboperations:",
                "File",
                newRows.Select(row => string.Format("Add {0} row '{1}'", row.Table.TableName, row.GetDictionaryKey())))
        {
            this.msi = msi;
            rowCount = newRows.Count;
        }

        /// <summary>
        /// Tells what the operation is doing, e.g. for a progress window.
        /// </summary>
        public event EventHandler<string> UpdateInformation;

        public override void Do()
        {
            var handler = UpdateInformation;
            if (handler != null)
            {
                handler(this, string.Format("Adding {0} rows to the package...", rowCount));
            }

            base.Do();
        }

        /// <summary>
        /// Shows what was added in the status of the package.
        /// </summary>
        public void View()
        {
            msi.SetStatus(string.Format("{0} rows added.", rowCount));
        }
    }
}
