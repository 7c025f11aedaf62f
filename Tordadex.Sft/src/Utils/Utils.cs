using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32;

namespace Tordadex.Sft.Utils
{
    #region Constants
    /// <summary>
    /// Shell special-folder identifiers; each value is the CSIDL number the shell API expects, so
    /// the values must not change.
    /// </summary>
    public enum CSIDL : int
    {
        /// <summary>
        /// Identifier 30 maps to the same target as CSIDL_COMMON_STARTUP when resolved.
        /// </summary>
        CSIDL_COMMON_ALTSTARTUP = 30, // this folder won't matter much to us, we'll just use CSIDL_COMMON_STARTUP
        CSIDL_APPDATA = 26,
        CSIDL_COMMON_ADMINTOOLS = 47,
        CSIDL_COMMON_DESKTOPDIRECTORY = 25,
        CSIDL_COMMON_DOCUMENTS = 46,
        CSIDL_COMMON_FAVORITES = 31,
        CSIDL_COMMON_PROGRAMS = 23,
        CSIDL_COMMON_STARTMENU = 22,
        CSIDL_COMMON_STARTUP = 24,
        CSIDL_COMMON_TEMPLATES = 45,
        CSIDL_DESKTOPDIRECTORY = 16,
        CSIDL_FAVORITES = 6,
        CSIDL_FONTS = 20,
        CSIDL_LOCAL_APPDATA = 28,
        CSIDL_MYPICTURES = 39,
        CSIDL_PROGRAMS = 2,
        CSIDL_PERSONAL = 5,
        CSIDL_PROGRAM_FILES_COMMON = 43,
        CSIDL_PROGRAM_FILES = 38,
        CSIDL_SENDTO = 9,
        CSIDL_STARTMENU = 11,
        CSIDL_STARTUP = 7,
        CSIDL_SYSTEM = 37,
        CSIDL_TEMPLATES = 21,
        CSIDL_WINDOWS = 36,
        CSIDL_COMMON_APPDATA = 35
    }

    /// <summary>
    /// Registry root codes for installer tables; None is -1, and the next four members take 0 to 3
    /// in declaration order, so ClassesRoot is 0 and Users is 3.
    /// </summary>
    public enum RegistryRoots
    {
        msidbRegistryRootNone = -1,
        msidbRegistryRootClassesRoot,
        msidbRegistryRootCurrentUser,
        msidbRegistryRootLocalMachine,
        msidbRegistryRootUsers
    }

    /// <summary>
    /// Database open modes; PATCHFILE is a flag added to another mode.
    /// </summary>
    public enum MSIDBOPEN
    {
        MSIDBOPEN_CREATEDIRECT = 4,
        MSIDBOPEN_CREATE = 3,
        MSIDBOPEN_DIRECT = 2,
        MSIDBOPEN_READONLY = 0,
        MSIDBOPEN_TRANSACT = 1,
        MSIDBOPEN_PATCHFILE = 32
    }

    /// <summary>
    /// State of an open installer database; -1 signals an error.
    /// </summary>
    public enum MSIDBSTATE
    {
        MSIDBSTATE_ERROR = -1,
        MSIDBSTATE_READ = 0,
        MSIDBSTATE_WRITE = 1
    }

    /// <summary>
    /// Win32 error codes compared against the result of GetLastError; 193 means the file is not a
    /// valid executable image.
    /// </summary>
    public enum GetLastErrorResult
    {
        ERROR_SUCCESS = 0,
        ERROR_FILE_NOT_FOUND = 2,
        ERROR_BAD_EXE_FORMAT = 193,
        ERROR_RESOURCE_TYPE_NOT_FOUND = 1813
    }

    /// <summary>
    /// Resource type numbers for individual icon images (3) and icon group directories (14).
    /// </summary>
    public enum ResourceTypes
    {
        RT_ICON = 3,
        RT_GROUP_ICON = 14
    }

