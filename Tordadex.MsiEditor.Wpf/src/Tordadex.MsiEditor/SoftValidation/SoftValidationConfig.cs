using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Tordadex.MsiEditor.SoftValidation
{
    /// <summary>
    /// What kind of value a column holds for soft validation. The names ending in "Column" and the
    /// short ones are two spellings of the same kinds: Identifier is IdentifierColumn, Column is
    /// DefaultDirColumn.
    /// </summary>
    public enum ValidationColumnType
    {
        None,
        IdentifierColumn,
        DefaultDirColumn,
        Identifier = IdentifierColumn,
        Column = DefaultDirColumn
    }

    /// <summary>
    /// The soft validation rules of an XML file (SoftValidationConfig.xml beside the program): the
    /// form of identifiers and DefaultDir values, and which columns hold them.
    /// </summary>
    public class SoftValidationConfig
    {
        private readonly Regex identifier;

        private readonly int identifierMaxLength;

        private readonly string identifierMessage;

        private readonly Regex name;

        private readonly Regex shortName;

        private readonly string defaultDirMessage;

        private readonly Dictionary<string, ValidationColumnType> columnTypes;

        public SoftValidationConfig(string xmlPath)
        {
            var root = XElement.Load(xmlPath);
            var identifierElement = root.Element("Identifier");
            identifier = new Regex((string)identifierElement.Attribute("Pattern"));
            identifierMaxLength = (int)identifierElement.Attribute("MaxLength");
            identifierMessage = (string)identifierElement.Attribute("Message");
            var defaultDir = root.Element("DefaultDir");
            name = new Regex((string)defaultDir.Attribute("NamePattern"));
            shortName = new Regex((string)defaultDir.Attribute("ShortNamePattern"));
            defaultDirMessage = (string)defaultDir.Attribute("Message");
            columnTypes = root.Elements("Column").ToDictionary(
                column => (string)column.Attribute("Table") + "." + (string)column.Attribute("Name"),
                column => (ValidationColumnType)Enum.Parse(typeof(ValidationColumnType), (string)column.Attribute("Type")));
        }

        /// <summary>
        /// Whether the value is an identifier, e.g. "INSTALLDIR" or "_Core.1"; errorText says why
        /// not, and is empty for a valid value.
        /// </summary>
        public bool ValidateIdentifier(string value, out string errorText)
        {
            bool valid = value != null && value.Length <= identifierMaxLength && identifier.IsMatch(value);
            errorText = valid ? string.Empty : identifierMessage;
            return valid;
        }

        /// <summary>
        /// Whether the value is a DefaultDir value, e.g. "PROGRA~1|Program Files", "." or
        /// "App:SOURCE"; a name without "|" is a short name. errorText says why not, and is empty
        /// for a valid value.
        /// </summary>
        public bool ValidateDefaultDirValue(string value, out string errorText)
        {
            bool valid = !string.IsNullOrEmpty(value) && value.Split(':').Length <= 2 && value.Split(':').All(IsDirectoryName);
            errorText = valid ? string.Empty : defaultDirMessage;
            return valid;
        }

        /// <summary>
        /// The kind of the column of the table, None for a column the file does not name.
        /// </summary>
        public ValidationColumnType GetColumnType(string tableName, string columnName)
        {
            ValidationColumnType type;
            return columnTypes.TryGetValue(tableName + "." + columnName, out type) ? type : ValidationColumnType.None;
        }

        /// <summary>
        /// Gives each column of the table its kind (MsiColumn.SoftValidationColumnType).
        /// </summary>
        public void SetColumnTypes(MsiTable table)
        {
            foreach (var column in table.Columns)
            {
                column.SoftValidationColumnType = GetColumnType(table.TableName, column.ColumnName);
            }
        }

        private bool IsDirectoryName(string part)
        {
            var names = part.Split('|');
            return names.Length == 1 ? names[0] == "." || shortName.IsMatch(names[0])
                 : names.Length == 2 && shortName.IsMatch(names[0]) && name.IsMatch(names[1]);
        }
    }

    /// <summary>
    /// Checks of the text of number cells.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// Whether the text holds anything but digits after an optional sign, e.g. "12a" or "1.5".
        /// </summary>
        public static bool CheckIntForChars(string value)
        {
            return !Regex.IsMatch(value, @"^[+-]?[0-9]+$");
        }

        /// <summary>
        /// Whether the text is a number of the type: short, int or long.
        /// </summary>
        public static bool CheckNumForType(string value, Type type)
        {
            short s;
            int i;
            long l;
            return type == typeof(short) ? short.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out s)
                 : type == typeof(int) ? int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)
                 : type == typeof(long) && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out l);
        }
    }
}
