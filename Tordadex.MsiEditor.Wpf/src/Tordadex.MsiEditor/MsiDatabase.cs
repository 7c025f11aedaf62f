using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MSILayer;
using Tordadex.MsiEditor.Exceptions;

namespace Tordadex.MsiEditor
{
    /// <summary>
    /// The package file the model works on, through MSILayer's Facade and MSIAPI: reads tables and
    /// writes each change with a parameterised SQL statement.
    /// </summary>
    internal sealed class MsiDatabase : IDisposable
    {
        /// <summary>
        /// MsiDatabaseGenerateTransform result that GenerateTransform treats as "no difference". It
        /// is compared through a uint cast rather than as an MSIERROR value.
        /// </summary>
        private const uint ErrorNoData = 232;

        private readonly Facade facade;

        private readonly string streamFolder;

        public MsiDatabase(string filePath, string streamFolder)
        {
            facade = Facade.CreateFacade(filePath, false);
            // A null facade means the file could not be opened as a package, so no MsiDatabase
            // exists without a valid handle.
            if (facade == null)
            {
                throw new MsiException(string.Format("'{0}' is not a Windows Installer package.", filePath));
            }

            this.streamFolder = streamFolder;
        }

        public IntPtr Handle
        {
            get { return facade.Handle; }
        }

        public List<string> GetTableNames()
        {
            var names = new List<string>();
            // MSIRecord reads fields only through this map, so the single column of _Tables must
            // be described even for a catalog query.
            Query("SELECT `Name` FROM `_Tables`", null, record => names.Add(record["Name"].StringData), new Dictionary<string, MSIColumnInfo> { { "Name", new MSIColumnInfo("s64", true) } });
            return names;
        }

        /// <summary>
        /// The table's columns in order; a table without primary key columns (a catalog table)
        /// takes its first column as the key.
        /// </summary>
        public List<MsiColumn> GetColumns(string table, out Dictionary<string, MSIColumnInfo> fields)
        {
            fields = facade.GetTableFields(table);
            if (fields == null || fields.Count == 0)
            {
                throw new MsiException(string.Format("Table '{0}' cannot be read.", table));
            }

            var keys = facade.GetPrimaryKeys(table);
            bool noKeys = keys.Count == 0;
            // The index is the column's position in the record. A catalog table has no primary
            // keys, so its first column stands in as the key and rows can still be found by key.
            return fields.Select((field, index) => new MsiColumn(field.Key, new MsiColumnInfo(field.Value), keys.Contains(field.Key) || (noKeys && index == 0), index)).ToList();
        }

        public List<object[]> ReadRows(string table, IList<MsiColumn> columns, Dictionary<string, MSIColumnInfo> fields)
        {
            var rows = new List<object[]>();
            // readStreams makes binary cells carry only their size. The bytes stay in the package
            // until ExportStream copies them.
            Query("SELECT * FROM `" + table + "`", null, record => rows.Add(columns.Select(column => ReadValue(record, column)).ToArray()), fields, true);
            return rows;
        }

        public void Insert(MsiTable table, object[] values)
        {
            // Values are bound positionally, so the array must match table.Columns in count and
            // order.
            Execute(string.Format("INSERT INTO `{0}` ({1}) VALUES ({2})", table.TableName, string.Join(", ", table.Columns.Select(Quote)), string.Join(", ", table.Columns.Select(c => "?"))), values);
        }

        public void Update(MsiTable table, MsiColumn column, object value, object[] keys)
        {
            // The new value binds to the first "?" and the keys follow in KeyColumns order, the
            // same order KeyCondition writes them.
            Execute(string.Format("UPDATE `{0}` SET {1} = ? WHERE {2}", table.TableName, Quote(column), KeyCondition(table)), new[] { value }.Concat(keys).ToArray());
        }

        public void Delete(MsiTable table, object[] keys)
        {
            Execute(string.Format("DELETE FROM `{0}` WHERE {1}", table.TableName, KeyCondition(table)), keys);
        }

        /// <summary>
        /// Copies the bytes of the row's stream cells kept in the package to files, so that the
        /// row can be written again after it left the package.
        /// </summary>
        public void KeepStreams(MsiTable table, MsiRow row)
        {
            foreach (var column in table.Columns.Where(c => c.DataType == typeof(MsiBinary)))
            {
                var binary = row[column.IndexOf] as MsiBinary;
                // Only cells whose bytes live in the package are copied. Null cells and cells
                // already backed by a source file are skipped.
                if (binary != null && binary.SourceFile == null)
                {
                    binary.StoredCopy = Path.Combine(streamFolder, Guid.NewGuid().ToString("N"));
                    // The SELECT finds the cell by its keys, so this must run while the row is
                    // still in the package.
                    ExportStream(table, column, row.Keys, binary.StoredCopy);
                }
            }
        }

