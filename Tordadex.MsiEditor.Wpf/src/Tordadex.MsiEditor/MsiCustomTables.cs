using System;
using System.Collections.Generic;
using System.Linq;
using MSILayer;

namespace Tordadex.MsiEditor
{
    /// <summary>
    /// A view over rows of other tables with its own columns: each row mirrors a source row,
    /// reading and writing the source cells its columns map to. SelectedItemIDs limits the rows
    /// to the source rows with these keys (all when null). The rows follow the source tables.
    /// </summary>
    public abstract class MsiCustomTable : MsiTable
    {
        private readonly Dictionary<string, string[]> sourceColumns;

        private HashSet<string> selectedItemIDs;

        /// <param name="columns">Per column: name, IDT type, read-only, and the source column
        /// for each source table in order (null where the table has none).</param>
        protected MsiCustomTable(Msi msi, string tableName, string[] sourceTables, params object[][] columns)
            : base(msi, tableName, columns.Select((column, index) => new MsiColumn((string)column[0], new MsiColumnInfo(new MSIColumnInfo((string)column[1], false)), index == 0, index, (bool)column[2])).ToList())
        {
            SourceTables = sourceTables;
            sourceColumns = sourceTables.Select((table, t) => new { table, names = columns.Select(column => (string)column[3 + t]).ToArray() })
                                        .ToDictionary(x => x.table, x => x.names);
            msi.MsiChanged += OnMsiChanged;
            Refresh();
        }

        protected string[] SourceTables { get; private set; }

        /// <summary>
        /// Whether the last SelectedItemIDs held the same keys as the ones before.
        /// </summary>
        public bool IsSameItemsSelected { get; private set; }

        public HashSet<string> SelectedItemIDs
        {
            get
            {
                return selectedItemIDs;
            }

            set
            {
                IsSameItemsSelected = selectedItemIDs != null && value != null && selectedItemIDs.SetEquals(value);
                selectedItemIDs = value;
                Refresh();
            }
        }

        public override void AddRow(MsiRow row)
        {
            throw new NotSupportedException("Rows are added to the source tables.");
        }

        /// <summary>
        /// Removes the source row of a row of this view.
        /// </summary>
        public override void RemoveRow(MsiRow row)
        {
            var customRow = (MsiCustomRow)row;
            customRow.OriginalRow.Table.RemoveRow(customRow.OriginalRow);
        }

        /// <summary>
        /// Builds the rows again from the source tables.
        /// </summary>
        public void Refresh()
        {
            Load(SourceTables.Select(name => Msi.Tables[name]).Where(table => table != null)
                             .SelectMany(table => table.Rows.Where(Shows).Select(row => CreateRow(row, sourceColumns[table.TableName]))));
            UpdateLayout();
        }

        protected virtual bool Shows(MsiRow sourceRow)
        {
            return selectedItemIDs == null || selectedItemIDs.Contains(sourceRow.GetDictionaryKey());
        }

        protected virtual MsiCustomRow CreateRow(MsiRow sourceRow, string[] columnNames)
        {
            return new MsiCustomRow(this, sourceRow, columnNames);
        }

        private void OnMsiChanged(MsiTable table, MsiRow row, MsiColumn column, MsiChangeType changeType)
        {
            if (table == null || SourceTables.Contains(table.TableName))
            {
                Refresh();
            }
        }
    }

    /// <summary>
    /// A row of a custom view: OriginalRow is the source row, OriginalKeys maps its key values to
    /// their key column names.
    /// </summary>
    public class MsiCustomRow : MsiRow
    {
        private readonly string[] columnNames;

        public MsiCustomRow(MsiCustomTable table, MsiRow originalRow, string[] columnNames)
            : base(table, new object[columnNames.Length], MsiRowState.Unchanged)
        {
            OriginalRow = originalRow;
            this.columnNames = columnNames;
            OriginalKeys = originalRow.Table.KeyColumns.ToDictionary(column => originalRow[column.IndexOf].ToString(), column => column.ColumnName);
        }

        public MsiRow OriginalRow { get; private set; }

        public string OriginalTableName
        {
            get { return OriginalRow.Table.TableName; }
        }

        public Dictionary<string, string> OriginalKeys { get; private set; }

        protected override object GetValue(int index)
        {
            return columnNames[index] == null ? DBNull.Value : OriginalRow[columnNames[index]];
        }

