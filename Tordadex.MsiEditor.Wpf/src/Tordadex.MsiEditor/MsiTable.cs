using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tordadex.MsiEditor.Exceptions;

namespace Tordadex.MsiEditor
{
    /// <summary>
    /// A table of the package. Its rows are read when the package is opened; AddRow, RemoveRow
    /// and writing a cell change the package at once and raise Msi.MsiChanged.
    /// </summary>
    public partial class MsiTable
    {
        private static readonly string[] SystemTables = { "_Columns", "_Storages", "_Streams", "_Tables" };

        private readonly List<MsiRow> rowList = new List<MsiRow>();

        private readonly List<MsiRowView> rowViews = new List<MsiRowView>();

        internal MsiTable(Msi msi, string tableName, IList<MsiColumn> columns)
        {
            Msi = msi;
            TableName = tableName;
            Columns = new MsiColumnCollection(columns);
            KeyColumns = columns.Where(column => column.IsKeyColumn).ToList();
            Rows = new MsiRowCollection(rowList);
            DefaultView = new MsiTableView(this, rowViews);
        }

        /// <summary>
        /// Raised when the table's rows should be shown again.
        /// </summary>
        public event EventHandler Update;

        /// <summary>
        /// Asks a view to focus the cell at row and column index.
        /// </summary>
        public event Action<int, int> SetCellFocusEvent;

        public Msi Msi { get; private set; }

        public string TableName { get; private set; }

        public MsiColumnCollection Columns { get; private set; }

        public List<MsiColumn> KeyColumns { get; private set; }

        public int KeyColumnsCount
        {
            get { return KeyColumns.Count; }
        }

        public MsiRowCollection Rows { get; private set; }

        public MsiTableView DefaultView { get; private set; }

        public MsiTableState TableState { get; internal set; }

        public bool IsEmpty
        {
            get { return Rows.Count == 0; }
        }

        /// <summary>
        /// Windows Installer's own catalog tables (_Tables, _Columns, _Streams, _Storages): shown,
        /// never written.
        /// </summary>
        public bool IsSystem
        {
            get { return SystemTables.Contains(TableName); }
        }

        /// <summary>
        /// A new row with every cell null, to fill in and pass to AddRow.
        /// </summary>
        public MsiRow NewRow()
        {
            return new MsiRow(this);
        }

        /// <summary>
        /// Adds a new row, or gives back a row that RemoveRow took out, in the package and in the
        /// table. A key already in the table, or a row the package refuses (e.g. a required cell
        /// left null), throws MsiException.
        /// </summary>
        public virtual void AddRow(MsiRow row)
        {
            if (row.Table != this)
            {
                throw new ArgumentException("The row belongs to another table.");
            }

            string key = row.GetDictionaryKey();
            if (rowList.Contains(row) || Rows.DictionaryOfRows.ContainsKey(key))
            {
                throw new MsiException(string.Format("Table '{0}' already has a row with key '{1}'.", TableName, key));
            }

            Msi.Database.Insert(this, row.Values);
            lock (rowList)
            {
                rowList.Add(row);
                rowViews.Add(new MsiRowView(row));
                Rows.DictionaryOfRows[key] = row;
            }

            row.RowState = row.RowState == MsiRowState.Delete ? row.StateBeforeDelete : MsiRowState.Added;
            OnChanged(row, null, MsiChangeType.AfterUpdate);
        }

        /// <summary>
        /// Takes the row out of the package and the table; its state becomes Delete.
        /// </summary>
        public virtual void RemoveRow(MsiRow row)
        {
            if (!rowList.Contains(row))
            {
                return;
            }

            Msi.Database.KeepStreams(this, row);
            Msi.Database.Delete(this, row.Keys);
            lock (rowList)
            {
                rowList.Remove(row);
                rowViews.RemoveAll(view => view.Row == row);
                MsiRow removed;
                Rows.DictionaryOfRows.TryRemove(row.GetDictionaryKey(), out removed);
            }

            row.StateBeforeDelete = row.RowState;
            row.RowState = MsiRowState.Delete;
            OnChanged(row, null, MsiChangeType.RowDeleted);
        }

