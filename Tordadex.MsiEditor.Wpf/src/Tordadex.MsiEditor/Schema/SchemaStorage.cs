using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Tordadex.MsiEditor.Schema
{
    /// <summary>
    /// The schema versions, code pages and tables of Schema.xml (embedded in the assembly).
    /// </summary>
    public class SchemaStorage
    {
        private readonly List<TableBase> tables;

        private SchemaStorage(XElement root)
        {
            tables = root.Elements("Table").Select(ReadTable).ToList();
            // Each Schema element holds every table whose MinSchema is at or below its version.
            // For example, version 200 takes tables of MinSchema 100 and 200 but not 300.
            Schemas = root.Elements("Schema").Select(element => (int)element.Attribute("MinSchema"))
                          .Select(version => new SchemaInfo(version, tables.Where(table => table.MinSchema <= version))).ToList();
            CodePages = root.Elements("CodePage").Select(element => new CodePage((int)element.Attribute("Code"), (string)element.Attribute("Name"))).ToList();
        }

        public List<SchemaInfo> Schemas { get; private set; }

        public List<CodePage> CodePages { get; private set; }

        public IEnumerable<short> AvailableSchemas
        {
            get { return Schemas.Select(schema => (short)schema.MinSchema); }
        }

        /// <summary>
        /// The table of that name, or null.
        /// </summary>
        public TableBase FindTable(string name)
        {
            return tables.FirstOrDefault(table => table.Name == name);
        }

        internal static SchemaStorage Load()
        {
            // The resource name follows the namespace and folder. If the file is moved or renamed,
            // no stream is found and loading fails.
            using (var stream = typeof(SchemaStorage).Assembly.GetManifestResourceStream("Tordadex.MsiEditor.Schema.Schema.xml"))
            {
                return new SchemaStorage(XElement.Load(stream));
            }
        }

        /// <summary>
        /// Columns="Name s72*; Data v0": name and IDT type, "*" for a key column.
        /// </summary>
        private static TableBase ReadTable(XElement element)
        {
            // "Name s72*" splits into "Name" and "s72*", giving type "s72" and a key column.
            // Entries need exactly one space between name and type, and no trailing ';'.
            var columns = ((string)element.Attribute("Columns")).Split(';').Select(column => column.Trim().Split(' '))
                .Select(parts => new ColumnBase(parts[0], parts[1].TrimEnd('*'), parts[1].EndsWith("*")));
            return new TableBase((string)element.Attribute("Name"), int.Parse((string)element.Attribute("MinSchema"), CultureInfo.InvariantCulture), columns);
        }
    }
}