        /// <summary>
        /// Writes the bytes of one stream cell to a file.
        /// </summary>
        public void ExportStream(MsiTable table, MsiColumn column, object[] keys, string filePath)
        {
            string sql = string.Format("SELECT {0} FROM `{1}` WHERE {2}", Quote(column), table.TableName, KeyCondition(table));
            using (var output = File.Create(filePath))
            {
                // With onHandle set, Query passes the raw record handle and builds no MSIRecord.
                // If no row matches the keys, the file is left empty.
                Query(sql, keys, null, null, false, hRecord =>
                {
                    var buffer = new byte[65536];
                    uint read;
                    do
                    {
                        // pcbDataBuf is the buffer size going in and the byte count coming out, so
                        // it is reset before every call.
                        read = (uint)buffer.Length;
                        // Field 1 is the only column the SELECT names. A read of 0 bytes means the
                        // stream is exhausted and ends the loop.
                        var err = MsiRecordReadStream(hRecord, 1, buffer, ref read);
                        if (err != 0)
                        {
                            throw new MsiException(string.Format("Stream of {0}.{1} cannot be read ({2}).", table.TableName, column.ColumnName, err));
                        }

                        output.Write(buffer, 0, (int)read);
                    }
                    while (read > 0);
                });
            }
        }

        public void Execute(string sql, object[] parameters)
        {
            IntPtr view;
            // The record is made before the view, so the finally block frees it even when opening
            // the view fails. The parameters must not be null; an empty array gives a record with
            // no fields.
            IntPtr record = CreateRecord(parameters);
            try
            {
                var err = MSIAPI.MsiDatabaseOpenView(Handle, sql, out view);
                if (err != MSIERROR.ERROR_SUCCESS)
                {
                    throw new MsiException(string.Format("{0}: {1}", sql, err));
                }

                err = MSIAPI.MsiViewExecute(view, record);
                // The view is closed before the result is checked, so a failed statement does not
                // leave it open.
                MSIAPI.MsiViewClose(view);
                MSIAPI.MsiCloseHandle(view);
                if (err != MSIERROR.ERROR_SUCCESS)
                {
                    throw new MsiException(string.Format("{0}: {1}", sql, err));
                }
            }
            finally
            {
                MSIAPI.MsiCloseHandle(record);
            }
        }

        public void Commit()
        {
            // Changes made through Execute stay in the open database and reach the file only here.
            var err = facade.Commit();
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                throw new MsiException(string.Format("The package cannot be written ({0}).", err));
            }
        }

