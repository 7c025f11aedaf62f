/*
 * Declares P/Invoke entry points into msi.dll and kernel32, plus the null-integer sentinel, so the
 * rest of the library can work with raw IntPtr handles. A typical read goes from MsiOpenDatabase
 * to MsiDatabaseOpenView, then MsiViewExecute, then repeated MsiViewFetch calls. Each fetched
 * record is read field by field with the MsiRecord* calls. Every handle obtained this way has to
 * be released with MsiCloseHandle. Calls that return text take a caller-sized StringBuilder or
 * char array, with its length passed by ref. The class holds no state, and all its members are
 * static or const.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MSILayer
{
    public class MSIAPI
    {
        /// <summary>
        /// Equals int.MinValue; MsiRecordGetInteger returns it for a null field, so callers such as
        /// MSIRecord map it to a null int? instead of treating it as a real number.
        /// </summary>
        public const int MSI_NULL_INTEGER = -2147483648;

        /// <summary>
        /// Opens the package at the path in the mode chosen by MSIDBOPEN; on success phDatabase
        /// holds a handle that stays open until passed to MsiCloseHandle, and edits reach the file
        /// only through MsiDatabaseCommit.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiOpenDatabase(string szDatabasePath, MSIDBOPEN szPersist, out IntPtr phDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIDBSTATE MsiGetDatabaseState(IntPtr hDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSICONDITION MsiDatabaseIsTablePersistent(IntPtr hDatabase, string szTableName);

        /// <summary>
        /// hRecord receives a new record whose fields hold the names of the table's primary key
        /// columns; the caller owns that record and must close it.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiDatabaseGetPrimaryKeys(IntPtr hDatabase, string szTableName, ref IntPtr hRecord);

        /// <summary>
        /// szQuery is SQL text for the Windows Installer engine; the returned view yields no rows
        /// until MsiViewExecute has run it.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);

        /// <summary>
        /// Passing IntPtr.Zero as hRecord runs a query with no '?' parameters; otherwise the
        /// record's fields fill the parameters in order.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiViewExecute(IntPtr hView, IntPtr hRecord);

        /// <summary>
        /// Called in a loop after MsiViewExecute; each successful call writes a separate record
        /// handle into hRecord, and each of those handles needs its own MsiCloseHandle.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiViewFetch(IntPtr hView, ref IntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIDBERROR MsiViewModify(IntPtr hView, MSIMODIFY eModifyMode, IntPtr hRecord);

        /// <summary>
        /// MSICOLINFO selects whether the returned record lists column names or IDT-style type
        /// strings such as "s72" or "I2", the format that MSIColumnInfo parses.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiViewGetColumnInfo(IntPtr hView, MSICOLINFO eColumnInfo, ref IntPtr hRecord);

        /// <summary>
        /// Field indices of the new record run from 1 to cParams; index 0 is the record's format
        /// field.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr MsiCreateRecord(uint cParams);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiRecordGetFieldCount(IntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiRecordDataSize(IntPtr hRecord, uint iField);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiRecordGetInteger(IntPtr hRecord, uint iField);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiRecordSetInteger(IntPtr hRecord, uint iField, int iValue);

        /// <summary>
        /// Follows the two-call buffer protocol: pcchValueBuf carries the buffer capacity in
        /// characters on entry and the string length without the terminator on exit, and a buffer
        /// that is too small makes the call report more data so the caller can retry with a larger
        /// StringBuilder.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiRecordGetString(IntPtr record, uint field, StringBuilder szValueBuf, ref uint pcchValueBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiRecordSetString(IntPtr record, uint field, string szValue);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern bool MsiRecordIsNull(IntPtr record, uint field);

        /// <summary>
        /// Releases the query's result set so the view can be executed again; the view handle
        /// itself still needs MsiCloseHandle.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiViewClose(IntPtr hView);

        /// <summary>
        /// Declared with a StringBuilder, the usual marshalling for output text, so native writes
        /// into a mutable buffer.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiViewGetError(IntPtr hView, [Out] StringBuilder szColumnNameBuffer, ref uint pcchBuf);

        /// <summary>
        /// Returns a record describing the last error on the calling thread, or zero if there is
        /// none; a non-zero handle must be closed like any other.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr MsiGetLastErrorRecord();

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiDatabaseCommit(IntPtr hDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiCloseHandle(IntPtr hAny);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiGetFileHash(string szFilePath, uint dwOptions, ref MSIFILEHASHINFO pHash);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiFormatRecord(IntPtr hInstall, IntPtr hRecord, StringBuilder szResultBuf, ref uint pcchResultBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiRecordSetStream(IntPtr hRecord, uint iField, string szFilePath);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiGetSummaryInformation(IntPtr hDatabase, string szDatabasePath, uint uiUpdateCount, out IntPtr phSummaryInfo);

        /// <summary>
        /// The FILETIME argument is read only when uiDataType names a file-time property; the int
        /// and string arguments serve the other data types.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiSummaryInfoSetProperty(IntPtr hSummaryInfo, StandardSummaryProperty uiProperty, PropertyDataTypes uiDataType, int iValue, ref FILETIME pftValue, string szValue);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiSummaryInfoGetProperty(IntPtr hSummaryInfo, StandardSummaryProperty uiProperty, out PropertyDataTypes uiDataType, out int iValue, ref FILETIME pftValue, StringBuilder szValueBuf, ref uint cchValueBuf);

        /// <summary>
        /// Writes the properties set through the summary handle into the package;
        /// MsiSummaryInfoSetProperty changes that are never persisted are lost when the handle
        /// closes.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiSummaryInfoPersist(IntPtr hSummaryInfo);

        /// <summary>
        /// MsiGetShortcutTarget is declared twice, differing only in how the output buffers are
        /// marshalled (char arrays here, StringBuilders in the later overload); the caller must
        /// preallocate each buffer large enough for a GUID string plus its terminator.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiGetShortcutTarget(string szShortcutTarget, [Out] char[] szProductCode, [Out] char[] szFeatureId, [Out] char[] szComponentCode);

        /// <summary>
        /// MsiGetComponentPath is also declared twice: this form returns the raw uint and fills a
        /// char array, while the later one returns the result as InstallState and fills a
        /// StringBuilder.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern uint MsiGetComponentPath(string szProduct, string szComponent, [Out] char[] lpPathBuf, ref int pcchBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiGetProductInfo(string szProduct, string szProperty, [Out] StringBuilder lpValueBuf, ref int pcchValueBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiGetSourcePath(IntPtr hInstall, string szFolder, [Out] StringBuilder szPathBuf, ref uint pcchPathBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiOpenPackage(string szProduct, out IntPtr hProduct);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiDatabaseApplyTransform(IntPtr hDatabase, string szTransformFile, int iErrorConditions);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiDatabaseGenerateTransform(IntPtr hDatabase, IntPtr hDatabaseReference, string szTransformFile, int iReserved1 = 0, int iReserved2 = 0);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern MSIERROR MsiCreateTransformSummaryInfo(IntPtr hDatabase, IntPtr hDatabaseReference, string szTransformFile, MsiTransformError iErrorConditions, MsiTransformValidate iValidation);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern int MsiGetShortcutTarget(string targetFile, StringBuilder productCode, StringBuilder featureId, StringBuilder componentCode);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        public static extern InstallState MsiGetComponentPath(string productCode, string componentCode, StringBuilder componentPath, ref int componentPathBufferSize);

        /// <summary>
        /// Fills the FILETIME with the current time in UTC.
        /// </summary>
        [DllImport("kernel32")]
        public static extern void GetSystemTimeAsFileTime(ref FILETIME lpSystemTimeAsFileTime);

        [DllImport("kernel32")]
        public static extern bool FileTimeToLocalFileTime(ref FILETIME lpLocalFileTime, ref FILETIME lpFileTime);

        [DllImport("kernel32")]
        public static extern bool GetFileTime(IntPtr hFile, ref FILETIME lpCreationTime, ref FILETIME lpLastAccessTime, ref FILETIME lpLastWriteTime);

        /// <summary>
        /// These kernel32 imports set no CharSet, so strings use ANSI marshalling, and CreateFile
        /// binds to its ANSI entry point.
        /// </summary>
        [DllImport("kernel32")]
        public static extern IntPtr CreateFile(string fileNameref, uint dwDesiredAccess, uint dwShareMode, uint LPSECURITY_ATTRIBUTES, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);
    }
}
