using System;

namespace MSILayer
{
    /// <summary>
    /// Win32 results of the msi.dll calls.
    /// </summary>
    public enum MSIERROR : uint
    {
        ERROR_SUCCESS = 0,
        ERROR_ACCESS_DENIED = 5,
        ERROR_INVALID_HANDLE = 6,
        ERROR_INVALID_DATA = 13,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_OPEN_FAILED = 110,
        ERROR_BAD_PATHNAME = 161,
        ERROR_MORE_DATA = 234,
        ERROR_NO_MORE_ITEMS = 259,
        ERROR_INVALID_HANDLE_STATE = 1609,
        ERROR_BAD_QUERY_SYNTAX = 1615,
        ERROR_INVALID_FIELD = 1616,
        ERROR_CREATE_FAILED = 1631,
        ERROR_FUNCTION_FAILED = 1627,
        ERROR_INVALID_TABLE = 1628,
        ERROR_DATATYPE_MISMATCH = 1629,
        ERROR_INSTALL_PACKAGE_INVALID = 1620,
        ERROR_INSTALL_TRANSFORM_FAILURE = 1624,
        ERROR_UNKNOWN_PROPERTY = 1608
    }

    /// <summary>
    /// Open modes of MsiOpenDatabase (passed as the persist argument).
    /// </summary>
    public enum MSIDBOPEN
    {
        MSIDBOPEN_READONLY = 0,
        MSIDBOPEN_TRANSACT = 1,
        MSIDBOPEN_DIRECT = 2,
        MSIDBOPEN_CREATE = 3,
        MSIDBOPEN_CREATEDIRECT = 4,
        MSIDBOPEN_PATCHFILE = 32
    }

    /// <summary>
    /// State of an open database; -1 signals an error (both spellings are in use).
    /// </summary>
    public enum MSIDBSTATE
    {
        MSIDBSTATE_ERROR = -1,
        MSIDBSTATE_Error = MSIDBSTATE_ERROR,
        MSIDBSTATE_READ = 0,
        MSIDBSTATE_WRITE = 1
    }

    /// <summary>
    /// Modes of MsiViewModify.
    /// </summary>
    public enum MSIMODIFY
    {
        MSIMODIFY_SEEK = -1,
        MSIMODIFY_REFRESH = 0,
        MSIMODIFY_INSERT = 1,
        MSIMODIFY_UPDATE = 2,
        MSIMODIFY_ASSIGN = 3,
        MSIMODIFY_REPLACE = 4,
        MSIMODIFY_MERGE = 5,
        MSIMODIFY_DELETE = 6,
        MSIMODIFY_INSERT_TEMPORARY = 7,
        MSIMODIFY_VALIDATE = 8,
        MSIMODIFY_VALIDATE_NEW = 9,
        MSIMODIFY_VALIDATE_FIELD = 10,
        MSIMODIFY_VALIDATE_DELETE = 11
    }

    /// <summary>
    /// Property ids of the summary information stream.
    /// </summary>
    public enum StandardSummaryProperty : uint
    {
        PID_CODEPAGE = 1,
        PID_TITLE = 2,
        PID_SUBJECT = 3,
        PID_AUTHOR = 4,
        PID_KEYWORDS = 5,
        PID_COMMENTS = 6,
        PID_TEMPLATE = 7,
        PID_LASTAUTHOR = 8,
        PID_REVNUMBER = 9,
        PID_LASTPRINTED = 11,
        PID_CREATE_DTM = 12,
        PID_LASTSAVE_DTM = 13,
        PID_PAGECOUNT = 14,
        PID_WORDCOUNT = 15,
        PID_CHARCOUNT = 16,
        PID_APPNAME = 18,
        PID_SECURITY = 19
    }

    /// <summary>
    /// Value types of summary information properties.
    /// </summary>
    public enum PropertyDataTypes : uint
    {
        VT_EMPTY = 0,
        VT_I2 = 2,
        VT_I4 = 3,
        VT_LPSTR = 30,
        VT_FILETIME = 64
    }

    /// <summary>
    /// The PID_SECURITY values of the summary information.
    /// </summary>
    public enum SummuryInfoSecurity
    {
        NoRestriction = 0,
        ReadOnlyRecommended = 2,
        ReadOnlyEnforced = 4
    }

    /// <summary>
    /// Error conditions that a transform suppresses when it is applied.
    /// </summary>
    [Flags]
    public enum MsiTransformError
    {
        None = 0,
        AddExistingRow = 0x001,
        DeleteNonExistingRow = 0x002,
        AddExistingTable = 0x004,
        DeleteNonExistingTable = 0x008,
        UpdateNonExistingRow = 0x010,
        ChangeCodePage = 0x020,
        ViewTransform = 0x100
    }

    /// <summary>
    /// Conditions checked before a transform is applied.
    /// </summary>
    [Flags]
    public enum MsiTransformValidate
    {
        None = 0,
        Language = 0x0001,
        Product = 0x0002,
        Platform = 0x0004,
        MajorVersion = 0x0008,
        MinorVersion = 0x0010,
        UpdateVersion = 0x0020,
        NewLessBaseVersion = 0x0040,
        NewLessEqualBaseVersion = 0x0080,
        NewEqualBaseVersion = 0x0100,
        NewGreaterEqualBaseVersion = 0x0200,
        NewGreaterBaseVersion = 0x0400,
        UpgradeCode = 0x0800
    }

    /// <summary>
    /// File hash record; dwFileHashInfoSize must hold the size of this struct (20 bytes).
    /// </summary>
    public struct MSIFILEHASHINFO
    {
        public uint dwFileHashInfoSize;
        public uint dwData1;
        public uint dwData2;
        public uint dwData3;
        public uint dwData4;
    }
}
