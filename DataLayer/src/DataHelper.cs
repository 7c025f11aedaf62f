/*
 * Runs SQL against a Windows Installer database through the MSI API wrappers: plain statements,
 * parameterized string updates, row inserts, updates and deletes built from field descriptors,
 * reads of one string column, and inserts of a file as a binary stream. Most public methods check
 * the database state, open a view on the query text, execute it and close the handles they opened,
 * largely in finally blocks. Failures go to FormatError, which reads the MSI last-error record and
 * logs it with the query, while the caller gets back the MSI status code. SetData can try
 * UpdateExisting first and insert only when no row matches. Values that hold an apostrophe are
 * written afterwards by UPDATE statements with a ? parameter instead of inline.
 */
using BusinessLayer.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using MSILayer;

namespace DataLayer
{
    /// <summary>
    /// Static helpers only; no instance state is kept, and the logger below is the one shared
    /// member.
    /// </summary>
    public class DataHelper
    {
        /// <summary>
        /// The logger is named after the declaring type, so every message from these methods is
        /// filed under DataHelper.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #region Public methods
        /// <summary>
        /// The result is the status of opening or executing the view; a failure to close the view
        /// is logged but never replaces that status. When the database state is an error, nothing
        /// runs and ERROR_FUNCTION_FAILED comes back.
        /// </summary>
        public static MSIERROR ExecuteQuery(IntPtr hDatabase, string query)
        {
            // Starting at IntPtr.Zero lets the finally block tell whether a view was ever opened.
            IntPtr hView = IntPtr.Zero;
            try
            {
                // This default is returned unchanged when the state check fails.
                MSIERROR error = MSIERROR.ERROR_FUNCTION_FAILED;
                //If the database handle is not NULL, then MsiDatabaseOpenView tries to open the database view.
                if (MSIAPI.MsiGetDatabaseState(hDatabase) != MSIDBSTATE.MSIDBSTATE_Error)
                {
                    //Open the database view
                    error = MSIAPI.MsiDatabaseOpenView(hDatabase, query, out hView);
                    //If no error happens
                    if (error == MSIERROR.ERROR_SUCCESS)
                    {
                        //Executes a first pass over the installation package.
                        error = MSIAPI.MsiViewExecute(hView, IntPtr.Zero);
                        //If there is an error, then format and return the error message.
                        if (error != MSIERROR.ERROR_SUCCESS)
                        {
                            // FormatError's own return value is dropped, so the execute failure
                            // stays in error.
                            FormatError(query, new StringBuilder(), 0);
                        }
                        // The close result goes into a separate variable so it cannot overwrite
                        // the execute status returned below.
                        MSIERROR closeHandleError = MSIAPI.MsiCloseHandle(hView);
                        if (closeHandleError != MSIERROR.ERROR_SUCCESS)
                        {
                            FormatError(query, new StringBuilder(), 0);
                        }
                    }
                    else
                    {
                        FormatError(query, new StringBuilder(), 0);
                    }
                }
                return error;
            }
            catch (OutOfMemoryException)
            {
                // Logs the MSI last error along with the query, then rethrows so the caller still
                // sees the out-of-memory exception.
                FormatError(query, new StringBuilder(), 0);
                throw;
            }
            finally
            {
                // Reached on every exit path, including the rethrow above.
                if (hView != IntPtr.Zero)
                {
                    MSIAPI.MsiCloseHandle(hView);
                }
            }
        }
        /// <summary>
        /// Runs query like the two-argument overload, then for each i runs updSql[i] with values[i]
        /// bound to its single ? marker. The loop is bounded by values.Length, so updSql needs at
        /// least that many entries. The loop runs even when the first query failed, and the
        /// returned status is that of the last step.
        /// </summary>
        public static MSIERROR ExecuteQuery(IntPtr hDatabase, string query, string[] updSql, string[] values)
        {
            IntPtr hView = IntPtr.Zero;
            IntPtr hRecord = IntPtr.Zero;
            try
            {
                MSIERROR error = MSIERROR.ERROR_FUNCTION_FAILED;
                //If the database handle is not NULL, then MsiDatabaseOpenView tries to open the database view.
                if (MSIAPI.MsiGetDatabaseState(hDatabase) != MSIDBSTATE.MSIDBSTATE_Error)
                {
                    //Open the database view
                    error = MSIAPI.MsiDatabaseOpenView(hDatabase, query, out hView);
                    //If no error happens
                    if (error == MSIERROR.ERROR_SUCCESS)
                    {
                        //Executes a first pass over the installation package.
                        error = MSIAPI.MsiViewExecute(hView, IntPtr.Zero);
                        //If there is an error, then format and return the error message.
                        if (error != MSIERROR.ERROR_SUCCESS)
                        {
                            FormatError(query, new StringBuilder(), 0);
                        }
                        MSIERROR closeHandleError = MSIAPI.MsiCloseHandle(hView);
                        if (closeHandleError != MSIERROR.ERROR_SUCCESS)
                        {
                            FormatError(query, new StringBuilder(), 0);
                        }
                    }
                    else
                    {
                        FormatError(query, new StringBuilder(), 0);
                    }

                    // With an empty values array the loop is skipped and the status of the first
                    // query is returned.
                    for (int i = 0; i < values.Length; i++)
                    {
                        error = MSIAPI.MsiDatabaseOpenView(hDatabase, updSql[i], out hView);
                        // A one-field record: field 1 feeds the one ? marker in updSql[i].
                        hRecord = MSIAPI.MsiCreateRecord(1);
                        error = MSIAPI.MsiRecordSetString(hRecord, 1, values[i]);
                        // When the string cannot be set, the loop stops and that status is
                        // returned; the record handle is released by the finally block.
                        if (error != MSIERROR.ERROR_SUCCESS)
                        { 
                            break; 
                        }
                        //If no error happens
                        if (error == MSIERROR.ERROR_SUCCESS)
                        {
                            //Executes a first pass over the installation package.
                            error = MSIAPI.MsiViewExecute(hView, hRecord);
                            //If there is an error, then format and return the error message.
                            if (error != MSIERROR.ERROR_SUCCESS)
                            {
                                // The failing statement, not the first query, is logged here.
                                FormatError(updSql[i], new StringBuilder(), 0);
                            }
                            MSIERROR closeHandleError = MSIAPI.MsiCloseHandle(hView);
                            if (closeHandleError != MSIERROR.ERROR_SUCCESS)
                            {
                                FormatError(query, new StringBuilder(), 0);
                            }
                        }
                        else
                        {
                            FormatError(updSql[i], new StringBuilder(), 0);
                        }
                        // Each record is released before the next iteration creates another one.
                        if (hRecord != IntPtr.Zero)
                        {
                            MSIAPI.MsiCloseHandle(hRecord);
                        }
                    }
                }
                // For example, with two values where the second update fails on execute, the
                // failure code of that second execute is returned.
                return error;
            }
            catch (OutOfMemoryException)
            {
                // As in the first overload, logs and rethrows.
                FormatError(query, new StringBuilder(), 0);
                throw;
            }
            finally
            {
                // Closes whichever record and view handles were still held when the method left.
                if (hRecord != IntPtr.Zero)
                {
                    MSIAPI.MsiCloseHandle(hRecord);
                }
                if (hView != IntPtr.Zero)
                {
                    MSIAPI.MsiCloseHandle(hView);
                }
            }
        }
        /// <summary>
        /// Describes one column for SetData and UpdateExisting: key columns build the WHERE clause
        /// and the rest are written as data. Type is compared with "Num" and "Str" as exact strings
        /// in most methods, but in lower case in the RecordAction overload.
        /// </summary>
        public struct SqlConstructor
        {
            public string Field { get; set; }//Field name
            public string Type { get; set; }//Str or Num
            public bool IsKey { get; set; }
            public string Value { get; set; }
            /// <summary>
            /// Set by UpdateExisting to the 1-based position of this field in its SELECT list, so
            /// the fetched record can be written field by field.
            /// </summary>
            internal uint QueryPos { get; set; }//Position in the query
        }
        /// <summary>
        /// Insert values in DB
        /// </summary>
        /// <param name="hDatabase">Handle to DB</param>
        /// <param name="table">table name</param>
        /// <param name="values">values</param>
        public static MSIERROR SetData(IntPtr hDatabase, string table, SqlConstructor[] values)
        {
            // Plain insert: passing false skips the attempt to update an existing row.
            return SetData(hDatabase, table, values, false);
        }

