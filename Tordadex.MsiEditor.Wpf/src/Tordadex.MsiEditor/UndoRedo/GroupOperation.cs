using System;
using System.Collections.Generic;
using System.Linq;

namespace Tordadex.MsiEditor.UndoRedo
{
    /// <summary>
    /// Operations done and undone as one entry of the history: Do runs them in order, Undo
    /// undoes them in reverse order; then the views of their tables show them again once.
    /// </summary>
    public class GroupOperation : BaseUndoRedo
    {
        private readonly List<BaseUndoRedo> operations;

        private readonly Msi msi;

        private readonly Action completed;

        /// <param name="operations">The operations, taken once when the group is made.</param>
        /// <param name="msi">The package of the operations.</param>
        /// <param name="name">What the group does, as the history shows it.</param>
        /// <param name="tableName">The table the history names for the group.</param>
        /// <param name="details">A line for each operation, as the history shows them.</param>
        /// <param name="completed">Called after each Do and Undo of the group, when given.</param>
        public GroupOperation(IEnumerable<BaseUndoRedo> operations, Msi msi, string name, string tableName, IEnumerable<string> details = null, Action completed = null)
            : base(OperationType.AddRows, tableName)
        {
            this.operations = operations.ToList();
            this.msi = msi;
            this.completed = completed;
            Description = name;
            Details = details == null ? new List<string>() : details.ToList();
            foreach (var operation in this.operations)
            {
                operation.IsInGroup = true;
            }

            var types = this.operations.Select(operation => operation.OperationType).Distinct().ToList();
            if (types.Count == 1 && types[0] != OperationType.AddRow)
            {
                OperationType = types[0];
            }
        }

        public List<string> Details { get; private set; }

        internal override IEnumerable<string> TableNames
        {
            get { return operations.SelectMany(operation => operation.TableNames); }
        }

        public override void Do()
        {
            foreach (var operation in operations)
            {
                operation.Do();
            }

            Done();
        }

        public override void Undo()
        {
            for (int i = operations.Count - 1; i >= 0; i--)
            {
                operations[i].Undo();
            }

            Done();
        }

        internal override void Rebind(MsiTableCollection tables)
        {
            operations.ForEach(operation => operation.Rebind(tables));
        }

        private void Done()
        {
            foreach (var tableName in TableNames.Distinct())
            {
                Refresh(msi.Tables[tableName]);
            }

            if (completed != null)
            {
                completed();
            }
        }
    }
}
