using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Tordadex.MsiEditor
{
    /// <summary>
    /// A row of a table. Cells hold DBNull for null, else a short, int, string or MsiBinary as the
    /// column's DataType says; writing a cell of a row in its table writes the package too.
    /// </summary>
    public partial class MsiRow
    {
        private static readonly Regex FormattedReference = new Regex(@"\[([#!$]?)([^\[\]]+)\]", RegexOptions.Compiled);

        private readonly object[] values;

        private MsiRowState rowState;

        /// <summary>
        /// A new row of the table, every cell null, not yet added to it (MsiTable.AddRow adds it).
        /// </summary>
        public MsiRow(MsiTable table)
            : this(table, Enumerable.Repeat((object)DBNull.Value, table.Columns.Count).ToArray(), MsiRowState.New)
        {
        }

        internal MsiRow(MsiTable table, object[] values, MsiRowState rowState)
        {
            Table = table;
            this.values = values;
            this.rowState = rowState;
        }

        public MsiTable Table { get; private set; }

        public object this[string columnName]
        {
            get { return this[ColumnIndex(columnName)]; }
            set { this[ColumnIndex(columnName)] = value; }
        }

        public object this[int index]
        {
            get { return GetValue(index); }
            set { SetValue(index, value); }
        }

        /// <summary>
        /// A copy of the key values in key column order.
        /// </summary>
        public object[] Keys
        {
            get { return Table.KeyColumns.Select(column => this[column.IndexOf]).ToArray(); }
        }

        /// <summary>
        /// Position of the row in Table.Rows; -1 when it is not in the table.
        /// </summary>
        public int IndexOf
        {
            get { return Table.Rows.IndexOf(this); }
        }

        public MsiRowState RowState
        {
            get { return ErrorAvaliable ? MsiRowState.Invalid : rowState; }
            internal set { rowState = value; }
        }

        /// <summary>
        /// Set by an editor while one of the row's cells holds a wrong value.
        /// </summary>
        public bool ErrorAvaliable { get; set; }

        /// <summary>
        /// The state the row had when it left its table, given back when it is added again.
        /// </summary>
        internal MsiRowState StateBeforeDelete { get; set; }

        /// <summary>
        /// The key values joined by "." in key column order, e.g. "Feature1.Component1"; the key of
        /// Rows.DictionaryOfRows.
        /// </summary>
        public static string GetDictionaryKey(params object[] keys)
        {
            return string.Join(".", keys);
        }

        public string GetDictionaryKey()
        {
            return GetDictionaryKey(Keys);
        }

        /// <summary>
        /// Rows this row refers to through its key references (_Validation KeyTable and
        /// KeyColumn) and, with includeFormatted, through references in its Formatted cells:
        /// [#file] and [!file] to File, [$component] to Component, [name] to Property and Directory.
        /// </summary>
        public IEnumerable<MsiRowLink> GetLinkedRows(bool includeFormatted)
        {
            var links = new List<MsiRowLink>();
            foreach (var reference in KeyReferences(Table.Msi).Where(r => r.Table == Table.TableName))
            {
                var column = Table.Columns[reference.Column];
                if (column == null || this[column.IndexOf] == DBNull.Value)
                {
                    continue;
                }

                string value = this[column.IndexOf].ToString();
                if (reference.KeyColumn > 0)
                {
                    foreach (var target in reference.KeyTables.Select(name => Table.Msi.Tables[name]).Where(t => t != null && reference.KeyColumn <= t.Columns.Count))
                    {
                        var targetColumn = target.Columns[reference.KeyColumn - 1];
                        links.AddRange(target.Rows.Where(row => row[targetColumn.IndexOf].ToString() == value)
                                             .Select(row => new MsiRowLink(row, column.ColumnName, targetColumn.ColumnName, false)));
                    }
                }

                if (!includeFormatted || reference.Category != "Formatted")
                {
                    continue;
                }

                foreach (Match match in FormattedReference.Matches(value))
                {
                    foreach (var target in FormattedTargets(match.Groups[1].Value).Select(name => Table.Msi.Tables[name]).Where(t => t != null))
                    {
                        var row = target.Rows.GetByKeys(match.Groups[2].Value);
                        if (row != null)
                        {
                            links.Add(new MsiRowLink(row, Table.TableName + "." + column.ColumnName, target.KeyColumns[0].ColumnName, true));
                        }
                    }
                }
            }

            return links;
        }

        /// <summary>
        /// Rows that refer to this row, found the same way as GetLinkedRows.
        /// </summary>
        public IEnumerable<MsiRowLink> GetReverseLinkedRows(bool includeFormatted = false)
        {
            var links = new List<MsiRowLink>();
            var references = KeyReferences(Table.Msi).ToList();
            foreach (var reference in references.Where(r => r.KeyTables.Contains(Table.TableName) && r.KeyColumn > 0 && r.KeyColumn <= Table.Columns.Count))
            {
                var keyColumn = Table.Columns[reference.KeyColumn - 1];
                var source = Table.Msi.Tables[reference.Table];
                var sourceColumn = source == null ? null : source.Columns[reference.Column];
                if (sourceColumn == null || this[keyColumn.IndexOf] == DBNull.Value)
                {
                    continue;
                }

                string value = this[keyColumn.IndexOf].ToString();
                links.AddRange(source.Rows.Where(row => row[sourceColumn.IndexOf].ToString() == value)
                                     .Select(row => new MsiRowLink(row, keyColumn.ColumnName, sourceColumn.ColumnName, false)));
            }

            if (!includeFormatted || Table.KeyColumns.Count != 1)
            {
                return links;
            }

            string key = GetDictionaryKey();
            var prefixes = new[] { "#", "!", "$", string.Empty }.Where(prefix => FormattedTargets(prefix).Contains(Table.TableName)).ToList();
            foreach (var reference in references.Where(r => r.Category == "Formatted"))
            {
                var source = Table.Msi.Tables[reference.Table];
                var sourceColumn = source == null ? null : source.Columns[reference.Column];
                if (sourceColumn == null)
                {
                    continue;
                }

                links.AddRange(source.Rows.Where(row => FormattedReference.Matches(row[sourceColumn.IndexOf].ToString()).Cast<Match>()
                                                            .Any(m => m.Groups[2].Value == key && prefixes.Contains(m.Groups[1].Value)))
                                     .Select(row => new MsiRowLink(row, Table.KeyColumns[0].ColumnName, sourceColumn.ColumnName, true)));
            }

            return links;
        }

        protected virtual object GetValue(int index)
        {
            return values[index];
        }

        protected virtual void SetValue(int index, object value)
        {
            Table.SetValue(this, Table.Columns[index], value);
        }

        /// <summary>
        /// Stores a value that MsiTable has already converted and written.
        /// </summary>
        internal void Store(int index, object value)
        {
            values[index] = value;
        }

        internal object[] Values
        {
            get { return (object[])values.Clone(); }
        }

        private int ColumnIndex(string columnName)
        {
            var column = Table.Columns[columnName];
            if (column == null)
            {
                throw new ArgumentException(string.Format("Table '{0}' has no column '{1}'.", Table.TableName, columnName));
            }

            return column.IndexOf;
        }

        private static IEnumerable<string> FormattedTargets(string prefix)
        {
            switch (prefix)
            {
                case "#":
                case "!":
                    return new[] { "File" };
                case "$":
                    return new[] { "Component" };
                default:
                    return new[] { "Property", "Directory" };
            }
        }

        /// <summary>
        /// The rows of _Validation: which table column refers to which tables' key column.
        /// </summary>
        private static IEnumerable<KeyReference> KeyReferences(Msi msi)
        {
            var validation = msi.Tables["_Validation"];
            if (validation == null)
            {
                return Enumerable.Empty<KeyReference>();
            }

            return validation.Rows.Select(row => new KeyReference
                {
                    Table = row["Table"].ToString(),
                    Column = row["Column"].ToString(),
                    KeyTables = row["KeyTable"].ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                    KeyColumn = row["KeyColumn"] == DBNull.Value ? 0 : Convert.ToInt32(row["KeyColumn"]),
                    Category = row["Category"].ToString()
                }).ToList();
        }

        private class KeyReference
        {
            public string Table;
            public string Column;
            public string[] KeyTables;
            public int KeyColumn;
            public string Category;
        }
    }

    /// <summary>
    /// A row that another row refers to or is referred by: Source is the column of the row asked,
    /// Target the column of Row; IsFormatted when the reference sits in a Formatted cell.
    /// </summary>
    public class MsiRowLink
    {
        public MsiRowLink(MsiRow row, string source, string target, bool isFormatted)
        {
            Row = row;
            Source = source;
            Target = target;
            IsFormatted = isFormatted;
        }

        public MsiRow Row { get; private set; }

        public string TableName
        {
            get { return Row.Table.TableName; }
        }

        public string Source { get; private set; }

        public string Target { get; private set; }

        public bool IsFormatted { get; private set; }
    }
}