        /// <summary>
        /// Holds a parameterized UPDATE and the raw value that fills its ? marker once the INSERT
        /// has run.
        /// </summary>
        struct UpdSql
        {
            public string Sql { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Builds an INSERT from values and a WHERE clause from the key fields. When updateExisting
        /// is true, UpdateExisting runs first, and the INSERT follows only when it reports
        /// ERROR_NO_MORE_ITEMS, meaning no row matched. Any other result, success included, is
        /// returned at once.
        /// </summary>
        public static MSIERROR SetData(IntPtr hDatabase, string table, SqlConstructor[] values, bool updateExisting)
        {
            IntPtr hView = IntPtr.Zero;
            IntPtr hRecord = IntPtr.Zero;
            // Declared outside the try so the OutOfMemoryException handler can log the statement
            // that was built.
            string sql = "";
            
            try
            {
                List<UpdSql> updSql = new List<UpdSql>();

                //format the insert statement
                string fields = "INSERT INTO " + table + " (";
                string data = " VALUES (";
                string updFields = "UPDATE " + table + " SET ";
                string updData = " WHERE ";
                // For key Name (Str, "A") and Id (Num, "5") this gives " WHERE `Name` = 'A' AND
                // `Id` = 5 AND ".
                foreach (SqlConstructor sub in values)
                {
                    if (sub.IsKey)
                    {
                        updData += "`" + sub.Field + "`" + (sub.Type == "Num" ? " = " + sub.Value + " AND " : " = '" + sub.Value + "' AND ");
                    }
                }
                // Cuts the trailing five-character " AND ", so at least one key field is expected.
                updData = updData.Substring(0, updData.Length - 5);
                MSIERROR error = MSIERROR.ERROR_FUNCTION_FAILED;
                if (updateExisting)
                {
                    // Its return value is checked right away; from here on error is reset before
                    // the INSERT runs.
                    error = UpdateExisting(hDatabase, table, values);
                    if (error != MSIERROR.ERROR_NO_MORE_ITEMS)
                    {
                        return error;
                    }
                }
                foreach (SqlConstructor sub in values)
                {
                    // Any Type other than exactly "Num" is treated as text and quoted.
                    bool nonumeric = sub.Type.CompareTo("Num") != 0;

                    //check if sub.Value has an apostroph
                    //if it has, you need a question mark as a placeholder for the raw data
                    string val = sub.Value;
                    // A value with an apostrophe would break the quoted literal, so the INSERT
                    // gets a single space and the real value is queued for a parameterized UPDATE
                    // of the same row, found through updData.
                    if (!String.IsNullOrEmpty(val))
                    {
                        if (val.Contains("'"))
                        {
                            UpdSql updItem = new UpdSql();
                            updItem.Sql = updFields + "`" + sub.Field + "`" + " = ?" + updData;
                            updItem.Value = val;
                            updSql.Add(updItem);
                            val = " ";
                        }
                    }

                    fields += "`" + sub.Field + "`, ";
                    // Text and empty values are quoted and non-empty numbers are not: Str "abc"
                    // gives 'abc', Num "5" gives 5, and Num "" gives ''.
                    data += string.Format("{0}{1}{0}, ",
                        (nonumeric || String.IsNullOrEmpty(val)) ? "'" : "", val);
                }
                // Cuts the trailing ", " from both lists, e.g. "INSERT INTO T (`Id`, `Name`)
                // VALUES (5, 'abc')".
                sql = fields.Substring(0, fields.Length - 2) + ")" + data.Substring(0, data.Length - 2) + ")";

                // Reset so that the state check below, not the UpdateExisting result, decides the
                // default.
                error = MSIERROR.ERROR_FUNCTION_FAILED;
                //If the database handle is not NULL, then MsiDatabaseOpenView tries to open the database view.
                if (MSIAPI.MsiGetDatabaseState(hDatabase) != MSIDBSTATE.MSIDBSTATE_Error)
                {
                    //Open the database view
                    error = MSIAPI.MsiDatabaseOpenView(hDatabase, sql, out hView);
                    //If no error happens
                    if (error == MSIERROR.ERROR_SUCCESS)
                    {
                        //Executes a first pass over the installation package.
                        error = MSIAPI.MsiViewExecute(hView, IntPtr.Zero);
                        //If there is an error, then format and return the error message.
                        if (error != MSIERROR.ERROR_SUCCESS)
                        {
                            FormatError(sql, new StringBuilder(), 0);
                        }
                        MSIERROR closeHandleError = MSIAPI.MsiCloseHandle(hView);
                        if (closeHandleError != MSIERROR.ERROR_SUCCESS)
                        {
                            FormatError(sql, new StringBuilder(), 0);
                        }
                    }
                    else
                    {
                        FormatError(sql, new StringBuilder(), 0);
                    }

                    // The queued updates run only after a successful INSERT, because each one finds
                    // its row through the key values that the INSERT has just written.
                    if (updSql.Count > 0 && error == MSIERROR.ERROR_SUCCESS)
                    {
                        // The updates run in the order their fields appear in values.
                        foreach (UpdSql item in updSql)
                        {
                            error = MSIAPI.MsiDatabaseOpenView(hDatabase, item.Sql, out hView);
                            hRecord = MSIAPI.MsiCreateRecord(1);
                            error = MSIAPI.MsiRecordSetString(hRecord, 1, item.Value);
                            // When the string cannot be set, the remaining updates are skipped and
                            // this status is returned.
                            if (error != MSIERROR.ERROR_SUCCESS)
                            {
                                break;
                            }
                            //If no error happens
                            if (error == MSIERROR.ERROR_SUCCESS)
                            {
                                //Executes a first pass over the installation package.
                                error = MSIAPI.MsiViewExecute(hView, hRecord);
                                //If there is an error, then format and return the error message.
                                if (error != MSIERROR.ERROR_SUCCESS)
                                {
                                    FormatError(item.Sql, new StringBuilder(), 0);
                                }
                                MSIERROR closeHandleError = MSIAPI.MsiCloseHandle(hView);
                                if (closeHandleError != MSIERROR.ERROR_SUCCESS)
                                {
                                    FormatError(item.Sql, new StringBuilder(), 0);
                                }
                            }
                            else
                            {
                                FormatError(item.Sql, new StringBuilder(), 0);
                            }
                            // The record is released per item so each UPDATE gets a fresh one.
                            if (hRecord != IntPtr.Zero)
                            {
                                MSIAPI.MsiCloseHandle(hRecord);
                            }
                        }
                    }
                }
                // The result is the INSERT status, or the status of the last queued update when
                // there were any.
                return error;
            }
            catch (OutOfMemoryException)
            {
                FormatError(sql, new StringBuilder(), 0);
                throw;
            }
            finally
            {
                if (hRecord != IntPtr.Zero)
                {
                    MSIAPI.MsiCloseHandle(hRecord);
                }
                if (hView != IntPtr.Zero)
                {
                    MSIAPI.MsiCloseHandle(hView);
                }
            }
        }

        /// <summary>
        /// Builds a single INSERT, UPDATE or DELETE from values, chosen by action, and runs it
        /// without the database state check the other methods make. Ignore does nothing and reports
        /// success.
        /// </summary>
        public static MSIERROR SetData(IntPtr hDatabase, string table, SqlConstructor[] values, RecordAction action)
        {
            if (action == RecordAction.Ignore)
            {
                return MSIERROR.ERROR_SUCCESS;
            }
            // When any text value holds an apostrophe, Update and Insert go to the paths above,
            // which do not put that value inline. Delete does not branch here and uses the inline
            // statement below.
            if (values.Any(item => item.Type.ToLower() != "num" && !string.IsNullOrEmpty(item.Value) && item.Value.Contains('\'')))
            {
                if (action == RecordAction.Update)
                {
                    var returnValue = UpdateExisting(hDatabase, table, values);
                    return returnValue;
                }
                if (action == RecordAction.Insert)
                {
                    var returnValue = SetData(hDatabase, table, values);
                    return returnValue;
                }
            }

            // If action matches none of the cases, sql stays empty and is passed to the open-view
            // call as is.
            string sql = String.Empty;
            switch (action)
            {
                //format the insert statement
                case RecordAction.Insert:
                    string fields = string.Join(",", values.Select(val => "`" + val.Field + "`"));
                    // Non-empty numbers go in unquoted and everything else in quotes, e.g. Num ""
                    // becomes '' and Str "x" becomes 'x'.
                    string data =
                        string.Join(",",
                            values.Select(
                                val =>
                                (val.Type.ToLower() == "num")
                                    ? String.IsNullOrEmpty(val.Value) ? "'" + val.Value + "'" : val.Value
                                    : "'" + val.Value + "'"));

                    sql = String.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, fields, data);
                    break;
                case RecordAction.Update:
                    // Key fields joined with AND, e.g. `Id`=5 AND `Name`='A'; empty numeric keys
                    // compare against ''.
                    string updateFilter =
                        string.Join(" AND ",
                            values.Where(val => val.IsKey).Select(val =>
                            {
                                if (val.Type.ToLower() == "num")
                                {
                                    return "`" + val.Field + "`=" + (String.IsNullOrEmpty(val.Value) ? "''" : val.Value);
                                }
                                return "`" + val.Field + "`='" + val.Value + "'";
                            }));
                    // Non-key fields become the comma-separated SET list using the same quoting
                    // rules as the filter.
                    string updateSet =
                        string.Join(",",
                            values.Where(val => !val.IsKey).Select(val =>
                            {
                                if (val.Type.ToLower() == "num")
                                {
                                    return "`" + val.Field + "`=" + (String.IsNullOrEmpty(val.Value) ? "''" : val.Value);
                                }
                                return "`" + val.Field + "`='" + val.Value + "'";
                            }));
                    sql = String.Format("UPDATE {0} SET {1} WHERE {2}", table, updateSet, updateFilter);
                    break;
                case RecordAction.Delete:
                    string deleteFilter =
                        string.Join(" AND ",
                            values.Where(val => val.IsKey).Select(val =>
                            {
                                if (val.Type.ToLower() == "num")
                                {
                                    return "`" + val.Field + "`=" + (String.IsNullOrEmpty(val.Value) ? "''" : val.Value);
                                }
                                return "`" + val.Field + "`='" + val.Value + "'";
                            }));
                    // Deletes every row that matches all key fields.
                    sql = String.Format("DELETE FROM {0} WHERE {1}", table, deleteFilter);
                    break;
            }

            MSIERROR error = MSIERROR.ERROR_FUNCTION_FAILED;

            IntPtr hView = IntPtr.Zero;
            try
            {
                // A failed open returns directly; the finally block still runs.
                error = MSIAPI.MsiDatabaseOpenView(hDatabase, sql, out hView);
                if (error != MSIERROR.ERROR_SUCCESS)
                {
                    return error;
                }
                error = MSIAPI.MsiViewExecute(hView, IntPtr.Zero);
                if (error != MSIERROR.ERROR_SUCCESS)
                {
                    // The view is closed before the execute failure is returned, and its close
                    // status is ignored.
                    MSIAPI.MsiViewClose(hView);
                    return error;
                }
                // Closing the view releases the executed statement; this result is what a
                // successful run returns.
                error = MSIAPI.MsiViewClose(hView);
                if (error != MSIERROR.ERROR_SUCCESS)
                {
                    return error;
                }
            }
            catch
            {
                // Any exception is swallowed and the last status reached is returned,
                // ERROR_FUNCTION_FAILED when the open call itself threw.
                return error;
            }
            finally
            {
                // Runs on every path, including the early returns above.
                MSIAPI.MsiCloseHandle(hView);
            }

            return error;
        }