    /// <summary>
    /// Combinable flags for LoadLibraryEx, used when loading a module to read resources instead of
    /// running it.
    /// </summary>
    [Flags]
    public enum LoadLibraryExFlags
    {
        /// <summary>
        /// If this value is used, and the executable module is a DLL,
        /// the operating system does not call DllMain for process and thread initialization and termination.
        /// Also, the operating system does not load additional executable modules that are referenced by the specified module.
        /// </summary>
        DONT_RESOLVE_DLL_REFERENCES = 0x00000001,

        /// <summary>
        /// If this value is used, the system maps the file into the calling process's virtual address space
        /// as if it were a data file. Nothing is done to execute or prepare to execute the mapped file.
        /// Therefore, you cannot call functions like GetModuleFileName, GetModuleHandle or GetProcAddress with this DLL.
        /// Using this value causes writes to read-only memory to raise an access violation.
        /// Use this flag when you want to load a DLL only to extract messages or resources from it.
        /// </summary>
        LOAD_LIBRARY_AS_DATAFILE = 0x00000002,

        /// <summary>
        /// If this value is used and the file name specifies an absolute path, the system uses
        /// the alternate file search strategy to find executable modules that the specified module causes to be loaded.
        /// </summary>
        LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008,
    }

    /// <summary>
    /// Flags for LookupIconIdFromDirectoryEx; zero selects the default color format.
    /// </summary>
    public enum LookupIconIdFromDirectoryExFlags
    {
        LR_DEFAULTCOLOR = 0,
        LR_MONOCHROME = 0x1,
    }

    /// <summary>
    ///  http://msdn.microsoft.com/en-us/library/aa368855(VS.85).aspx
    /// </summary>
    [Flags]
    public enum MsiTransformError
    {
        /// <summary>
        /// Error conditions a transform may be allowed to suppress.
        /// </summary>
        AddExistingRow = 0x001 ,    // Cannot add row that already exists
        DeleteNonExistingRow = 0x002,   // Cannot delete row - does not exists
        AddExistingTable = 0x004,   // Table conflict - error adding table
        DeleteNonExistingTable = 0x008, // Table conflict - error deleting table
        /// <summary>
        /// The last three values are single bits above DeleteNonExistingTable: 0x10, 0x20 and
        /// 0x100.
        /// </summary>
        UpdateNonExistingRow = 0x010,   // Cannot find row to update
        ChangeCodePage = 0x020,     // Code Page conflict
        ViewTransform = 0x100,
    }

    /// <summary>
    /// Assembly type codes; 0 marks a .NET assembly and 1 a Win32 assembly.
    /// </summary>
    public enum MsiAssemblyAttributes
    {
        msidbNETFramework       = 0,
        msidbWin32Assembly      = 1
    }

    /// <summary>
    /// Custom action type word: the low bits give the source and kind, and the higher bits combine
    /// scheduling and execution options.
    /// </summary>
    [Flags]
    public enum CustomActionType // http://msdn.microsoft.com/en-us/library/aa368072(VS.85).aspx
    {
        /// <summary>
        /// The values below 0x40 are codes within a field, not single bits: TextData 3 is Dll |
        /// Exe, and Property 0x30 is SourceFile | Directory.
        /// </summary>
        msidbCustomActionTypeBinaryData         = 0x00000,
        msidbCustomActionTypeDll                = 0x00001,
        msidbCustomActionTypeExe                = 0x00002,
        msidbCustomActionTypeTextData           = 0x00003,
        msidbCustomActionTypeJScript            = 0x00005,
        msidbCustomActionTypeVBScript           = 0x00006,
        msidbCustomActionTypeInstall            = 0x00007,
        msidbCustomActionTypeSourceFile         = 0x00010,
        msidbCustomActionTypeDirectory          = 0x00020,
        msidbCustomActionTypeProperty           = 0x00030,
        msidbCustomActionTypeContinue           = 0x00040,
        msidbCustomActionTypeAsync              = 0x00080,
        msidbCustomActionTypeFirstSequence      = 0x00100,
        msidbCustomActionTypeOncePerProcess     = 0x00200,
        /// <summary>
        /// ClientRepeat 0x300 is FirstSequence | OncePerProcess, and Rollback and Commit also share
        /// bits with InScript, so HasFlag on them gives false positives.
        /// </summary>
        msidbCustomActionTypeClientRepeat       = 0x00300,
        msidbCustomActionTypeInScript           = 0x00400,
        msidbCustomActionTypeRollback           = 0x00500,
        msidbCustomActionTypeCommit             = 0x00600,
        msidbCustomActionTypeNoImpersonate      = 0x00800,
        msidbCustomActionType64BitScript        = 0x01000,
        msidbCustomActionTypeHideTarget         = 0x02000,
        msidbCustomActionTypeTSAware            = 0x04000,
    }

