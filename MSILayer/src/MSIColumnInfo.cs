using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MSILayer
{
    /// <summary>
    /// Stores MSI table column information
    /// </summary>
    public class MSIColumnInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="colInfo">String which describes the column from IDT file: one character for column type (capital letter means 'nullable'),
        /// and the column length, for example "i2" means "non-nullable integer of 2 bytes"</param>
        /// <param name="isKey">Gets whether the column is primary key</param>
        public MSIColumnInfo(string colInfo, bool isKey)
        {
            // The column type string must match one letter of s, l, i, v and a decimal length,
            // e.g. "S72"; anything else throws FormatException.
            IsKey = isKey;
            Match m = rxIdtType.Match(colInfo);
            if (!m.Success)
            {
                throw new FormatException("Wrong MSI column type format.");
            }
            char colType = m.Groups[1].Value[0];
            // Upper-case letter marks a nullable column, so "I2" is a nullable 2-byte integer and
            // "i4" a non-nullable 4-byte one.
            IsNullable = char.IsUpper(colType);
            uint length;
            // The regex guarantees digits, but a value past uint range still fails here and gives
            // Undefined.
            if (uint.TryParse(m.Groups[2].Value, out length))
            {
                switch (char.ToLowerInvariant(colType))
                {
                    case 's':
                        Type = ColumnType.String;
                        Length = length;
                        break;
                    case 'l':
                        Type = ColumnType.StringLocalizable;
                        Length = length;
                        break;
                    case 'i':
                        Type = ColumnType.Integer;
                        Length = length;
                        // Integers are only 2 or 4 bytes; any other width, e.g. "i3", marks the
                        // column Undefined with length 0.
                        if (Length != 2 && Length != 4)
                        {
                            Type = ColumnType.Undefined;
                            Length = 0;
                        }
                        break;
                    case 'v':
                        // Binary stream columns are only accepted with length 0, as in "v0".
                        Length = length;
                        if (length != 0) // Is this even possible?
                        {
                            Type = ColumnType.Undefined;
                            Length = 0;
                        }
                        else
                        {
                            Type = ColumnType.Binary;
                        }
                        break;
                    default:
                        Type = ColumnType.Undefined;
                        Length = 0;
                        break;
                }
            }
            else
            {
                Type = ColumnType.Undefined;
                Length = 0;
            }
        }

        /// <summary>
        /// Anchored and culture-invariant so the whole string must match and letter checks do not
        /// depend on locale.
        /// </summary>
        static readonly Regex rxIdtType = new Regex("^([slivSLIV])(\\d+)$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Gets whether the column is nullable
        /// </summary>
        public bool IsNullable { get; private set; }

        /// <summary>
        /// Gets the column type
        /// </summary>
        public ColumnType Type { get; private set; }


        /// <summary>
        /// Gets column byte length as specified in MSI database
        /// </summary>
        public uint Length { get; private set; }


        /// <summary>
        /// Gets whether the column belongs to primary key for the table.
        /// </summary>
        public bool IsKey { get; private set; }

        /// <summary>
        /// Column types
        /// </summary>
        public enum ColumnType
        {
            /// <summary>
            /// Undefined means the column type string was not understood; such fields are read as
            /// null.
            /// </summary>
            Undefined = 0,
            String = 1,
            StringLocalizable = 2,
            Integer = 3,
            Binary = 4
        }
    }
}