        /// <summary>
        /// Selects every field of values from table, filtered by the key fields, fetches the first
        /// matching row, writes the non-key values into that record and saves it with MsiViewModify
        /// UPDATE. A missing row comes back from the fetch as ERROR_NO_MORE_ITEMS, which SetData
        /// takes to mean the row must be inserted. Because QueryPos is written through values[i],
        /// the positions land in the caller's array.
        /// </summary>
        static MSIERROR UpdateExisting(IntPtr hDatabase, string table, SqlConstructor[] values)
        {
            string query = "SELECT ";
            string from = " FROM " + table;
            string where = " WHERE ";
            //Indexes in db records are 1-based
            uint index = 1;
            int i = 0;
            for (; i < values.Length; i++)
            {
                if (values[i].IsKey)
                {
                    where += "`" + values[i].Field + "`" + (values[i].Type == "Num" ? " = " + values[i].Value + " AND " : " = '" + values[i].Value + "' AND ");
                }
                query += "`" + values[i].Field + "`, ";
                // Each field, key or not, takes the next column position, so field i sits at
                // record position i + 1.
                values[i].QueryPos = index++;
            }
            query = query.Substring(0, query.Length - 2);
            where = where.Substring(0, where.Length - 5);
            // For Id (key, Num, "5") and Name (Str) the query is "SELECT `Id`, `Name` FROM T WHERE
            // `Id` = 5".
            query += from + where;
            //query executing
            MSIERROR hResult = MSIERROR.ERROR_FUNCTION_FAILED;
            IntPtr hRec = IntPtr.Zero;
            IntPtr hView = IntPtr.Zero;
            try
            {
                if (MSIAPI.MsiGetDatabaseState(hDatabase) != MSIDBSTATE.MSIDBSTATE_Error)
                {

                    hResult = MSIAPI.MsiDatabaseOpenView(hDatabase, query, out hView);
                    if (hResult == MSIERROR.ERROR_SUCCESS)
                    {
                        hResult = MSIAPI.MsiViewExecute(hView, IntPtr.Zero);
                        if (hResult == MSIERROR.ERROR_SUCCESS)
                        {
                            // Only the first matching row is fetched and updated.
                            hResult = MSIAPI.MsiViewFetch(hView, ref hRec);
                            if (hResult == MSIERROR.ERROR_SUCCESS)
                            {
                                foreach (SqlConstructor value in values)
                                {
                                    if (!value.IsKey)
                                    {
                                        // Stays failed for a Type that is neither "Str" nor "Num",
                                        // which stops the loop.
                                        hResult = MSIERROR.ERROR_FUNCTION_FAILED;
                                        if (value.Type.CompareTo("Str") == 0)
                                        {
                                            hResult = MSIAPI.MsiRecordSetString(hRec, value.QueryPos, value.Value);
                                        }
                                        else
                                        {
                                            if (value.Type.CompareTo("Num") == 0)
                                            {
                                                int parsedValue;
                                                // A numeric value that does not parse as an int
                                                // leaves the failure status and stops the loop.
                                                if (int.TryParse(value.Value, out parsedValue))
                                                {
                                                    hResult = MSIAPI.MsiRecordSetInteger(hRec, value.QueryPos, parsedValue);
                                                }
                                            }
                                        }
                                        //check error
                                        if (hResult != MSIERROR.ERROR_SUCCESS)
                                        {
                                            break;
                                        }
                                    }
                                }
                                if (hResult == MSIERROR.ERROR_SUCCESS)
                                {
                                    // MsiViewModify reports through MSIDBERROR, so any result
                                    // other than no-error becomes ERROR_FUNCTION_FAILED.
                                    if (MSIAPI.MsiViewModify(hView, MSIMODIFY.MSIMODIFY_UPDATE, hRec) != MSIDBERROR.MSIDBERROR_NOERROR)
                                    {
                                        hResult = MSIERROR.ERROR_FUNCTION_FAILED;
                                    }
                                    MSIAPI.MsiViewClose(hView);
                                    MSIAPI.MsiCloseHandle(hView);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                if (hRec != IntPtr.Zero)
                {
                    MSIAPI.MsiCloseHandle(hRec);
                }
                if (hView != IntPtr.Zero)
                {
                    MSIAPI.MsiCloseHandle(hView);
                }
            }
            // A missing row is an expected outcome for SetData and is not logged; any other
            // failure is logged with the SELECT.
            switch (hResult)
            {
                case MSIERROR.ERROR_SUCCESS:
                case MSIERROR.ERROR_NO_MORE_ITEMS:
                    break;
                default:
                    FormatError(query, new StringBuilder(), 0);
                    break;
            }
            return hResult;
        }

        /// <summary>
        /// Get string list from DB
        /// </summary>
        /// <param name="hDatabase">handle to db</param>
        /// <param name="query">query on strings</param>
        /// <returns>string list</returns>
        public static List<string> FillStringList(IntPtr hDatabase, string query)
        {
            // Returns the first field of every fetched row as a string, skipping empty values.
            // Failures are logged, and whatever was collected, possibly nothing, is still
            // returned.
            try
            {
                List<string> list = new List<string>();
                IntPtr hRec = IntPtr.Zero;
                // One buffer is reused for every row; it is grown only when a value does not fit.
                StringBuilder numb = new StringBuilder(40);
                // Passed by reference, so the size reported for one row carries into the call for
                // the next.
                uint len = 0;
                if (MSIAPI.MsiGetDatabaseState(hDatabase) != MSIDBSTATE.MSIDBSTATE_Error)
                {
                    IntPtr hView;
                    MSIERROR hResult = MSIERROR.ERROR_FUNCTION_FAILED;
                    hResult = MSIAPI.MsiDatabaseOpenView(hDatabase, query, out hView);
                    if (hResult == MSIERROR.ERROR_SUCCESS)
                    {
                        hResult = MSIAPI.MsiViewExecute(hView, IntPtr.Zero);
                        if (hResult != MSIERROR.ERROR_SUCCESS)
                        {
                            hResult = FormatError(query, new StringBuilder(), 0);
                        }
                        while (true)
                        {
                            hResult = MSIAPI.MsiViewFetch(hView, ref hRec);
                            // The loop ends when the fetch finds no more rows or no record handle
                            // comes back.
                            if (hRec == IntPtr.Zero || hResult == MSIERROR.ERROR_NO_MORE_ITEMS)
                            {
                                break;
                            }

                            if ((hResult = MSIAPI.MsiRecordGetString(hRec, 1,
                                                                     numb,
                                                                     ref len)) == MSIERROR.ERROR_MORE_DATA)
                            {
                                // The size reported with ERROR_MORE_DATA leaves out the
                                // terminating null, so one is added before the buffer grows and
                                // the read is repeated.
                                len++;
                                numb.EnsureCapacity((int)len);
                                hResult = MSIAPI.MsiRecordGetString(hRec, 1,
                                                                    numb, ref len);
                            }
                            // Empty strings are not added, so the list can be shorter than the row
                            // count.
                            if (numb.Length > 0)
                            {
                                list.Add(numb.ToString());
                            }
                       }
                        if (hResult != MSIERROR.ERROR_SUCCESS)
                        {
                            hResult = FormatError(query, new StringBuilder(), 0);
                        }
                        MSIERROR closeHandleError = MSIAPI.MsiCloseHandle(hView);
                        if (closeHandleError != MSIERROR.ERROR_SUCCESS)
                        {
                            FormatError(query, new StringBuilder(), 0);
                        }
                    }
                    else
                    {
                        hResult = FormatError(query, new StringBuilder(), 0);
                    }
                }
                // Also reached when the database state is an error, in which case the list is
                // empty.
                return list;
            }
            catch (OutOfMemoryException)
            {
                FormatError(query, new StringBuilder(), 0);
                throw;
            }
        }
        /// <summary>
        /// Opens query, which needs two columns, as a view and inserts one record: name in field 1
        /// and the file at binaryPath as a stream in field 2. The change is committed only when the
        /// insert succeeds. Failures are logged with the query and returned as an MSI status.
        /// </summary>
        public static MSIERROR ExecuteBinary(IntPtr hDatabase, string query, string name, string binaryPath)
        {
            try
            {
                // Paths over 250 characters get the \\?\ prefix and are converted to their short
                // form into a 500-character buffer before the stream is read. The prefix is taken
                // off the short form again.
                if (binaryPath.Length > 250)
                {
                    binaryPath = @"\\?\" + binaryPath;
                    StringBuilder shortPath = new StringBuilder(500);
                    Win32Api.GetShortPathName(binaryPath, shortPath, shortPath.Capacity);
                    binaryPath = shortPath.ToString().Replace(@"\\?\", string.Empty);
                }
                MSIERROR error = MSIERROR.ERROR_FUNCTION_FAILED;
                //If the database handle is not NULL, then MsiDatabaseOpenView tries to open the database view.
                if (MSIAPI.MsiGetDatabaseState(hDatabase) != MSIDBSTATE.MSIDBSTATE_Error)
                {
                    //Open the database view
                    IntPtr hView;
                    error = MSIAPI.MsiDatabaseOpenView(hDatabase, query, out hView);
                    //If no error happens
                    if (error == MSIERROR.ERROR_SUCCESS)
                    {
                        //Executes a first pass over the installation package.
                        error = MSIAPI.MsiViewExecute(hView, IntPtr.Zero);
                        if (error == MSIERROR.ERROR_SUCCESS)
                        {
                            // Two fields, matching the column order that query is expected to
                            // select.
                            IntPtr hRec = MSIAPI.MsiCreateRecord(2);
                            MSIAPI.MsiRecordSetString(hRec, 1, name);
                            // The file contents are read from binaryPath, which may now be the
                            // short form made above.
                            MSIAPI.MsiRecordSetStream(hRec, 2, binaryPath);
                            MSIDBERROR err = MSIAPI.MsiViewModify(hView, MSIMODIFY.MSIMODIFY_INSERT, hRec);
                            if (err != MSIDBERROR.MSIDBERROR_NOERROR)
                            {
                                // An insert failure is logged and returned as
                                // ERROR_FUNCTION_FAILED; nothing is committed.
                                Log.ErrorFormat(@"MSIDBERROR: '{0}'", err);
                            }
                            //Close and release the view
                            MSIAPI.MsiCloseHandle(hRec);
                            MSIAPI.MsiViewClose(hView);
                            MSIAPI.MsiCloseHandle(hView);
                            // After a successful insert, the commit makes the stream persistent,
                            // and its result is what this method returns.
                            error = err != MSIDBERROR.MSIDBERROR_NOERROR ? MSIERROR.ERROR_FUNCTION_FAILED : MSIAPI.MsiDatabaseCommit(hDatabase);
                        }
                    }
                    // Covers a failed open, execute, insert or commit alike.
                    if (error != MSIERROR.ERROR_SUCCESS)
                    {
                        FormatError(query, new StringBuilder(), 0);
                    }
                }
                return error;
            }
            catch (OutOfMemoryException)
            {
                FormatError(query, new StringBuilder(), 0);
                throw;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Formats the error message and disposes the current error.
        /// </summary>
        private static MSIERROR FormatError(string query, StringBuilder sbResult, uint bufSize)
        {
            // Reads the last error record MSI kept for this thread; callers use this right after a
            // failed call, before another call can replace it.
            IntPtr hLastErrorRec = MSIAPI.MsiGetLastErrorRecord();
            // With bufSize 0 this first call normally only reports the needed size through
            // ERROR_MORE_DATA.
            MSIERROR error = MSIAPI.MsiFormatRecord(IntPtr.Zero, hLastErrorRec, sbResult, ref bufSize);

            if (error == MSIERROR.ERROR_MORE_DATA)
            {
                //One is added to bufSize so that the string is null terminator
                bufSize++;

                //Update the capacity of the string
                sbResult.Capacity = (int)bufSize;

                // A second call with the enlarged buffer fills sbResult with the formatted
                // message.
                error = MSIAPI.MsiFormatRecord(IntPtr.Zero, hLastErrorRec, sbResult, ref bufSize);

                // Something is logged only when the second call succeeds. The value returned is
                // the status of formatting, not of the failed query, so callers keep their own error.
                if (error == MSIERROR.ERROR_SUCCESS)
                {
                    // The raw MSI message is passed through ErrorFormatter before it is logged.
                    string s = ErrorFormatter.Format(sbResult.ToString());
                    Log.Error(s);
                    Log.ErrorFormat(@"Query: '{0}'", query);
                }
            }                      
            return error;
        }
        private const uint BufSize = 0;
        #endregion
    }
}
