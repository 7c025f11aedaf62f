using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Tordadex.MsiEditor.UndoRedo
{
    /// <summary>
    /// Applies a transform (.mst) to the package. The first Do applies the file and keeps what it
    /// changed as Operations (tables added and dropped, rows added and removed, cells changed);
    /// undo and redo run those. Stream cells count as unchanged, as in Msi.ApplyTransform.
    /// </summary>
    public class TransformOperation : BaseUndoRedo
    {
        /// <summary>
        /// The package whose tables the transform changes; the recorded operations replay against
        /// it.
        /// </summary>
        private readonly Msi msi;

        public TransformOperation(Msi msi, string fileName)
            : base(OperationType.TransformOperation, Path.GetFileName(fileName))
        {
            this.msi = msi;
            FileName = fileName;
            Description = fileName;
        }

        public string FileName { get; private set; }

        /// <summary>
        /// What the transform changed; null before the first Do.
        /// </summary>
        public List<BaseUndoRedo> Operations { get; private set; }

        internal override IEnumerable<string> TableNames
        {
            // Empty until the first Do, because no operations have been recorded yet.
            get { return Operations == null ? Enumerable.Empty<string>() : Operations.SelectMany(operation => operation.TableNames); }
        }

        public override void Do()
        {
            // Redo replays the recorded operations and does not read the transform file again.
            if (Operations != null)
            {
                Operations.ForEach(operation => operation.Do());
                Refresh();
                return;
            }

            // Rows of every non-system table before the transform, keyed by the table object, so a
            // table that survives the transform is found by reference.
            var before = msi.Tables.Where(table => !table.IsSystem).ToDictionary(table => table, table => table.Rows.ToList());
            // Streams of rows in tables with a binary column are kept before the transform can
            // change or remove them.
            foreach (var table in before.Keys.Where(table => table.Columns.Any(column => column.DataType == typeof(MsiBinary))))
            {
                table.Rows.ToList().ForEach(row => msi.Database.KeepStreams(table, row));
            }

            msi.ApplyTransform(FileName);
            // A table in the snapshot that is gone after the transform was dropped by it.
            var operations = before.Keys.Where(table => !msi.Tables.Contains(table)).Select(table => (BaseUndoRedo)new DropTableOperation(table)).ToList();
            foreach (var table in msi.Tables.Where(table => !table.IsSystem))
            {
                if (!before.ContainsKey(table))
                {
                    operations.Add(new AddPredefinedTableOperation(table));
                    continue;
                }

                // Old rows are matched by GetDictionaryKey; two old rows with the same key make
                // ToDictionary throw.
                var oldRows = before[table].ToDictionary(row => row.GetDictionaryKey());
                foreach (var row in table.Rows)
                {
                    MsiRow old;
                    if (!oldRows.TryGetValue(row.GetDictionaryKey(), out old))
                    {
                        operations.Add(new AddRowOperation(row));
                        continue;
                    }

                    // A matched row is taken out, so the rows left at the end are the removed
                    // ones.
                    oldRows.Remove(row.GetDictionaryKey());
                    // Binary cells never become EditCellOperations, so undo does not restore
                    // stream contents.
                    operations.AddRange(table.Columns.Where(column => !(row[column.IndexOf] is MsiBinary) && !Equals(old[column.IndexOf], row[column.IndexOf]))
                                             .Select(column => new EditCellOperation(row, column, old[column.IndexOf], row[column.IndexOf])));
                }

                operations.AddRange(oldRows.Values.Select(row => new RemoveRowOperation(row)));
            }

            // Every recorded operation is marked as part of this group.
            operations.ForEach(operation => operation.IsInGroup = true);
            Operations = operations;
            msi.UndoRedoHistory.ReloadHistory(msi.Tables);
        }

        public override void Undo()
        {
            // Undone last to first, so, for example, a cell edit is undone before the row that
            // holds it is removed again.
            for (int i = Operations.Count - 1; i >= 0; i--)
            {
                Operations[i].Undo();
            }

            Refresh();
        }

        /// <summary>
        /// Tells the listeners of the package (lookup maps, views) that the transform changed the
        /// table.
        /// </summary>
        public void UpdateLookup(MsiTable table)
        {
            msi.OnMsiChanged(table, null, null, MsiChangeType.AfterUpdate);
        }

        internal override void Rebind(MsiTableCollection tables)
        {
            if (Operations != null)
            {
                Operations.ForEach(operation => operation.Rebind(tables));
            }
        }

        private void Refresh()
        {
            // Distinct, so a table touched by many operations is refreshed once.
            foreach (var tableName in TableNames.Distinct())
            {
                Refresh(msi.Tables[tableName]);
            }
        }
    }
}
