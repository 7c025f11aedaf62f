using System;
using System.Collections.Generic;
using System.Linq;

namespace Tordadex.MsiEditor.UndoRedo
{
    /// <summary>
    /// The operations done on a package, in order, and the point the package stands at: the
    /// operations before it are done, the ones after it undone. ReloadTill and UndoHistory move
    /// the point by undoing or redoing operations. The zero index is the point that matches the
    /// package file (as opened or saved).
    /// </summary>
    public class UndoRedoHistory
    {
        private readonly Msi msi;

        private readonly List<BaseUndoRedo> operations = new List<BaseUndoRedo>();

        private readonly object sync = new object();

        private int position;

        private int zeroIndex;

        internal UndoRedoHistory(Msi msi)
        {
            this.msi = msi;
        }

        /// <summary>
        /// A new operation was recorded after the last one.
        /// </summary>
        public event Action<BaseUndoRedo> OperationAdded;

        /// <summary>
        /// The point moved; the operation is the last one done, null for none.
        /// </summary>
        public event Action<BaseUndoRedo> OperationChanged;

        /// <summary>
        /// The list changed as a whole: every operation, and the last one done (null for none).
        /// </summary>
        public event Action<List<BaseUndoRedo>, BaseUndoRedo> OperationReload;

        public int Count
        {
            get { return operations.Count; }
        }

        /// <summary>
        /// Whether the package stands at the zero index.
        /// </summary>
        public bool IsZeroState
        {
            get { return position == zeroIndex; }
        }

        private BaseUndoRedo Current
        {
            get { return position == 0 ? null : operations[position - 1]; }
        }

        /// <summary>
        /// Records an operation as done (the caller runs it). Operations undone before are
        /// dropped; the history then reports its whole list again.
        /// </summary>
        public void Do(BaseUndoRedo operation)
        {
            bool dropped;
            lock (sync)
            {
                dropped = position < operations.Count;
                operations.RemoveRange(position, operations.Count - position);
                if (zeroIndex > position)
                {
                    zeroIndex = -1;
                }

                operations.Add(operation);
                position = operations.Count;
            }

            if (dropped)
            {
                Reload();
            }
            else if (OperationAdded != null)
            {
                OperationAdded(operation);
            }
        }

        public bool Exist(BaseUndoRedo operation)
        {
            return operations.Contains(operation);
        }

        /// <summary>
        /// Moves to the point just after the operation: the later operations are undone, the
        /// earlier ones done.
        /// </summary>
        public void ReloadTill(BaseUndoRedo operation)
        {
            int index = operations.IndexOf(operation);
            if (index >= 0)
            {
                MoveTo(index + 1);
            }
        }

        /// <summary>
        /// Undoes every operation.
        /// </summary>
        public void UndoHistory()
        {
            MoveTo(0);
        }

        /// <summary>
        /// Reports the whole list again (OperationReload).
        /// </summary>
        public void Reload()
        {
            var handler = OperationReload;
            if (handler != null)
            {
                handler(operations.ToList(), Current);
            }
        }

        /// <summary>
        /// Points the operations at the rows of the tables after they were read again.
        /// </summary>
        public void ReloadHistory(MsiTableCollection tables)
        {
            operations.ForEach(operation => operation.Rebind(tables));
        }

        /// <summary>
        /// Makes the present point the zero index, after the package was saved.
        /// </summary>
        public void ReloadZeroIndex()
        {
            zeroIndex = position;
        }

        public void SetsZeroIndex(int index)
        {
            zeroIndex = index;
        }

        /// <summary>
        /// Forgets every operation; the package stays as it is.
        /// </summary>
        public void ClearStack()
        {
            lock (sync)
            {
                zeroIndex = IsZeroState ? 0 : -1;
                operations.Clear();
                position = 0;
            }
        }

        private void MoveTo(int target)
        {
            lock (sync)
            {
                bool moved = position != target;
                while (position > target)
                {
                    operations[position - 1].Undo();
                    position--;
                }

                while (position < target)
                {
                    operations[position].Do();
                    position++;
                }

                if (moved)
                {
                    msi.IsChanged = !IsZeroState;
                }
            }

            var handler = OperationChanged;
            if (handler != null)
            {
                handler(Current);
            }
        }
    }
}
