using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Commands;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// Find and replace over the cells of the checked tables and columns (FindWindow). Find
    /// shows the next cell holding the text after the last one found (Msi.SelectTable), from
    /// the start again after the last; Replace writes the text of string cells through the
    /// history.
    /// </summary>
    public class FindViewModel : ViewModelBase
    {
        private readonly Msi msi;

        private readonly Dictionary<string, List<Column>> columns = new Dictionary<string, List<Column>>();

        private int selectionIndexTable;

        private int selectionIndexColumn;

        private string findText;

        private string statusText;

        private bool isReplaceEnabled;

        private Tuple<MsiTable, MsiRow, MsiColumn> lastFound;

        private Command findCommand;

        private Command replaceCommand;

        private Command replaceAllCommand;

        public FindViewModel(Msi msi)
        {
            this.msi = msi;
            Tables = msi.Tables.Where(table => !table.IsSystem).Select(table => new Table { TableName = table.TableName, Cheked = true }).ToList();
            Tables.Sort();
        }

        /// <summary>
        /// Raised when the window should change its size (true: collapsed).
        /// </summary>
        public event Action<bool> UpdateSizeEvent;

        /// <summary>
        /// The tables, checked where they are searched.
        /// </summary>
        public List<Table> Tables { get; private set; }

        /// <summary>
        /// The columns of the table at SelectionIndexTable, checked where they are searched.
        /// </summary>
        public List<Column> Columns
        {
            get { return SelectionIndexTable >= 0 && SelectionIndexTable < Tables.Count ? ColumnsOf(Tables[SelectionIndexTable].TableName) : new List<Column>(); }
        }

        public int SelectionIndexTable
        {
            get
            {
                return selectionIndexTable;
            }

            set
            {
                selectionIndexTable = value;
                OnPropertyChanged("SelectionIndexTable");
                OnPropertyChanged("Columns");
                SelectionIndexColumn = 0;
            }
        }

        public int SelectionIndexColumn
        {
            get
            {
                return selectionIndexColumn;
            }

            set
            {
                selectionIndexColumn = value;
                OnPropertyChanged("SelectionIndexColumn");
            }
        }

        public string FindText
        {
            get
            {
                return findText;
            }

            set
            {
                findText = value;
                OnPropertyChanged("FindText");
                UpdateReplaceState();
            }
        }

        public string ReplaceText { get; set; }

        public bool MatchCase { get; set; }

        /// <summary>
        /// Set while the window is shown: F3 finds the next cell.
        /// </summary>
        public bool IsWindowShowing { get; set; }

        public bool IsReplaceEnabled
        {
            get
            {
                return isReplaceEnabled;
            }

            private set
            {
                isReplaceEnabled = value;
                OnPropertyChanged("IsReplaceEnabled");
            }
        }

        /// <summary>
        /// What the last search or replace did, e.g. "Not found".
        /// </summary>
        public string StatusText
        {
            get
            {
                return statusText;
            }

            private set
            {
                statusText = value;
                OnPropertyChanged("StatusText");
            }
        }

        public Command FindCommand
        {
            get { return findCommand ?? (findCommand = new Command(param => Find(), param => !string.IsNullOrEmpty(FindText))); }
        }

        public Command ReplaceCommand
        {
            get { return replaceCommand ?? (replaceCommand = new Command(param => Replace(), param => IsReplaceEnabled)); }
        }

        public Command ReplaceAllCommand
        {
            get { return replaceAllCommand ?? (replaceAllCommand = new Command(param => ReplaceAll(), param => IsReplaceEnabled)); }
        }

        /// <summary>
        /// Shows the next cell that holds the text; false when none does.
        /// </summary>
        public bool Find()
        {
            var cells = Cells().ToList();
            int start = lastFound == null ? -1 : cells.FindIndex(cell => SameCell(cell, lastFound));
            var next = cells.Skip(start + 1).Concat(cells.Take(start + 1)).FirstOrDefault(cell => Matches(cell.Item2[cell.Item3.IndexOf]));
            lastFound = next;
            StatusText = next == null ? "Not found" : string.Format("{0}: {1}.{2}", next.Item1.TableName, next.Item2.GetDictionaryKey(), next.Item3.ColumnName);
            if (next != null)
            {
                msi.FireSelectTable(next.Item1, next.Item2, next.Item3);
            }

            return next != null;
        }

        /// <summary>
        /// Starts the search from the first cell again.
        /// </summary>
        public void ResetSearchValues()
        {
            lastFound = null;
            StatusText = null;
        }

        public void UpdateReplaceState()
        {
            IsReplaceEnabled = !string.IsNullOrEmpty(FindText) && !msi.IsReadOnlyMode;
        }

        /// <summary>
        /// Replaces the text in the cell found last, then finds the next one.
        /// </summary>
        public void Replace()
        {
            if (lastFound != null && lastFound.Item3.DataType == typeof(string) && lastFound.Item2.IndexOf >= 0 && Matches(lastFound.Item2[lastFound.Item3.IndexOf]))
            {
                Run(ReplaceIn(lastFound));
            }

            Find();
        }

        /// <summary>
        /// Replaces the text in every string cell that holds it, as one operation of the history.
        /// </summary>
        public int ReplaceAll()
        {
            var operations = Cells().Where(cell => cell.Item3.DataType == typeof(string) && Matches(cell.Item2[cell.Item3.IndexOf])).Select(ReplaceIn).ToList();
            if (operations.Count > 0)
            {
                Run(new GroupOperation(operations, msi, "Replace", operations[0].TableName));
            }

            StatusText = string.Format("{0} cells replaced", operations.Count);
            return operations.Count;
        }

        private static bool SameCell(Tuple<MsiTable, MsiRow, MsiColumn> a, Tuple<MsiTable, MsiRow, MsiColumn> b)
        {
            return a.Item1 == b.Item1 && a.Item2 == b.Item2 && a.Item3 == b.Item3;
        }

        private List<Column> ColumnsOf(string tableName)
        {
            List<Column> list;
            if (!columns.TryGetValue(tableName, out list))
            {
                var table = msi.Tables[tableName];
                list = table == null ? new List<Column>() : table.Columns.Select(column => new Column { Name = column.ColumnName, Cheked = true }).ToList();
                columns[tableName] = list;
            }

            return list;
        }

        /// <summary>
        /// The cells searched, in order: checked tables, their rows, their checked text and number
        /// columns.
        /// </summary>
        private IEnumerable<Tuple<MsiTable, MsiRow, MsiColumn>> Cells()
        {
            foreach (var table in Tables.Where(t => t.Cheked).Select(t => msi.Tables[t.TableName]).Where(t => t != null).ToList())
            {
                var searched = table.Columns.Where(column => column.DataType != typeof(MsiBinary) && ColumnsOf(table.TableName).Any(c => c.Cheked && c.Name == column.ColumnName)).ToList();
                foreach (var row in table.Rows.ToList())
                {
                    foreach (var column in searched)
                    {
                        yield return Tuple.Create(table, row, column);
                    }
                }
            }
        }

        private bool Matches(object value)
        {
            return !string.IsNullOrEmpty(FindText) && value != DBNull.Value && value.ToString().IndexOf(FindText, MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private BaseUndoRedo ReplaceIn(Tuple<MsiTable, MsiRow, MsiColumn> cell)
        {
            object oldValue = cell.Item2[cell.Item3.IndexOf];
            string newValue = Regex.Replace(oldValue.ToString(), Regex.Escape(FindText), (ReplaceText ?? string.Empty).Replace("$", "$$"), MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            return new EditCellOperation(cell.Item2, cell.Item3, oldValue, newValue);
        }

        private void Run(BaseUndoRedo operation)
        {
            try
            {
                operation.Do();
                msi.UndoRedoHistory.Do(operation);
            }
            catch (Exception e)
            {
                StatusText = e.Message;
            }
        }
    }
}
