using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using MSILayer;

namespace Tordadex.MsiEditor
{
    /// <summary>
    /// Type, size and nullability of a column, from its IDT type string ("s72", "I2", "v0", ...).
    /// </summary>
    public class MsiColumnInfo
    {
        public MsiColumnInfo(MSIColumnInfo info)
        {
            IsRequired = !info.IsNullable;
            Size = (int)info.Length;
            switch (info.Type)
            {
                case MSIColumnInfo.ColumnType.Integer:
                    Type = info.Length == 2 ? typeof(short) : typeof(int);
                    break;
                case MSIColumnInfo.ColumnType.Binary:
                    Type = typeof(MsiBinary);
                    break;
                default:
                    Type = typeof(string);
                    break;
            }
        }

        public bool IsRequired { get; private set; }

        /// <summary>
        /// Characters of a string column (0 for no limit), bytes of an integer one.
        /// </summary>
        public int Size { get; private set; }

        /// <summary>
        /// short, int, string or MsiBinary: the type of the cell values.
        /// </summary>
        public Type Type { get; private set; }
    }

    /// <summary>
    /// A column of a table.
    /// </summary>
    public partial class MsiColumn
    {
        public MsiColumn(string columnName, MsiColumnInfo columnInfo, bool isKeyColumn, int indexOf, bool isReadOnly = false)
        {
            ColumnName = columnName;
            ColumnInfo = columnInfo;
            IsKeyColumn = isKeyColumn;
            IndexOf = indexOf;
            IsReadOnly = isReadOnly;
        }

        public string ColumnName { get; private set; }

        public MsiColumnInfo ColumnInfo { get; private set; }

        public Type DataType
        {
            get { return ColumnInfo.Type; }
        }

        /// <summary>
        /// Position of the column in its table, from 0.
        /// </summary>
        public int IndexOf { get; private set; }

        public bool IsKeyColumn { get; private set; }

        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// The value as this column stores it: DBNull for null or empty, a short, int, string or
        /// MsiBinary otherwise. Text is parsed for integer columns, e.g. "5" gives 5.
        /// </summary>
        public object Convert(object value)
        {
            if (value == null || value == DBNull.Value || value as string == string.Empty)
            {
                return DBNull.Value;
            }

            if (DataType == typeof(short))
            {
                return System.Convert.ToInt16(value, CultureInfo.InvariantCulture);
            }

            if (DataType == typeof(int))
            {
                return System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            }

            if (DataType == typeof(MsiBinary))
            {
                var binary = value as MsiBinary;
                if (binary == null)
                {
                    throw new ArgumentException(string.Format("Column '{0}' takes only binary values.", ColumnName));
                }

                return binary;
            }

            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return ColumnName;
        }
    }

    /// <summary>
    /// The columns of a table in their order; the string indexer gives null for an unknown name.
    /// </summary>
    public class MsiColumnCollection : ReadOnlyCollection<MsiColumn>
    {
        public MsiColumnCollection(IList<MsiColumn> columns)
            : base(columns)
        {
        }

        public MsiColumn this[string columnName]
        {
            get { return this.FirstOrDefault(column => column.ColumnName == columnName); }
        }
    }
}
