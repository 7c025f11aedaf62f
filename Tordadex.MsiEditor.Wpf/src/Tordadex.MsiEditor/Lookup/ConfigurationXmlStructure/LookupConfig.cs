using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Tordadex.MsiEditor.Lookup.ConfigurationXmlStructure
{
    /// <summary>
    /// The lookup configuration of LookupConfig.xml (embedded in the assembly): how the editor edits
    /// a column, and the standard folders. Made for a package (Msi.LookupConfig), a RootDirectory
    /// also tells whether the package has it.
    /// </summary>
    public class LookupConfig
    {
        private static readonly Lazy<XElement> Document = new Lazy<XElement>(Load);

        private readonly Dictionary<string, MsiXmlColumn> columns;

        public LookupConfig(Msi msi = null)
        {
            columns = Document.Value.Elements("Column").Select(element => new MsiXmlColumn(element))
                              .ToDictionary(column => column.Table + "." + column.Name);
            RootDirectories = Document.Value.Elements("RootDirectory").Select(element => new RootDirectory(element, msi)).ToList();
        }

        public List<RootDirectory> RootDirectories { get; private set; }

        /// <summary>
        /// The configuration of a column, or null when it has none.
        /// </summary>
        public MsiXmlColumn this[string tableName, string columnName]
        {
            get
            {
                MsiXmlColumn column;
                return columns.TryGetValue(tableName + "." + columnName, out column) ? column : null;
            }
        }

        private static XElement Load()
        {
            using (var stream = typeof(LookupConfig).Assembly.GetManifestResourceStream("Tordadex.MsiEditor.Lookup.LookupConfig.xml"))
            {
                return XElement.Load(stream);
            }
        }
    }

    public enum MsiXmlColumnType
    {
        AttributesMask,
        Guid,
        Lookup,
        Numeric,
        SpecialLookup
    }

    /// <summary>
    /// A configured column: its type, the attribute groups of an AttributesMask column and the
    /// tables whose keys a Lookup or SpecialLookup column takes (null when none are named).
    /// </summary>
    public class MsiXmlColumn
    {
        public MsiXmlColumn(XElement element)
        {
            Table = (string)element.Attribute("Table");
            Name = (string)element.Attribute("Name");
            ColumnType = (MsiXmlColumnType)Enum.Parse(typeof(MsiXmlColumnType), (string)element.Attribute("Type"));
            AttributeGroups = element.Elements("Group").Select(group => new AttributeGroup(group)).ToList();
            var references = (string)element.Attribute("References");
            References = references == null ? null : references.Split(' ').ToList();
        }

        public string Table { get; private set; }

        public string Name { get; private set; }

        public MsiXmlColumnType ColumnType { get; private set; }

        public List<AttributeGroup> AttributeGroups { get; private set; }

        public List<string> References { get; private set; }
    }

    /// <summary>
    /// Option: the attributes exclude each other, one value is chosen. Flag: any of them is set.
    /// </summary>
    public enum AttributeGroupType
    {
        Flag,
        Option
    }

    public class AttributeGroup
    {
        public AttributeGroup(XElement element)
        {
            Name = (string)element.Attribute("Name");
            GroupType = (AttributeGroupType)Enum.Parse(typeof(AttributeGroupType), (string)element.Attribute("Type"));
            Attributes = element.Elements("Attribute").Select(attribute => new MsiXmlAttribute(attribute)).ToList();
        }

        public string Name { get; private set; }

        public AttributeGroupType GroupType { get; private set; }

        public List<MsiXmlAttribute> Attributes { get; private set; }
    }

    public class MsiXmlAttribute
    {
        public MsiXmlAttribute(XElement element)
        {
            Name = (string)element.Attribute("Name");
            Value = int.Parse((string)element.Attribute("Value"), CultureInfo.InvariantCulture);
            Description = (string)element.Attribute("Description");
        }

        public string Name { get; private set; }

        public int Value { get; private set; }

        public string Description { get; private set; }
    }
}