        public void ApplyTransform(string transformFilePath)
        {
            // 0 suppresses no error conditions, so any conflict between the transform and the
            // package makes the apply fail.
            var err = MSIAPI.MsiDatabaseApplyTransform(Handle, transformFilePath, 0);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                throw new MsiApplyTransformException(string.Format("Transform '{0}' cannot be applied ({1}).", transformFilePath, err));
            }
        }

        /// <summary>
        /// Writes the differences between this package and the reference file as a transform with
        /// its summary information; no difference throws MsiException.
        /// </summary>
        public void GenerateTransform(string referenceFilePath, string transformFilePath)
        {
            var reference = Facade.CreateFacade(referenceFilePath, true);
            if (reference == null)
            {
                throw new MsiException(string.Format("'{0}' cannot be opened.", referenceFilePath));
            }

            try
            {
                var err = MSIAPI.MsiDatabaseGenerateTransform(Handle, reference.Handle, transformFilePath);
                // Checked before the success test so that "no difference" gets its own message.
                // Summary information is written only after a successful generate.
                if ((uint)err == ErrorNoData)
                {
                    throw new MsiException("The package does not differ from " + referenceFilePath);
                }

                if (err == MSIERROR.ERROR_SUCCESS)
                {
                    err = MSIAPI.MsiCreateTransformSummaryInfo(Handle, reference.Handle, transformFilePath, MsiTransformError.None, MsiTransformValidate.None);
                }

                if (err != MSIERROR.ERROR_SUCCESS)
                {
                    throw new MsiException(string.Format("Transform '{0}' cannot be written ({1}).", transformFilePath, err));
                }
            }
            finally
            {
                // The reference package is released on every path, including the throws above.
                reference.Dispose();
            }
        }

        public SummaryInfo GetSummaryInfo()
        {
            SummaryInfo info;
            facade.GetSummaryInfo(out info);
            return info;
        }

        public void Dispose()
        {
            facade.Dispose();
        }

        [DllImport("msi.dll")]
        private static extern uint MsiRecordReadStream(IntPtr hRecord, uint iField, byte[] szDataBuf, ref uint pcbDataBuf);

        private static string Quote(MsiColumn column)
        {
            return "`" + column.ColumnName + "`";
        }

        private static string KeyCondition(MsiTable table)
        {
            return string.Join(" AND ", table.KeyColumns.Select(column => Quote(column) + " = ?"));
        }

        private static object ReadValue(MSIRecord record, MsiColumn column)
        {
            var value = record[column.ColumnName];
            if (column.DataType == typeof(MsiBinary))
            {
                var binary = value as BinaryValue;
                // Query sets a BinaryValue only for non-null stream cells, so anything else reads
                // as null.
                return binary == null ? (object)DBNull.Value : binary.Binary;
            }

            if (column.DataType == typeof(string))
            {
                // The package stores no empty strings, so an empty value reads as null, the same
                // as a missing one.
                return string.IsNullOrEmpty(value.StringData) ? (object)DBNull.Value : value.StringData;
            }

            // MSI_NULL_INTEGER is how a null integer cell comes back.
            if (value == null || value.IntegerData == null || value.IntegerData == MSIAPI.MSI_NULL_INTEGER)
            {
                return DBNull.Value;
            }

            // Short columns are boxed as short so the value's type matches column.DataType.
            return column.DataType == typeof(short) ? (object)(short)value.IntegerData.Value : value.IntegerData.Value;
        }

        private static IntPtr CreateRecord(object[] values)
        {
            // Record fields are 1-based: field 1 holds values[0].
            IntPtr record = MSIAPI.MsiCreateRecord((uint)values.Length);
            for (uint field = 1; field <= values.Length; field++)
            {
                object value = values[field - 1];
                var binary = value as MsiBinary;
                // short and int become integers and any other non-null value becomes text. Null
                // and DBNull leave the field null.
                if (value is short || value is int)
                {
                    MSIAPI.MsiRecordSetInteger(record, field, Convert.ToInt32(value));
                }
                else if (binary != null)
                {
                    // Only a binary with a source file gives the field a stream; otherwise the
                    // field stays null.
                    if (binary.SourceFile != null)
                    {
                        MSIAPI.MsiRecordSetStream(record, field, binary.SourceFile);
                    }
                }
                else if (value != null && value != DBNull.Value)
                {
                    MSIAPI.MsiRecordSetString(record, field, value.ToString());
                }
            }

            return record;
        }

        /// <summary>
        /// Runs a SELECT and hands each record on, as MSIRecord (read through fields) or as the
        /// raw handle; binary cells read with readStreams become MsiBinary.
        /// </summary>
        private void Query(string sql, object[] parameters, Action<MSIRecord> onRecord, Dictionary<string, MSIColumnInfo> fields, bool readStreams = false, Action<IntPtr> onHandle = null)
        {
            IntPtr view;
            var err = MSIAPI.MsiDatabaseOpenView(Handle, sql, out view);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                throw new MsiException(string.Format("{0}: {1}", sql, err));
            }

            IntPtr parameterRecord = parameters == null ? IntPtr.Zero : CreateRecord(parameters);
            try
            {
                err = MSIAPI.MsiViewExecute(view, parameterRecord);
                if (err != MSIERROR.ERROR_SUCCESS)
                {
                    throw new MsiException(string.Format("{0}: {1}", sql, err));
                }

                IntPtr hRecord = IntPtr.Zero;
                // The loop ends at the first fetch result other than success.
                while (MSIAPI.MsiViewFetch(view, ref hRecord) == MSIERROR.ERROR_SUCCESS)
                {
                    try
                    {
                        if (onHandle != null)
                        {
                            onHandle(hRecord);
                            // The continue still runs the finally block, so the handle is closed
                            // once the callback returns and must not be kept.
                            continue;
                        }

                        var record = new MSIRecord(hRecord, fields);
                        if (readStreams)
                        {
                            // Fields are numbered from 1 in the order of the map's keys. This
                            // relies on that order matching the column order of the SELECT.
                            uint field = 0;
                            foreach (var name in fields.Keys.ToList())
                            {
                                field++;
                                if (fields[name].Type == MSIColumnInfo.ColumnType.Binary && !MSIAPI.MsiRecordIsNull(hRecord, field))
                                {
                                    // Only the size is read here; the stream itself is not loaded.
                                    record[name] = new BinaryValue(new MsiBinary { Size = MSIAPI.MsiRecordDataSize(hRecord, field) });
                                }
                            }
                        }

                        onRecord(record);
                    }
                    finally
                    {
                        // Each fetched record is closed right after its callback, so neither the
                        // MSIRecord nor the handle may be used later.
                        MSIAPI.MsiCloseHandle(hRecord);
                    }
                }
            }
            finally
            {
                // Runs on every path, including a failed execute.
                MSIAPI.MsiCloseHandle(parameterRecord);
                MSIAPI.MsiViewClose(view);
                MSIAPI.MsiCloseHandle(view);
            }
        }

        /// <summary>
        /// Carries a stream cell through an MSIRecord, which reads only text and numbers.
        /// </summary>
        private class BinaryValue : IMSIValue
        {
            public BinaryValue(MsiBinary binary)
            {
                Binary = binary;
            }

            public MsiBinary Binary { get; private set; }

            public MSIColumnInfo ColumnInfo
            {
                get { return null; }
            }

            public int? IntegerData { get; set; }

            public string StringData { get; set; }
        }
    }
}
