using System;

namespace MSILayer
{
    /// <summary>
    /// Not marked Flags although values combine as bits in the Feature table's Attributes column;
    /// FavorLocal is 0, the absence of the other bits.
    /// </summary>
    public enum FeatureAttributes
    {
        /// <summary>
        /// Favor that the feature is installed locally
        /// </summary>
        msidbFeatureAttributesFavorLocal = 0x00000000,

        /// <summary>
        /// Favor that the feature is run from the source
        /// </summary>
        msidbFeatureAttributesFavorSource = 0x00000001,

        /// <summary>
        /// Favor the feature level follow the parent's
        /// </summary>
        msidbFeatureAttributesFollowParent = 0x00000002,

        /// <summary>
        /// Favor that the feature is advertised
        /// </summary>
        msidbFeatureAttributesFavorAdvertise = 0x00000004,

        /// <summary>
        /// Do not allow the feature to be advertised
        /// </summary>
        msidbFeatureAttributesDisallowAdvertise = 0x00000008,

        /// <summary>
        /// Prevents the use of 'Absent' state action in the UI
        /// </summary>
        msidbFeatureAttributesUIDisallowAbsent = 0x00000010,

        /// <summary>
        /// Fail the advertisement of a feature with unsupported advertisement
        /// </summary>
        msidbFeatureAttributesNoUnsupportedAdvertise = 0x00000020
    }

    /// <summary>
    /// Bit values combine, e.g. ReadOnly plus Vital is 513; Default 0 means no bit set.
    /// </summary>
    [Flags()]
    public enum FileAttributes
    {
        msidbFileAttributesDefault = 0,
        msidbFileAttributesReadOnly = 1,
        msidbFileAttributesHidden = 2,
        msidbFileAttributesSystem = 4,
        msidbFileAttributesVital = 512,
        msidbFileAttributesChecksum = 1024,
        msidbFileAttributesPatchAdded = 4096,
        msidbFileAttributesNoncompressed = 8192,
        msidbFileAttributesCompressed = 16384
    }

    /// <summary>
    /// Subset of IniFileActions with the same values; both enums describe the same column.
    /// </summary>
    public enum IniFileAction
    {
        msidbIniFileActionAddLine = 0x00000000,
        msidbIniFileActionCreateLine = 0x00000001,
        msidbIniFileActionAddTag = 0x00000003,
    }

    public enum IniFileActions
    {
        /// <summary>
        /// 0
        /// </summary>
        msidbIniFileActionAddLine = 0x00000000,

        /// <summary>
        /// 1
        /// </summary>
        msidbIniFileActionCreateLine = 0x00000001,

        /// <summary>
        /// 2
        /// </summary>
        msidbIniFileActionRemoveLine = 0x00000002,

        /// <summary>
        /// 3
        /// </summary>
        msidbIniFileActionAddTag = 0x00000003,

        /// <summary>
        /// 4
        /// </summary>
        msidbIniFileActionRemoveTag = 0x00000004
    }

    [Flags()]
    public enum ComponentAttributes
    {
        /// <summary>
        /// Zero value, so it cannot be tested with HasFlag; it means SourceOnly and Optional are
        /// both clear.
        /// </summary>
        msidbComponentAttributesLocalOnly = 0,
        msidbComponentAttributesSourceOnly = 1,
        msidbComponentAttributesOptional = 2,
        msidbComponentAttributesRegistryKeyPath = 4,
        msidbComponentAttributesSharedDllRefCount = 8,
        msidbComponentAttributesPermanent = 16,
        /// <summary>
        /// A composite, not a single bit: Permanent plus RegistryKeyPath, so testing for it also
        /// matches those two together.
        /// </summary>
        msidbComponentAttributesRegistryKeyModified = 20, // 4 OR 16
        msidbComponentAttributesODBCDataSource = 32,
        msidbComponentAttributesTransitive = 64,
        msidbComponentAttributesNeverOverwrite = 128,
        msidbComponentAttributes64bit = 256
    }