        /// <summary>
        /// Asks the views of the table to show its rows again.
        /// </summary>
        public void UpdateLayout()
        {
            var handler = Update;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void SetCellFocus(int rowIndex, int columnIndex)
        {
            var handler = SetCellFocusEvent;
            if (handler != null)
            {
                handler(rowIndex, columnIndex);
            }
        }

        public override string ToString()
        {
            return TableName;
        }

        /// <summary>
        /// Writes one cell. A row outside the table only keeps the value; a row in it writes the
        /// package first. A new key value moves the row: it is deleted and inserted again under
        /// the new key.
        /// </summary>
        internal virtual void SetValue(MsiRow row, MsiColumn column, object value)
        {
            object converted = column.Convert(value);
            if (!rowList.Contains(row))
            {
                row.Store(column.IndexOf, converted);
                return;
            }

            if (Equals(row[column.IndexOf], converted) && !(converted is MsiBinary))
            {
                return;
            }

            if (column.IsKeyColumn)
            {
                var values = row.Values;
                values[column.IndexOf] = converted;
                string oldKey = row.GetDictionaryKey();
                string newKey = MsiRow.GetDictionaryKey(KeyColumns.Select(keyColumn => values[keyColumn.IndexOf]).ToArray());
                if (Rows.DictionaryOfRows.ContainsKey(newKey))
                {
                    throw new MsiException(string.Format("Table '{0}' already has a row with key '{1}'.", TableName, newKey));
                }

                Msi.Database.KeepStreams(this, row);
                Msi.Database.Delete(this, row.Keys);
                Msi.Database.Insert(this, values);
                lock (rowList)
                {
                    MsiRow moved;
                    Rows.DictionaryOfRows.TryRemove(oldKey, out moved);
                    Rows.DictionaryOfRows[newKey] = row;
                }
            }
            else
            {
                Msi.Database.Update(this, column, converted, row.Keys);
            }

            row.Store(column.IndexOf, converted);
            if (row.RowState == MsiRowState.Unchanged)
            {
                row.RowState = MsiRowState.Modified;
            }

            OnChanged(row, column, MsiChangeType.AfterUpdate);
        }

        /// <summary>
        /// Puts these rows in place of the current ones.
        /// </summary>
        internal void Load(IEnumerable<MsiRow> rows)
        {
            var loaded = rows.ToList();
            lock (rowList)
            {
                rowList.Clear();
                rowViews.Clear();
                Rows.DictionaryOfRows.Clear();
                foreach (var row in loaded)
                {
                    rowList.Add(row);
                    rowViews.Add(new MsiRowView(row));
                    Rows.DictionaryOfRows[row.GetDictionaryKey()] = row;
                }
            }
        }

        /// <summary>
        /// Makes the current rows the stored state, after the package was saved.
        /// </summary>
        internal void AcceptChanges()
        {
            foreach (var row in Rows)
            {
                row.RowState = MsiRowState.Unchanged;
            }

            TableState = MsiTableState.Unchanged;
        }

        private void OnChanged(MsiRow row, MsiColumn column, MsiChangeType changeType)
        {
            if (TableState == MsiTableState.Unchanged)
            {
                TableState = MsiTableState.Changed;
            }

            Msi.IsChanged = true;
            Msi.OnMsiChanged(this, row, column, changeType);
        }
    }

    /// <summary>
    /// The rows of a table in their order, and by key: DictionaryOfRows maps
    /// MsiRow.GetDictionaryKey to the row.
    /// </summary>
    public class MsiRowCollection : ReadOnlyCollection<MsiRow>
    {
        public MsiRowCollection(IList<MsiRow> rows)
            : base(rows)
        {
            DictionaryOfRows = new ConcurrentDictionary<string, MsiRow>();
        }

        public ConcurrentDictionary<string, MsiRow> DictionaryOfRows { get; private set; }

        /// <summary>
        /// The row with these key values, or null; one string already joined by
        /// MsiRow.GetDictionaryKey finds the row as well.
        /// </summary>
        public MsiRow GetByKeys(params object[] keys)
        {
            MsiRow row;
            return DictionaryOfRows.TryGetValue(MsiRow.GetDictionaryKey(keys), out row) ? row : null;
        }
    }

    /// <summary>
    /// The tables of a package; a name it does not hold gives null.
    /// </summary>
    public class MsiTableCollection : ReadOnlyCollection<MsiTable>
    {
        public MsiTableCollection(IList<MsiTable> tables)
            : base(tables)
        {
        }

        public MsiTable this[string tableName]
        {
            get { return this.FirstOrDefault(table => table.TableName == tableName); }
        }

        public MsiTable this[Lookup.MsiStandartTables.MsiStandardTables table]
        {
            get { return this[Msi.GetTableName(table)]; }
        }
    }
}