    /// <summary>
    /// Property value type codes; 30 is an ANSI string and 64 a FILETIME.
    /// </summary>
    public enum PropertyDataTypes
    {
        VT_I2       = 2,
        VT_I4       = 3,
        VT_LPSTR    = 30,
        VT_FILETIME = 64,
        VT_CF       = 71,
    }

    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/aa367552(v=VS.85).aspx
    /// </summary>
    public enum CustomActionExecutionSchedulingOptions
    {
        /// <summary>
        /// Scheduling options occupy bits 8 and 9, and 0x300 is the combination of both.
        /// </summary>
        msidbCustomActionTypeNone               = 0x000,
        msidbCustomActionTypeFirstSequence      = 0x100,
        msidbCustomActionTypeOncePerProcess     = 0x200,
        msidbCustomActionTypeClientRepeat       = 0x300,
    }

    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/aa368033(VS.85).aspx
    /// </summary>
    public enum CustomActionHiddenTargetOption
    {
        /// <summary>
        /// 0x2000 hides the action target.
        /// </summary>
        msidbCustomActionTypeNone               = 0x0000,
        msidbCustomActionTypeHideTarget         = 0x2000
    }
    
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/aa368033(VS.85).aspx
    /// </summary>
    public enum CustomActionInScriptExecutionOptions
    {
        /// <summary>
        /// In-script options combine with the TSAware bit at 0x4000.
        /// </summary>
        msidbCustomActionTypeNone           = 0x00000,
        msidbCustomActionTypeInScript       = 0x00400,
        msidbCustomActionTypeTSAware        = 0x04000,
    }

    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/aa368033(VS.85).aspx
    /// </summary>
    public enum CustomActionReturnProcessingOptions
    {
       /// <summary>
       /// 0x40 lets installation continue when the action fails; 0x80 runs it asynchronously.
       /// </summary>
       msidbCustomActionTypeNone        = 0x00000,
       msidbCustomActionTypeContinue    = 0x00040,
       msidbCustomActionTypeAsync       = 0x00080,
    }

    // http://msdn.microsoft.com/en-us/library/aa370526(VS.85).aspx
    [Flags]
    public enum ComponentAttributes
    {
        /// <summary>
        /// LocalOnly is zero, so it is the absence of SourceOnly and Optional, not a bit that can
        /// be tested.
        /// </summary>
        msidbComponentAttributesLocalOnly              = 0,
        msidbComponentAttributesSourceOnly             = 0x00000001,
        msidbComponentAttributesOptional              = 0x00000002,
        msidbComponentAttributesRegistryKeyPath        = 0x00000004,
        msidbComponentAttributesSharedDllRefCount      = 0x00000008,
        msidbComponentAttributesPermanent              = 0x00000010,
        /// <summary>
        /// 0x14 is RegistryKeyPath | Permanent rather than a separate bit.
        /// </summary>
        msidbComponentAttributesRegistryKeyModified    = 0x00000014,
        msidbComponentAttributesODBCDataSource         = 0x00000020,
        msidbComponentAttributesTransitive             = 0x00000040,
        msidbComponentAttributesNeverOverwrite         = 0x00000080,
        msidbComponentAttributes64bit                  = 0x00000100
    }

