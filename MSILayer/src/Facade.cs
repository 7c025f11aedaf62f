/*
 * Wraps one Windows Installer database handle behind MSIAPI calls: reading the Media, Property and
 * Directory tables, listing primary keys and column types, selecting and updating rows of any
 * table, and reading or writing the summary information stream. Instances come only from the
 * CreateFacade overloads, which turn a FileLoadException raised while opening into a null result.
 * Each query method opens a view on Handle, executes it, fetches records one at a time, reads
 * fields through ReadString, and then closes the view and record handles. Changes made through
 * Update and SetSummaryInfo are committed by Commit, or by Dispose, which commits unless
 * readOnlyFlag is set and then closes Handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using BusinessLayer.Common.Utils;

namespace MSILayer
{
    // Facade wrapper for MSI-API
    public class Facade : IDisposable
    {
        /// <summary>
        /// Set only by the path constructor. Dispose reads it to skip the commit for databases
        /// opened read-only, and a facade built from a raw handle keeps the default false.
        /// </summary>
        private readonly bool readOnlyFlag;

        /// <summary>
        /// Opens the file writable, in transacted mode, so nothing is committed until Commit or
        /// Dispose.
        /// </summary>
        private Facade(string file)
            : this(file, false)
        {
        }

        /// <summary>
        /// Opens the database at the given path and throws FileLoadException when MsiOpenDatabase
        /// reports any error; the CreateFacade overloads turn that into null. Handle and
        /// readOnlyFlag are assigned only after the open succeeds.
        /// </summary>
        private Facade(string file, bool readOnly)
        {
            // if we try to open a file with length (path) > MAX_PATH 
            // we will an exception in MsiOpenDatabase 
            // so we use short-path-name instead (8.3) cause we can't use \\?\ prefix.
            if (file.Length > 250)
            {
                // Long paths get the \\?\ prefix only for GetShortPathName. The 8.3 form it
                // returns is short enough for MsiOpenDatabase, which cannot take the prefix
                // itself, so the prefix is taken off again.
                file = "\\\\?\\" + file;
                // The builder's capacity is passed as the buffer size, so GetShortPathName writes
                // the short path into it.
                StringBuilder sb = new StringBuilder(500);
                Win32Api.GetShortPathName(file, sb, sb.Capacity);
                // Replace strips every occurrence of the prefix string, which in a normal path is
                // only the leading one, leaving a plain 8.3 path.
                file = sb.ToString().Replace("\\\\?\\", string.Empty);
            }
            IntPtr dbHandler;
            // A read-only open uses MSIDBOPEN_READONLY. Otherwise MSIDBOPEN_TRANSACT is used, so
            // edits stay pending on the handle until MsiDatabaseCommit is called.
            var err = MSIAPI.MsiOpenDatabase(file, readOnly ? MSIDBOPEN.MSIDBOPEN_READONLY : MSIDBOPEN.MSIDBOPEN_TRANSACT, out dbHandler);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                throw new FileLoadException();
            }
            this.Handle = dbHandler;
            this.readOnlyFlag = readOnly;
        }
        /// <summary>
        /// Adopts an already open database handle without checking it. readOnlyFlag stays false, so
        /// Dispose on this facade commits and then closes the handle, which the facade therefore
        /// takes over.
        /// </summary>
        private Facade(IntPtr hDatabase)
        {
            this.Handle = hDatabase;
        }

        public IntPtr Handle { get; private set; }

        /// <summary>
        /// Returns null instead of throwing when the file cannot be opened, and the database is
        /// opened writable. Exceptions of other types propagate to the caller.
        /// </summary>
        public static Facade CreateFacade(string file)
        {
            try
            {
                return new Facade(file);
            } catch(FileLoadException)
            {
                return null;
            }
        }

        /// <summary>
        /// Works like the single-argument overload but lets the caller choose read-only mode, which
        /// also makes Dispose skip the commit.
        /// </summary>
        public static Facade CreateFacade(string file, bool readOnly)
        {
            try
            {
                return new Facade(file, readOnly);
            }
            catch (FileLoadException)
            {
                return null;
            }
        }

        /// <summary>
        /// Wraps an existing handle; the constructor it calls does no opening of its own.
        /// </summary>
        public static Facade CreateFacade(IntPtr hDatabase)
        {
            try
            {
                return new Facade(hDatabase);
            }
            catch (FileLoadException)
            {
                return null;
            }
        }

        /// <summary>
        /// Commits pending changes first, because closing a transacted database handle does not
        /// commit them. The commit's result is ignored and the handle is closed either way, so the
        /// facade must not be used after Dispose.
        /// </summary>
        public void Dispose()
        {
            if (!readOnlyFlag)
            {
                MSIAPI.MsiDatabaseCommit(this.Handle);
            }
            MSIAPI.MsiCloseHandle(this.Handle);
        }

        // get the list of cabinet files named in the Media table of the .MSI
        public List<string> GetMediaCabinets()
        {
            // Any failure while opening, executing or making the first fetch returns the list as
            // it stands, which is empty at that point.
            var list = new List<string>();
            String query = "SELECT `Cabinet` FROM `Media`";
            IntPtr hView;
            var err = MSIAPI.MsiDatabaseOpenView(this.Handle, query, out hView);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return list;
            }
            err = MSIAPI.MsiViewExecute(hView, IntPtr.Zero);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return list;
            }

            IntPtr hRecord = IntPtr.Zero;
            // When the Media table has no rows, the first fetch returns ERROR_NO_MORE_ITEMS rather
            // than success, so the method returns the empty list here.
            err = MSIAPI.MsiViewFetch(hView, ref hRecord);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return list;
            }

            while (hRecord != IntPtr.Zero)
            {
                String strCabinet = ReadString(hRecord, 1);
                // ReadString gives null for a null Cabinet field, so rows with no cabinet name add
                // nothing; empty names are skipped as well.
                if (!string.IsNullOrEmpty(strCabinet))
                {
                    list.Add(strCabinet);
                }

                // The next fetch replaces hRecord. When the rows run out, the fetch reports a
                // non-success code and the loop ends.
                err = MSIAPI.MsiViewFetch(hView, ref hRecord);
                if (err != MSIERROR.ERROR_SUCCESS)
                {
                    break;
                }
            }

            // The view is closed before its handle is released, and the last record handle fetched
            // is closed along with it.
            MSIAPI.MsiViewClose(hView);
            MSIAPI.MsiCloseHandle(hRecord);
            MSIAPI.MsiCloseHandle(hView);

            return list;
        }

        public string GetProperty(string propertyName)
        {
            IntPtr pHandle;

            // The name is spliced between single quotes in the query text, so a name containing an
            // apostrophe would break the literal; such names return null without running a query.
            // A null name passes this check and is concatenated as an empty literal.
            if (propertyName != null && propertyName.Contains("'"))
            {
                return null;
            }

            // SELECT `Value` FROM `Property` WHERE `Property`= '<name>' 
            String view = "SELECT `Value` FROM `Property` WHERE `Property`= '" + propertyName + "'";
            MSIERROR err = MSIAPI.MsiDatabaseOpenView(Handle, view, out pHandle);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return null;
            }
            err = MSIAPI.MsiViewExecute(pHandle, IntPtr.Zero);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return null;
            }
            IntPtr hRecord = IntPtr.Zero;
            err = MSIAPI.MsiViewFetch(pHandle, ref hRecord);
            // When no property matches, the first fetch does not succeed, and the method closes
            // the view and returns null.
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiViewClose(pHandle);
                MSIAPI.MsiCloseHandle(pHandle);
                return null;
            }

            uint len = 0;
            // The first call passes a null buffer only to learn the value's length, which MSI
            // reports in characters without the terminating null.
            err = MSIAPI.MsiRecordGetString(hRecord, 1, null, ref len);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiViewClose(pHandle);
                MSIAPI.MsiCloseHandle(hRecord);
                MSIAPI.MsiCloseHandle(pHandle);
                return null;
            }

            // One more character makes room for the terminator; for a value of "1033", the length
            // 4 becomes a capacity of 5.
            len++;
            StringBuilder val = new StringBuilder((int)len);
            err = MSIAPI.MsiRecordGetString(hRecord, 1, val, ref len);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiViewClose(pHandle);
                MSIAPI.MsiCloseHandle(hRecord);
                MSIAPI.MsiCloseHandle(pHandle);
                return null;
            }

            // On success, the view, record and view handles are closed in the same order as on the
            // error paths above.
            MSIAPI.MsiViewClose(pHandle);
            MSIAPI.MsiCloseHandle(hRecord);
            MSIAPI.MsiCloseHandle(pHandle);

            return val.ToString();
        }

        public Dictionary<string, string> GetAllProperties()
        {
            // Returns an empty or partial dictionary on failure; failures are not reported
            // separately.
            var properties = new Dictionary<string, string>();

            IntPtr pHandle;
            String view = "SELECT * FROM `Property`";
            MSIERROR err = MSIAPI.MsiDatabaseOpenView(Handle, view, out pHandle);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return properties;
            }
            err = MSIAPI.MsiViewExecute(pHandle, IntPtr.Zero);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return properties;
            }
            IntPtr hRecord = IntPtr.Zero;
            err = MSIAPI.MsiViewFetch(pHandle, ref hRecord);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return properties;
            }

            while (hRecord != IntPtr.Zero)
            {
                // Field 1 is the property name and field 2 its value, following the column order
                // of the Property table as returned by SELECT *.
                string key = ReadString(hRecord, 1);
                string val = ReadString(hRecord, 2);

                // A row with a null or empty name or value ends the whole scan. Rows after it are
                // not read, so the dictionary holds only the properties that came before it.
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(val))
                {
                    break;
                }

                // If a name appears more than once, the later row's value replaces the earlier
                // one.
                if (properties.ContainsKey(key))
                {
                    properties.Remove(key);
                }
                properties[key] = val;

                err = MSIAPI.MsiViewFetch(pHandle, ref hRecord);
                if (err != MSIERROR.ERROR_SUCCESS)
                {
                    break;
                }
            }
          
            MSIAPI.MsiViewClose(pHandle);
            MSIAPI.MsiCloseHandle(hRecord);
            MSIAPI.MsiCloseHandle(pHandle);

            return properties;
        }

        public List<string> GetAllDirectoriesId()
        {
            // Collects the first column of each Directory row, the directory identifier, in fetch
            // order.
            var IDs = new List<string>();

            IntPtr pHandle;
            String view = "SELECT * FROM `Directory`";
            MSIERROR err = MSIAPI.MsiDatabaseOpenView(Handle, view, out pHandle);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return IDs;
            }
            err = MSIAPI.MsiViewExecute(pHandle, IntPtr.Zero);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return IDs;
            }
            IntPtr hRecord = IntPtr.Zero;
            err = MSIAPI.MsiViewFetch(pHandle, ref hRecord);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return IDs;
            }

            while (hRecord != IntPtr.Zero)
            {
                string id = ReadString(hRecord, 1);

                // A null or empty identifier ends the scan early, and identifiers after it are not
                // returned.
                if (string.IsNullOrEmpty(id))
                {
                    break;
                }

                IDs.Add(id);

                err = MSIAPI.MsiViewFetch(pHandle, ref hRecord);
                if (err != MSIERROR.ERROR_SUCCESS)
                {
                    break;
                }
            }

            MSIAPI.MsiViewClose(pHandle);
            MSIAPI.MsiCloseHandle(hRecord);
            MSIAPI.MsiCloseHandle(pHandle);

            return IDs;
        }

        /// <summary>
        /// Returns true only when MSI reports MSICONDITION_TRUE; a temporary table, an unknown
        /// table or an error all give false.
        /// </summary>
        public bool TablePersistent(string table)
        {
            return MSICONDITION.MSICONDITION_TRUE == MSIAPI.MsiDatabaseIsTablePersistent(Handle, table);
        }

        public MSIERROR SetSummaryInfo(SummaryInfo summaryInfo)
        {
            IntPtr pHandle;
            // The third argument is the maximum number of properties this handle may update; the
            // 16 writes below fit within 20.
            var err = MSIAPI.MsiGetSummaryInformation(this.Handle, null, 20, out pHandle);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            // Each write that fails closes the summary handle and returns its error at once, so
            // none of the values set so far reach MsiSummaryInfoPersist.
            err = SetSummaryInfoInt(pHandle, StandardSummaryProperty.PID_CODEPAGE, (int)summaryInfo.Codepage);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            err = SetSummaryInfoString(pHandle, StandardSummaryProperty.PID_TITLE, summaryInfo.Title);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            err = SetSummaryInfoString(pHandle, StandardSummaryProperty.PID_SUBJECT, summaryInfo.Subject);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            err = SetSummaryInfoString(pHandle, StandardSummaryProperty.PID_AUTHOR, summaryInfo.Author);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            err = SetSummaryInfoString(pHandle, StandardSummaryProperty.PID_KEYWORDS, summaryInfo.Keywords);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            err = SetSummaryInfoString(pHandle, StandardSummaryProperty.PID_COMMENTS, summaryInfo.Comments);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            err = SetSummaryInfoString(pHandle, StandardSummaryProperty.PID_LASTAUTHOR, summaryInfo.LastSavedBy);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            err = SetSummaryInfoString(pHandle, StandardSummaryProperty.PID_REVNUMBER, summaryInfo.PackageCode);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            // The three dates are converted to FILETIME and passed by reference, as
            // SetSummaryInfoFileTime requires.
            var lastPrinted = new FILETIME(summaryInfo.LastPrinted);
            err = SetSummaryInfoFileTime(pHandle, StandardSummaryProperty.PID_LASTPRINTED, ref lastPrinted);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            var createtime = new FILETIME(summaryInfo.CreateTime);
            err = SetSummaryInfoFileTime(pHandle, StandardSummaryProperty.PID_CREATE_DTM, ref createtime);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            var lastsaved = new FILETIME(summaryInfo.LastSaved);
            err = SetSummaryInfoFileTime(pHandle, StandardSummaryProperty.PID_LASTSAVE_DTM, ref lastsaved);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            // Schema is stored in PID_PAGECOUNT, and GetSummaryInfo reads it back from there.
            err = SetSummaryInfoInt(pHandle, StandardSummaryProperty.PID_PAGECOUNT, summaryInfo.Schema);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            err = SetSummaryInfoString(pHandle, StandardSummaryProperty.PID_APPNAME, summaryInfo.CreatingApplication);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            err = SetSummaryInfoInt(pHandle, StandardSummaryProperty.PID_SECURITY, (int)summaryInfo.Security);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            // Three flags are packed into the bit values 1, 2 and 4; for example, Compressed and
            // AdminImage set with ShortFilenames clear give 2 | 4 = 6.
            var wordCount = (summaryInfo.ShortFilenames ? 1 : 0) |
                (summaryInfo.Compressed ? 2 : 0) |
                (summaryInfo.AdminImage ? 4 : 0);
            err = SetSummaryInfoInt(pHandle, StandardSummaryProperty.PID_WORDCOUNT, wordCount);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            // Platform and LanguagesString are joined with a semicolon, the layout GetSummaryInfo
            // splits on when it reads the template back.
            err = SetSummaryInfoString(pHandle, StandardSummaryProperty.PID_TEMPLATE, summaryInfo.Platform + ";" + summaryInfo.LanguagesString);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            // Persist writes the changed properties into the database; for a transacted database
            // they still need Commit or Dispose.
            err = MSIAPI.MsiSummaryInfoPersist(pHandle);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return err;
            }
            // Once every earlier step has succeeded, the result of closing the handle becomes the
            // method's result.
            err = MSIAPI.MsiCloseHandle(pHandle);
            return err;
        }

        /// <summary>
        /// Opens the summary stream with an update count of 0, which makes it read-only, and fills
        /// a new SummaryInfo one property at a time. If the stream cannot be opened, summaryInfo is
        /// an empty SummaryInfo and the error is returned.
        /// </summary>
        public MSIERROR GetSummaryInfo(out SummaryInfo summaryInfo)
        {
            IntPtr hSummaryInfo;
            var info = new SummaryInfo();
            var result = MSIAPI.MsiGetSummaryInformation(Handle, null, 0, out hSummaryInfo);
            if (result != MSIERROR.ERROR_SUCCESS)
            {
                summaryInfo = new SummaryInfo();
                return result;
            }
            // Integer properties that cannot be read come back from GetSummaryInfoInt as 0, and
            // string properties as string.Empty, so a missing value does not stop the read.
            info.Codepage = (Int16)GetSummaryInfoInt(hSummaryInfo, StandardSummaryProperty.PID_CODEPAGE);
            info.Title = GetSummaryInfoString(hSummaryInfo, StandardSummaryProperty.PID_TITLE);
            info.Subject = GetSummaryInfoString(hSummaryInfo, StandardSummaryProperty.PID_SUBJECT);
            info.Author = GetSummaryInfoString(hSummaryInfo, StandardSummaryProperty.PID_AUTHOR);
            info.Keywords = GetSummaryInfoString(hSummaryInfo, StandardSummaryProperty.PID_KEYWORDS);
            info.Comments = GetSummaryInfoString(hSummaryInfo, StandardSummaryProperty.PID_COMMENTS);
            info.LastSavedBy = GetSummaryInfoString(hSummaryInfo, StandardSummaryProperty.PID_LASTAUTHOR);
            info.PackageCode = GetSummaryInfoString(hSummaryInfo, StandardSummaryProperty.PID_REVNUMBER);
            info.LastPrinted = GetSummaryInfoDate(hSummaryInfo, StandardSummaryProperty.PID_LASTPRINTED);
            info.CreateTime = GetSummaryInfoDate(hSummaryInfo, StandardSummaryProperty.PID_CREATE_DTM);
            info.LastSaved = GetSummaryInfoDate(hSummaryInfo, StandardSummaryProperty.PID_LASTSAVE_DTM);
            // Read from PID_PAGECOUNT, matching where SetSummaryInfo stores it.
            info.Schema = GetSummaryInfoInt(hSummaryInfo, StandardSummaryProperty.PID_PAGECOUNT);
            info.CreatingApplication = GetSummaryInfoString(hSummaryInfo, StandardSummaryProperty.PID_APPNAME);
            info.Security = (SummuryInfoSecurity)GetSummaryInfoInt(hSummaryInfo, StandardSummaryProperty.PID_SECURITY);
            int wordcount = GetSummaryInfoInt(hSummaryInfo, StandardSummaryProperty.PID_WORDCOUNT);
            // Each flag is one bit of the word count; a word count of 3 sets ShortFilenames and
            // Compressed and leaves AdminImage false.
            info.ShortFilenames = (wordcount & 1) == 1;
            info.Compressed = (wordcount & 2) == 2;
            info.AdminImage = (wordcount & 4) == 4;

            string templateStr = GetSummaryInfoString(hSummaryInfo, StandardSummaryProperty.PID_TEMPLATE);
            // For a template such as "x64;1033,1031", Platform becomes "x64" and Languages becomes
            // [1033, 1031]. When there are more semicolons only the first two parts are used, and
            // entries that do not parse as integers are skipped, so "x64;" yields an empty array.
            if (templateStr.Contains(";"))
            {
                string[] ary = templateStr.Split(';');
                var lst = new List<Int32>();
                info.Platform = ary[0];
                string[] langs = ary[1].Split(',');
                int lng;
                foreach (string strlang in langs)
                {
                    if (Int32.TryParse(strlang, out lng))
                    {
                        lst.Add(lng);
                    }
                }
                info.Languages = lst.ToArray();
            }
            else
            {
                // Without a semicolon the whole string is dropped: Platform is empty and Languages
                // has no entries.
                info.Platform = string.Empty;
                info.Languages = new int[0];
            }

            // Even when closing the handle fails, the values already read are handed back along
            // with that error.
            result = MSIAPI.MsiCloseHandle(hSummaryInfo);
            if (result != MSIERROR.ERROR_SUCCESS)
            {
                summaryInfo = info;
                return result;
            }

            summaryInfo = info;
            return MSIERROR.ERROR_SUCCESS;
        }

        /// <summary>
        /// Writes all pending changes on Handle to the file and returns MSI's result code.
        /// </summary>
        public MSIERROR Commit() { return MSIAPI.MsiDatabaseCommit(Handle); }

        public HashSet<string> GetPrimaryKeys(string tableName)
        {
            var primaryKeys = new HashSet<string>();

            IntPtr pKeys = IntPtr.Zero;
            // The returned record holds the key column names in fields 1 through n; field 0 is not
            // read here.
            var err = MSIAPI.MsiDatabaseGetPrimaryKeys(Handle, tableName, ref pKeys);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pKeys);
                return primaryKeys;
            }

            UInt32 fieldCount = MSIAPI.MsiRecordGetFieldCount(pKeys);
            // A -1 from MsiRecordGetFieldCount arrives as UInt32.MaxValue in this unsigned count,
            // and in that case the empty set is returned.
            if ((fieldCount < 0) || (fieldCount >= UInt32.MaxValue))
            {
                MSIAPI.MsiCloseHandle(pKeys);
                return primaryKeys;
            }
            // Fields are numbered from 1, so the loop runs up to and including fieldCount; a null
            // name from ReadString is added to the set as null.
            for (uint i = 1; i <= fieldCount; i++)
            {
                primaryKeys.Add(ReadString(pKeys, i));
            }

            MSIAPI.MsiCloseHandle(pKeys);
            return primaryKeys;
        }

        /// <summary>
        /// The view is only opened, not executed, and its column names and types are read, with the
        /// table's primary keys marking the key columns. Returns null when the view cannot be
        /// opened, and an empty dictionary when the column information cannot be read.
        /// </summary>
        public Dictionary<string, MSIColumnInfo> GetTableFields(string table)
        {
            IntPtr pHandle;
            // The table name goes into the query unquoted, so it must be a name that MSI SQL
            // accepts as written.
            var err = MSIAPI.MsiDatabaseOpenView(Handle, "SELECT * FROM " + table, out pHandle);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pHandle);
                return null;
            }

            var data = GetFields(pHandle, this.GetPrimaryKeys(table));
            MSIAPI.MsiCloseHandle(pHandle);
            return data;
        }

        /// <summary>
        /// Updates the table row that matches the key fields of the record
        /// </summary>
        /// <param name="table">Table ID</param>
        /// <param name="record">record holding the key values and the new values</param>
        /// <param name="updateFields">fields to write, all non-key fields if null</param>
        /// <returns>error code</returns>
        public MSIERROR Update(string table, MSIRecord record, IEnumerable<string> updateFields = null)
        {
            // The field numbers passed to MsiRecordSetInteger and MsiRecordSetString come from
            // each name's position in this list plus one. So record.Keys must list the columns in
            // the same order that SELECT * returns them for the table.
            List<string> fieldNames = record.Keys.ToList();

            // Key values are spliced into the WHERE clause, so a key value containing an
            // apostrophe makes the update fail with ERROR_FUNCTION_FAILED before any query is
            // built.
            if (fieldNames.Any(field => record[field].ColumnInfo.IsKey && string.Concat(record[field]).Contains("'")))
            {
                return MSIERROR.ERROR_FUNCTION_FAILED;
            }

            // For a File table whose string key File is "a.dll", the query becomes SELECT * FROM
            // File WHERE File='a.dll'; when there are several keys, they are joined with AND.
            string query = "SELECT * FROM " + table + " WHERE ";
            // Integer keys are compared as numbers, string keys as quoted literals.
            List<string> queryKeyPhrases = fieldNames.Where(field => record[field].ColumnInfo.IsKey)
                .Select(field => record[field].ColumnInfo.Type == MSIColumnInfo.ColumnType.Integer
                    ? field + "=" + record[field] : field + "='" + record[field] + "'").ToList();
            query += string.Join(" AND ", queryKeyPhrases);
            // When updateFields is null, every non-key field in the record is written. Each name
            // that is written is looked up in the record and located in fieldNames.
            var fieldsToUpdate = updateFields ?? fieldNames.Where(field => !record[field].ColumnInfo.IsKey);

            IntPtr pView = IntPtr.Zero;
            var err = MSIAPI.MsiDatabaseOpenView(Handle, query, out pView);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pView);
                return err;
            }
            err = MSIAPI.MsiViewExecute(pView, IntPtr.Zero);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pView);
                return err;
            }
            IntPtr pRecord = IntPtr.Zero;
            // Only the first row the key query returns is updated. If no row matches, the fetch
            // fails and its error is returned.
            err = MSIAPI.MsiViewFetch(pView, ref pRecord);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(pRecord);
                MSIAPI.MsiViewClose(pView);
                MSIAPI.MsiCloseHandle(pView);
                return err;
            }
            foreach (var field in fieldsToUpdate)
            {
                switch (record[field].ColumnInfo.Type)
                {
                    case MSIColumnInfo.ColumnType.Integer:
                        // A null integer is written as Int32.MinValue, the value MSI uses for a
                        // null integer field.
                        int int_val = record[field].IntegerData ?? Int32.MinValue;
                        err = MSIAPI.MsiRecordSetInteger(pRecord, (uint)fieldNames.IndexOf(field) + 1, int_val);
                        if (err != MSIERROR.ERROR_SUCCESS)
                        {
                            MSIAPI.MsiCloseHandle(pRecord);
                            MSIAPI.MsiViewClose(pView);
                            MSIAPI.MsiCloseHandle(pView);
                            return err;
                        }
                        break;

                    // Columns of any other type are left as fetched, because the switch has no
                    // case for them.
                    case MSIColumnInfo.ColumnType.String:
                    case MSIColumnInfo.ColumnType.StringLocalizable:
                        err = MSIAPI.MsiRecordSetString(pRecord, (uint)fieldNames.IndexOf(field) + 1, record[field].StringData);
                        if (err != MSIERROR.ERROR_SUCCESS)
                        {
                            MSIAPI.MsiCloseHandle(pRecord);
                            MSIAPI.MsiViewClose(pView);
                            MSIAPI.MsiCloseHandle(pView);
                            return err;
                        }
                        break;
                }
            }

            // MSIMODIFY_UPDATE writes the modified record back to the row it was fetched from; any
            // result other than MSIDBERROR_NOERROR is reported as ERROR_FUNCTION_FAILED.
            var err2 = MSIAPI.MsiViewModify(pView, MSIMODIFY.MSIMODIFY_UPDATE, pRecord);
            if (err2 != MSIDBERROR.MSIDBERROR_NOERROR)
            {
                MSIAPI.MsiCloseHandle(pRecord);
                MSIAPI.MsiViewClose(pView);
                MSIAPI.MsiCloseHandle(pView);
                return MSIERROR.ERROR_FUNCTION_FAILED;
            }
            MSIAPI.MsiCloseHandle(pRecord);
            MSIAPI.MsiViewClose(pView);
            MSIAPI.MsiCloseHandle(pView);
            return MSIERROR.ERROR_SUCCESS;
        }

        /// <summary>
        /// Get MSIRecord from MSI
        /// </summary>
        /// <param name="table">Table ID</param>
        /// <param name="where">where clause, not required</param>
        /// <returns>enumerable MSIRecord</returns>
        public IEnumerable<MSIRecord> Select(string table, string where = null)
        {
            // Because this method is an iterator, none of it runs until the caller starts
            // enumerating, and each step resumes after the last yield. Tables without primary keys
            // yield no records.
            HashSet<string> keys = this.GetPrimaryKeys(table);

            if (keys == null || keys.Count == 0)
            {
                yield break;
            }

            // The where text is appended as raw SQL after WHERE, so quoting its literals is left
            // to the caller.
            string sql = "SELECT * FROM " + table;
            if (!string.IsNullOrEmpty(where))
            {
                sql += " WHERE " + where;
            }
            IntPtr hView;
            var err = MSIAPI.MsiDatabaseOpenView(Handle, sql, out hView);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(hView);
                yield break;
            }
            // Column names, types and key flags are read once, before execution, and shared by
            // every MSIRecord the loop yields.
            var mapFields = GetFields(hView, keys);

            err = MSIAPI.MsiViewExecute(hView, IntPtr.Zero);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(hView);
                yield break;
            }

            IntPtr hRecord = IntPtr.Zero;
            // The finally block also runs when the caller stops enumerating early, so the view
            // and the current record are always closed.
            try
            {
                err = MSIAPI.MsiViewFetch(hView, ref hRecord);
                while (err == MSIERROR.ERROR_SUCCESS)
                {                
                    // hRecord stays open only until the caller asks for the next item; it is then
                    // closed before the next fetch.
                    yield return new MSIRecord(hRecord, mapFields);
                    MSIAPI.MsiCloseHandle(hRecord);
                    err = MSIAPI.MsiViewFetch(hView, ref hRecord);
                }
            }
            finally
            {
                MSIAPI.MsiCloseHandle(hRecord);

                MSIAPI.MsiViewClose(hView);
                MSIAPI.MsiCloseHandle(hView);
            }
            yield break;
        }

        /// <summary>
        /// Returns null for a null field and also when either MSI call fails, so callers cannot
        /// tell a null field from a read error.
        /// </summary>
        internal static String ReadString(IntPtr recordHandler, uint field)
        {
            if (MSIAPI.MsiRecordIsNull(recordHandler, field))
            {
                return null;
            }

            UInt32 len = 0;
            // The first call, with a null buffer, only reports the length in characters, not
            // counting the terminating null.
            var err = MSIAPI.MsiRecordGetString(recordHandler, field, null, ref len);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return null;
            }

            // Adds room for the terminator; a value of "data1.cab" has length 9, so the builder
            // gets a capacity of 10.
            len++;
            var sb = new StringBuilder((int)len);
            err = MSIAPI.MsiRecordGetString(recordHandler, field, sb, ref len);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return null;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Maps each column name of the view to an MSIColumnInfo, using one record of names and one
        /// of type strings, both numbered from 1. Any failure returns the map as it stands, which
        /// is still empty at every exit before the final loop.
        /// </summary>
        private static Dictionary<string, MSIColumnInfo> GetFields(IntPtr hView, ICollection<string> keys)
        {
            var phrec = IntPtr.Zero;
            var fields = new Dictionary<string, MSIColumnInfo>();

            var err = MSIAPI.MsiViewGetColumnInfo(hView, MSICOLINFO.MSICOLINFO_NAMES, ref phrec);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(phrec);
                return fields;
            }
            UInt32 cf = MSIAPI.MsiRecordGetFieldCount(phrec);
            // The same guard as in GetPrimaryKeys, for a -1 count read as unsigned.
            if ((cf < 0) || (cf >= UInt32.MaxValue))
            {
                MSIAPI.MsiCloseHandle(phrec);
                return fields;
            }                
            var fieldNames = new string[cf];
            for (uint i = 0; i < cf; i++)
            {
                // Record fields are numbered from 1, so array slot i holds field i + 1.
                fieldNames[i] = ReadString(phrec, i + 1);
            }
            MSIAPI.MsiCloseHandle(phrec);

            phrec = IntPtr.Zero;
            err = MSIAPI.MsiViewGetColumnInfo(hView, MSICOLINFO.MSICOLINFO_TYPES, ref phrec);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiCloseHandle(phrec);
                return fields;
            }
            // The type record must have as many fields as the name record, or the two cannot be
            // paired and an empty map is returned.
            if (cf != MSIAPI.MsiRecordGetFieldCount(phrec))
            {
                MSIAPI.MsiCloseHandle(phrec);
                return fields;
            }
            for (uint i = 0; i < cf; i++)
            {
                // Each type string, such as s72 or i2, is passed to MSIColumnInfo along with
                // whether the column is one of the primary keys.
                fields[fieldNames[i]] = new MSIColumnInfo(ReadString(phrec, i + 1), 
                    keys.Contains(fieldNames[i]));
            }

            MSIAPI.MsiCloseHandle(phrec);
            return fields;
        }

        /// <summary>
        /// Passes a null buffer and a zero length because only the integer output is wanted; any
        /// failure yields 0.
        /// </summary>
        private int GetSummaryInfoInt(IntPtr hSummaryInfo, StandardSummaryProperty property)
        {
            PropertyDataTypes type;
            Int32 value = 0;
            FILETIME pft = new FILETIME();
            var len = (UInt32)0;
            var err = MSIAPI.MsiSummaryInfoGetProperty(hSummaryInfo, property, out type, out value, ref pft, null, ref len);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return 0;
            }
            return value;
        }

        private MSIERROR SetSummaryInfoInt(IntPtr hSummaryInfo, StandardSummaryProperty property, int value)
        {
            FILETIME pft = new FILETIME();
            // PID_CODEPAGE is written as a two-byte VT_I2 and every other integer property as a
            // four-byte VT_I4; the FILETIME and string arguments are unused placeholders for these
            // types.
            var err = MSIAPI.MsiSummaryInfoSetProperty(hSummaryInfo, property,
                property == StandardSummaryProperty.PID_CODEPAGE ? PropertyDataTypes.VT_I2 : PropertyDataTypes.VT_I4,
                value, ref pft, string.Empty);
            return err;
        }

        private MSIERROR SetSummaryInfoString(IntPtr hSummaryInfo, StandardSummaryProperty property, string value)
        {
            // Strings are written as VT_LPSTR; the integer 0 and the empty FILETIME are ignored
            // for that type.
            FILETIME pft = new FILETIME();
            var err = MSIAPI.MsiSummaryInfoSetProperty(hSummaryInfo, property,
                PropertyDataTypes.VT_LPSTR,
                0, ref pft, value);
            return err;
        }

        private MSIERROR SetSummaryInfoFileTime(IntPtr hSummaryInfo, StandardSummaryProperty property, ref FILETIME value)
        {
            // The FILETIME is passed by reference, with 0 and an empty string filling the unused
            // integer and string slots.
            var err = MSIAPI.MsiSummaryInfoSetProperty(hSummaryInfo, property,
                PropertyDataTypes.VT_FILETIME,
                0, ref value, string.Empty);
            return err;
        }

        private string GetSummaryInfoString(IntPtr hSummaryInfo, StandardSummaryProperty property)
        {
            PropertyDataTypes type;
            Int32 value = 0;
            FILETIME pft = new FILETIME();
            uint len = (UInt32)0;
            StringBuilder sb = new StringBuilder();
            // The first call uses an empty buffer and a length of 0. A non-empty value returns
            // ERROR_MORE_DATA and sets len to the needed length, not counting the terminator.
            var err = MSIAPI.MsiSummaryInfoGetProperty(hSummaryInfo, property, out type, out value, ref pft, sb, ref len);
            if (err == MSIERROR.ERROR_MORE_DATA)
            {
                // Adds one character for the terminator and makes a second call with a buffer of
                // that size; a 6-character title makes len 7.
                len++;
                sb.Clear();
                sb.Capacity = (int)len;
                err = MSIAPI.MsiSummaryInfoGetProperty(hSummaryInfo, property, out type, out value, ref pft, sb, ref len);
            }
            // A failure gives string.Empty instead of null, so templateStr.Contains in
            // GetSummaryInfo receives a string even when the template cannot be read.
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return string.Empty;
            }
            return sb.ToString();
        }

        private DateTime GetSummaryInfoDate(IntPtr hSummaryInfo, StandardSummaryProperty property)
        {
            PropertyDataTypes type;
            Int32 value = 0;
            FILETIME pft = new FILETIME();
            uint len = (UInt32)0;
            StringBuilder sb = new StringBuilder();
            // Only the FILETIME output is used; a failure gives DateTime.MinValue.
            var err = MSIAPI.MsiSummaryInfoGetProperty(hSummaryInfo, property, out type, out value, ref pft, sb, ref len);
            if (err != MSIERROR.ERROR_SUCCESS)
            {
                return DateTime.MinValue;
            }
            // Returns the FILETIME's DateTimeUtc value for the property that was read.
            return pft.DateTimeUtc;
        }
    }
}
