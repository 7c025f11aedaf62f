using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Tordadex.MsiEditor.Schema
{
    /// <summary>
    /// A table of the Windows Installer schema; SchemaStorage holds the whole schema, read once
    /// from Schema.xml.
    /// </summary>
    public class TableBase
    {
        private static SchemaStorage schemaStorage;

        public TableBase(string name, int minSchema, IEnumerable<ColumnBase> columns)
        {
            Name = name;
            MinSchema = minSchema;
            Columns = columns.ToList();
        }

        public static SchemaStorage SchemaStorage
        {
            get { return schemaStorage ?? (schemaStorage = SchemaStorage.Load()); }
        }

        public string Name { get; private set; }

        /// <summary>
        /// The first schema that has the table.
        /// </summary>
        public int MinSchema { get; private set; }

        public List<ColumnBase> Columns { get; private set; }

        /// <summary>
        /// The SQL that creates the table, e.g. "CREATE TABLE `Binary` (`Name` CHAR(72) NOT NULL,
        /// `Data` OBJECT NOT NULL PRIMARY KEY `Name`)".
        /// </summary>
        public string GetCreateSql()
        {
            return string.Format(
                "CREATE TABLE `{0}` ({1} PRIMARY KEY {2})",
                Name,
                string.Join(", ", Columns.Select(column => column.GetSql())),
                string.Join(", ", Columns.Where(column => column.IsKey).Select(column => "`" + column.Name + "`")));
        }
    }

    /// <summary>
    /// A column of a schema table with its IDT type: s, l (localizable), i, v (stream) and the
    /// size; upper case allows null.
    /// </summary>
    public class ColumnBase
    {
        public ColumnBase(string name, string type, bool isKey)
        {
            Name = name;
            Type = type;
            IsKey = isKey;
        }

        public string Name { get; private set; }

        public string Type { get; private set; }

        public bool IsKey { get; private set; }

        public string GetSql()
        {
            char kind = char.ToLowerInvariant(Type[0]);
            int size = int.Parse(Type.Substring(1), CultureInfo.InvariantCulture);
            string sql = kind == 'i' ? (size == 2 ? "SHORT" : "LONG")
                       : kind == 'v' ? "OBJECT"
                       : size == 0 ? "LONGCHAR"
                       : string.Format(CultureInfo.InvariantCulture, "CHAR({0})", size);
            if (char.IsLower(Type[0]))
            {
                sql += " NOT NULL";
            }

            if (kind == 'l')
            {
                sql += " LOCALIZABLE";
            }

            return string.Format("`{0}` {1}", Name, sql);
        }
    }

    /// <summary>
    /// The tables of one schema version (the summary information page count).
    /// </summary>
    public class SchemaInfo
    {
        public SchemaInfo(int minSchema, IEnumerable<TableBase> tables)
        {
            MinSchema = minSchema;
            Tables = tables.ToList();
        }

        public int MinSchema { get; private set; }

        public List<TableBase> Tables { get; private set; }
    }

    public class CodePage
    {
        public CodePage(int code, string name)
        {
            Code = code;
            Name = name;
        }

        public int Code { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} - {1}", Code, Name);
        }
    }
}