    /// <summary>
    /// Subset of IniFileActions with the same values for the shared members.
    /// </summary>
    public enum IniFileAction
    {
        msidbIniFileActionAddLine   = 0,
        msidbIniFileActionCreateLine= 0x00000001,
        msidbIniFileActionAddTag    = 0x00000003
    }

    /// <summary>
    /// Sequential action codes 0 to 4, not bit flags.
    /// </summary>
    public enum IniFileActions
    {
        msidbIniFileActionAddLine    = 0,
        msidbIniFileActionCreateLine = 0x00000001,
        msidbIniFileActionRemoveLine = 0x00000002,
        msidbIniFileActionAddTag     = 0x00000003,
        msidbIniFileActionRemoveTag  = 0x00000004
    }

    /// <summary>
    /// Installer file attribute bits; Default is zero and means no attribute.
    /// </summary>
    public enum FileAttributes // http://msdn.microsoft.com/en-us/library/aa370533(VS.85).aspx
    {
        msidbFileAttributesDefault      = 0,
        msidbFileAttributesReadOnly     = 0x00000001,
        msidbFileAttributesHidden       = 0x00000002,
        msidbFileAttributesSystem       = 0x00000004,
        msidbFileAttributesVital        = 0x00000200,
        msidbFileAttributesChecksum     = 0x00000400,
        msidbFileAttributesPatchAdded   = 0x00001000,
        /// <summary>
        /// Noncompressed 0x2000 and Compressed 0x4000 are separate bits, so neither one set means
        /// the package default.
        /// </summary>
        msidbFileAttributesNoncompressed = 0x2000,
        msidbFileAttributesCompressed   = 0x4000        
    }

    /// <summary>
    /// Window show states for shortcuts: normal 1, maximized 3, minimized without activation 7.
    /// </summary>
    public enum ShortCutShowCmd
    {
        SW_SHOWNORMAL = 1,
        SW_SHOWMAXIMIZED = 3,
        SW_SHOWMINNOACTIVE = 7,
    }

    /// <summary>
    /// OnBoth 3 is OnInstall | OnRemove.
    /// </summary>
    public enum RemoveFileInstallMode // http://msdn.microsoft.com/en-us/library/aa368084(VS.85).aspx
    {
        msidbRemoveFileInstallModeOnInstall = 0x00000001,
        msidbRemoveFileInstallModeOnRemove = 0x00000002,
        msidbRemoveFileInstallModeOnBoth = 0x00000003
    }

    /// <summary>
    /// 0 copies the file; 1 moves it.
    /// </summary>
    public enum MoveFileOptions // http://msdn.microsoft.com/en-us/library/aa370900(VS.85).aspx
    {
        msidbMoveFileOptionsDefault = 0,
        msidbMoveFileOptionsMove = 0x00000001
    }

    /// <summary>
    /// 0 registers per machine; 1 per user.
    /// </summary>
    public enum ODBCDataSourceRegistration // http://msdn.microsoft.com/en-us/library/aa372050(VS.85).aspx
    {
        msidbODBCDataSourceRegistrationPerMachine = 0,
        msidbODBCDataSourceRegistrationPerUser = 0x00000001
    }

    /// <summary>
    /// File hash record; dwFileHashInfoSize must hold the size of this struct, 20 bytes (five
    /// uints), before the struct is passed to an API.
    /// </summary>
    public struct MSIFILEHASHINFO
    {
        public uint dwFileHashInfoSize;
        public uint dwData1;
        public uint dwData2;
        public uint dwData3;
        public uint dwData4;
    }

    #endregion

    #region UnmanagedType

    /// <summary>
    /// Callback for resource enumeration; returning false stops the enumeration. lpszName may be an
    /// integer resource ID instead of a string pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Auto)]
    public delegate bool CalcIconCountProc(IntPtr hModule, ResourceTypes lpszType,
                                                IntPtr lpszName, IntPtr lParam);

    #endregion
}