    /// <summary>
    /// Specifies how to launch an executable file or call a DLL
    /// </summary>
    [Flags()]
    public enum CustomActionType
    {
        /// <summary>
        /// Source refers to a binary data
        /// </summary>
        msidbCustomActionTypeBinaryData = 0,

        /// <summary>
        /// Source refers to a file (.dll) containing a function (DLL entry point)
        /// </summary>
        msidbCustomActionTypeDll = 1,

        /// <summary>
        /// Source refers to an executable file to be launched
        /// </summary>
        msidbCustomActionTypeExe = 2,

        /// <summary>
        /// Source refers to formatted text specified in the table (embedded)
        /// </summary>
        msidbCustomActionTypeTextData = 3,

        /// <summary>
        /// Source refers to a JScript file to be launched
        /// </summary>
        msidbCustomActionTypeJScript = 5,

        /// <summary>
        /// Source refers to a VBScript file to be launched
        /// </summary>
        msidbCustomActionTypeVBScript = 6,

        /// <summary>
        /// Value 7 fills the low three bits and is matched as a whole type, not as Dll, Exe and
        /// TextData combined.
        /// </summary>
        msidbCustomActionTypeInstall = 7,

        /// <summary>
        /// Bits 16 and 32 form a two-bit source location field; Property at 48 is both bits set.
        /// </summary>
        msidbCustomActionTypeSourceFile = 16,
        msidbCustomActionTypeDirectory = 32,
        msidbCustomActionTypeProperty = 48,

        /// <summary>
        /// Ignore action's return value and continue installation
        /// </summary>
        msidbCustomActionTypeContinue = 64,

        /// <summary>
        /// Action proceeds asynchronously
        /// </summary>
        msidbCustomActionTypeAsync = 128,

        /// <summary>
        /// Only execute in first sequence
        /// </summary>
        msidbCustomActionTypeFirstSequence = 256,

        msidbCustomActionTypeOncePerProcess = 512,

        /// <summary>
        /// Two-bit scheduling field: 768 is FirstSequence plus OncePerProcess, so test the masked
        /// field, not single bits.
        /// </summary>
        msidbCustomActionTypeClientRepeat = 768,

        /// <summary>
        /// Value is to be run in the script (deferred execution) 
        /// </summary>
        msidbCustomActionTypeInScript = 1024,

        /// <summary>
        /// Rollback and Commit both contain the InScript bit 1024; test the masked field to tell
        /// them apart.
        /// </summary>
        msidbCustomActionTypeRollback = 1280,
        msidbCustomActionTypeCommit = 1536,

        /// <summary>
        /// Schedule the custom action to run using LocalSystem permission instead of the user's
        /// </summary>
        msidbCustomActionTypeNoImpersonate = 2048,

        /// <summary>
        /// Start the process as a 64-bit process
        /// </summary>
        msidbCustomActionType64BitScript = 4096,

        msidbCustomActionTypeHideTarget = 8192,

        msidbCustomActionTypeTSAware = 16384
    }

    /// <summary>
    /// Generic type of what to do when the CustomAction executable has
    /// finished running
    /// </summary>
    public enum CustomActionReturnProcessingOptions
    {
        /// <summary>
        /// Synch wait for success only (no other info
        /// </summary>
        msidbCustomActionTypeNone = 0,
        /// <summary>
        /// Values mirror the bits of CustomActionType so a type value can be masked and cast to
        /// this enum.
        /// </summary>
        msidbCustomActionTypeContinue = 64,

        /// <summary>
        /// Run asynch, synch wait forever
        /// </summary>
        msidbCustomActionTypeAsync = 128
    }

    /// <summary>
    /// Generic type of the scheduling of CustomAction
    /// </summary>
    public enum CustomActionExecutionSchedulingOptions
    {
        /// <summary>
        /// Masking a type with 768 gives one of these four values.
        /// </summary>
        msidbCustomActionTypeNone = 0,
        msidbCustomActionTypeFirstSequence = 256,
        msidbCustomActionTypeOncePerProcess = 512,
        msidbCustomActionTypeClientRepeat = 768
    }