        protected override void SetValue(int index, object value)
        {
            if (columnNames[index] != null && !Table.Columns[index].IsReadOnly)
            {
                OriginalRow[columnNames[index]] = value;
            }
        }
    }

    public class MsiCustomFileRow : MsiCustomRow
    {
        public MsiCustomFileRow(MsiCustomTable table, MsiRow originalRow, string[] columnNames)
            : base(table, originalRow, columnNames)
        {
        }
    }

    public class MsiCustomRegistryRow : MsiCustomRow
    {
        public MsiCustomRegistryRow(MsiCustomTable table, MsiRow originalRow, string[] columnNames)
            : base(table, originalRow, columnNames)
        {
        }
    }

    /// <summary>
    /// The files of the Files tab: rows of File and IniFile.
    /// </summary>
    public class MsiCustomFileTable : MsiCustomTable
    {
        public MsiCustomFileTable(Msi msi)
            : base(
                msi,
                "Files",
                new[] { "File", "IniFile" },
                new object[] { "File", "s72", true, "File", "IniFile" },
                new object[] { "FileName", "l255", false, "FileName", "FileName" },
                new object[] { "Component_", "s72", false, "Component_", "Component_" },
                new object[] { "FileSize", "i4", false, "FileSize", null },
                new object[] { "Version", "S72", false, "Version", null },
                new object[] { "Language", "S20", false, "Language", null })
        {
        }

        protected override MsiCustomRow CreateRow(MsiRow sourceRow, string[] columnNames)
        {
            return new MsiCustomFileRow(this, sourceRow, columnNames);
        }
    }

    /// <summary>
    /// The values of the Registry tab: rows of Registry.
    /// </summary>
    public class MsiCustomRegistryTable : MsiCustomTable
    {
        public MsiCustomRegistryTable(Msi msi)
            : base(
                msi,
                "RegistryValues",
                new[] { "Registry" },
                new object[] { "Registry", "s72", true, "Registry" },
                new object[] { "Name", "L255", false, "Name" },
                new object[] { "Value", "L0", false, "Value" },
                new object[] { "Component_", "s72", false, "Component_" })
        {
        }

        protected override MsiCustomRow CreateRow(MsiRow sourceRow, string[] columnNames)
        {
            return new MsiCustomRegistryRow(this, sourceRow, columnNames);
        }
    }

    /// <summary>
    /// The properties of the Properties tab: rows of Property that Filters lets through.
    /// </summary>
    public class MsiCustomPropertyTable : MsiCustomTable
    {
        private MsiCustomPropertyTableFilters filters;

        public MsiCustomPropertyTable(Msi msi)
            : base(
                msi,
                "Properties",
                new[] { "Property" },
                new object[] { "Property", "s72", true, "Property" },
                new object[] { "Value", "l0", false, "Value" })
        {
        }

        public MsiCustomPropertyTableFilters Filters
        {
            get
            {
                return filters;
            }

            set
            {
                if (filters != null)
                {
                    filters.SomePropertyIsChanged -= OnFiltersChanged;
                }

                filters = value;
                if (filters != null)
                {
                    filters.SomePropertyIsChanged += OnFiltersChanged;
                }

                Refresh();
            }
        }

        protected override bool Shows(MsiRow sourceRow)
        {
            if (!base.Shows(sourceRow))
            {
                return false;
            }

            if (filters == null)
            {
                return true;
            }

            string name = sourceRow["Property"].ToString();
            bool isPublic = name == name.ToUpperInvariant();
            return isPublic ? filters.ShowPublicProperties : filters.ShowPrivateProperties;
        }

        private void OnFiltersChanged(object sender, EventArgs e)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Which properties MsiCustomPropertyTable shows: public ones (no lower-case letter in the
    /// name, so the user can set them) and private ones.
    /// </summary>
    public class MsiCustomPropertyTableFilters
    {
        private bool showPublicProperties = true;

        private bool showPrivateProperties = true;

        public event EventHandler SomePropertyIsChanged;

        public bool ShowPublicProperties
        {
            get
            {
                return showPublicProperties;
            }

            set
            {
                showPublicProperties = value;
                OnSomePropertyIsChanged();
            }
        }

        public bool ShowPrivateProperties
        {
            get
            {
                return showPrivateProperties;
            }

            set
            {
                showPrivateProperties = value;
                OnSomePropertyIsChanged();
            }
        }

        private void OnSomePropertyIsChanged()
        {
            var handler = SomePropertyIsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
