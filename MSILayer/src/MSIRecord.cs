/*
 * Turns a native MSI record handle into a dictionary keyed by column name, reading each field with
 * the MsiRecord* calls. Each field is wrapped as an IMSIValue chosen by its column type.
 * MSIValueInt and MSIValueString both expose an integer view and a string view of one stored
 * value, converting on demand with invariant-culture formatting, so callers can edit either form.
 * The record neither stores nor closes the handle; it copies the values once in the constructor.
 */
using System;
using System.Collections.Generic;

namespace MSILayer
{
    /// <summary>
    /// Represents single record from views obtained via MSDatabase.OpenView
    /// </summary>
    public class MSIRecord : Dictionary<string, IMSIValue>
    {
        public MSIRecord(IntPtr hRecord, Dictionary<string, MSIColumnInfo> fields)
            : base()
        {
            // A zero handle yields an empty record with no keys.
            if (hRecord != IntPtr.Zero)
            {
                // MSI field indices are 1-based, so i is incremented before it is used; the n-th
                // key of fields maps to field n, which requires fields to enumerate in the view's
                // column order.
                uint i = 0;
                foreach (string key in fields.Keys)
                {
                    i++;
                    switch (fields[key].Type)
                    {
                        case MSIColumnInfo.ColumnType.Integer:
                            // A null integer field arrives as MSI_NULL_INTEGER and is stored as null.
                            int value = MSIAPI.MsiRecordGetInteger(hRecord, i);
                            this[key] = new MSIValueInt(value == MSIAPI.MSI_NULL_INTEGER ? (int?)null : value, fields[key]);
                            break;
                        case MSIColumnInfo.ColumnType.String:
                        case MSIColumnInfo.ColumnType.StringLocalizable:
                            this[key] = new MSIValueString(Facade.ReadString(hRecord, i), fields[key]);
                            break;
                        // Binary and Undefined columns still get a key, but with a null value, so
                        // callers must check for null before using an entry.
                        default:
                            this[key] = null;
                            break;
                    }
                }
            }
        }
    }

    class MSIValueInt : IMSIValue
    {
        public MSIValueInt(int? value, MSIColumnInfo colInfo)
        {
            ColumnInfo = colInfo;
            IntegerData = value;
        }

        public MSIColumnInfo ColumnInfo { get; private set; }
        public int? IntegerData { get; set; }

        /// <summary>
        /// Converts integer value to a string for dialogs and table preview
        /// </summary>
        public string StringData
        {
            get
            {
                if (ColumnInfo == null)
                {
                    return string.Empty;
                }
                // A missing integer displays as "0" in a non-nullable column and as an empty
                // string in a nullable one; for example, a null in an I2 column shows as "".
                if (IntegerData == null)
                {
                    if (!ColumnInfo.IsNullable)
                    {
                        return "0";
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return IntegerData.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            set
            {
                // Empty or null input clears the value to null or 0 depending on nullability; the
                // TryParse below then fails and leaves that result in place.
                if (string.IsNullOrEmpty(value))
                {
                    if (ColumnInfo.IsNullable)
                    {
                        IntegerData = null;
                    }
                    else
                    {
                        IntegerData = 0;
                    }
                }
                int v;
                // Non-numeric text such as "abc" fails to parse and leaves IntegerData unchanged,
                // while "42" stores 42.
                if (int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out v))
                {
                    IntegerData = v;
                }
            }
        }

        public override string ToString()
        {
            return StringData;
        }
    }

    class MSIValueString : IMSIValue
    {
        public MSIValueString(string value, MSIColumnInfo colInfo)
        {
            ColumnInfo = colInfo;
            StringData = value;
        }

        public MSIColumnInfo ColumnInfo { get; private set; }

        /// <summary>
        /// Converts string value to a integer for table preview
        /// </summary>
        public int? IntegerData
        {
            get
            {
                // The integer view is derived from StringData on every read: "12" gives 12, while
                // "", null or "x" give null, so this getter never throws.
                if (string.IsNullOrEmpty(StringData))
                {
                    return null;
                }
                else
                {
                    int v;
                    if (int.TryParse(StringData, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.InvariantInfo, out v))
                    {
                        return v;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            set
            {
                // Storing null sets StringData to null, not to an empty string.
                StringData = (value == null) ? null : value.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);

            }
        }

        /// <summary>
        /// Value for records and the "text" attribute of tree nodes
        /// </summary>
        public string StringData { get; set; }

        /// <summary>
        /// Returns null when StringData is null.
        /// </summary>
        public override string ToString()
        {
            return StringData;
        }
    }
}