    /// <summary>
    /// Generic in script execution flag
    /// </summary>
    public enum CustomActionInScriptExecutionOptions
    {
        /// <summary>
        /// Execution in immediate mode
        /// </summary>
        msidbCustomActionTypeNone = 0,

        /// <summary>
        /// Execution in script mode
        /// </summary>
        msidbCustomActionTypeInScript = 1024,
        /// <summary>
        /// Not a scheduling choice but a separate bit that can be combined with InScript.
        /// </summary>
        msidbCustomActionTypeTSAware = 16384
    }

    /// <summary>
    /// Enumeration which defines whether the CustomAction execution should be hidden or not
    /// </summary>
    public enum CustomActionHiddenTargetOption
    {
        msidbCustomActionTypeNone = 0,

        msidbCustomActionTypeHideTarget = 8192
    }

    /// <summary>
    /// Negative values are error or state results returned by MsiGetComponentPath.
    /// </summary>
    public enum InstallState
    {
        NotUsed = -7,
        BadConfig = -6,
        Incomplete = -5,
        SourceAbsent = -4,
        MoreData = -3,
        InvalidArg = -2,
        Unknown = -1,
        Broken = 0,
        /// <summary>
        /// Advertised and Removed share the value 1, so converting 1 back to text gives either name
        /// and switch cases cannot list both.
        /// </summary>
        Advertised = 1,
        Removed = 1,
        Absent = 2,
        Local = 3,
        Source = 4,
        Default = 5,
    }

    /// <summary>
    /// Selector for MsiViewGetColumnInfo: names or type strings.
    /// </summary>
    public enum MSICOLINFO
    {
        MSICOLINFO_NAMES = 0,
        MSICOLINFO_TYPES = 1,
    }

    public enum MSICONDITION
    {
        MSICONDITION_FALSE = 0,
        MSICONDITION_TRUE = 1,
        MSICONDITION_NONE = 2,
        MSICONDITION_ERROR = 3,
    }

    /// <summary>
    /// Result codes from MsiViewModify validation; zero is success and negatives report call
    /// failure rather than bad data.
    /// </summary>
    public enum MSIDBERROR
    {
        MSIDBERROR_INVALIDARG = -3,
        MSIDBERROR_MOREDATA = -2,
        MSIDBERROR_FUNCTIONERROR = -1,
        MSIDBERROR_NOERROR = 0,
        MSIDBERROR_DUPLICATEKEY = 1,
        MSIDBERROR_REQUIRED = 2,
        MSIDBERROR_BADLINK = 3,
        MSIDBERROR_OVERFLOW = 4,
        MSIDBERROR_UNDERFLOW = 5,
        MSIDBERROR_NOTINSET = 6,
        MSIDBERROR_BADVERSION = 7,
        MSIDBERROR_BADCASE = 8,
        MSIDBERROR_BADGUID = 9,
        MSIDBERROR_BADWILDCARD = 10,
        MSIDBERROR_BADIDENTIFIER = 11,
        MSIDBERROR_BADLANGUAGE = 12,
        MSIDBERROR_BADFILENAME = 13,
        MSIDBERROR_BADPATH = 14,
        MSIDBERROR_BADCONDITION = 15,
        MSIDBERROR_BADFORMATTED = 16,
        MSIDBERROR_BADTEMPLATE = 17,
        MSIDBERROR_BADDEFAULTDIR = 18,
        MSIDBERROR_BADREGPATH = 19,
        MSIDBERROR_BADCUSTOMSOURCE = 20,
        MSIDBERROR_BADPROPERTY = 21,
        MSIDBERROR_MISSINGDATA = 22,
        MSIDBERROR_BADCATEGORY = 23,
        MSIDBERROR_BADKEYTABLE = 24,
        MSIDBERROR_BADMAXMINVALUES = 25,
        MSIDBERROR_BADCABINET = 26,
        MSIDBERROR_BADSHORTCUT = 27,
        MSIDBERROR_STRINGOVERFLOW = 28,
        MSIDBERROR_BADLOCALIZEATTRIB = 29,
    }
}
