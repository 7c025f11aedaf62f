using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Tordadex.MsiEditor
{
    /// <summary>
    /// The rows of a table as a grid shows them; it follows the table as rows are added or
    /// removed.
    /// </summary>
    public partial class MsiTableView : ReadOnlyCollection<MsiRowView>
    {
        public MsiTableView(MsiTable table, IList<MsiRowView> rowViews)
            : base(rowViews)
        {
            Table = table;
            UpdatedWidth = new Dictionary<string, double>();
        }

        public MsiTable Table { get; private set; }

        /// <summary>
        /// Column widths a grid kept for the table, by column name.
        /// </summary>
        public Dictionary<string, double> UpdatedWidth { get; private set; }

        /// <summary>
        /// Set when showing the table should also bring the tables tab forward.
        /// </summary>
        public bool NeedToSelectTablesTab { get; set; }

        /// <summary>
        /// The row with these key values (as text), or null; a wrong number of keys throws
        /// ArgumentException.
        /// </summary>
        public MsiRowView GetRowView(string[] keys)
        {
            return GetRowViewWithIndex(keys, -1);
        }

        /// <summary>
        /// As GetRowView; when several rows carry the keys, the one at rowIndex in the table wins.
        /// </summary>
        public MsiRowView GetRowViewWithIndex(string[] keys, int rowIndex)
        {
            if (keys.Length != Table.KeyColumnsCount)
            {
                throw new ArgumentException(string.Format("Table '{0}' has {1} key columns, not {2}.", Table.TableName, Table.KeyColumnsCount, keys.Length));
            }

            var matches = this.Where(view => view.Row.Keys.Select(key => key.ToString()).SequenceEqual(keys)).ToList();
            return matches.FirstOrDefault(view => view.IndexOf == rowIndex) ?? matches.FirstOrDefault();
        }
    }

    /// <summary>
    /// A row as a grid shows it: its cells by column name or index ("[Name].Value" in a binding).
    /// </summary>
    public class MsiRowView
    {
        public MsiRowView(MsiRow row)
        {
            Row = row;
        }

        public MsiRow Row { get; private set; }

        public MsiRowState RowState
        {
            get { return Row.RowState; }
        }

        public int IndexOf
        {
            get { return Row.IndexOf; }
        }

        /// <summary>
        /// Name of the column to focus when the row is selected.
        /// </summary>
        public string SelectedColumn { get; set; }

        public MsiCellView this[string columnName]
        {
            get { return new MsiCellView(Row, Row.Table.Columns[columnName].IndexOf); }
        }

        public MsiCellView this[int index]
        {
            get { return new MsiCellView(Row, index); }
        }
    }

    /// <summary>
    /// One cell of a row view; Value reads and writes the row.
    /// </summary>
    public class MsiCellView
    {
        private readonly MsiRow row;

        private readonly int index;

        public MsiCellView(MsiRow row, int index)
        {
            this.row = row;
            this.index = index;
        }

        public object Value
        {
            get { return row[index]; }
            set { row[index] = value; }
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
