using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.CustomMarshalers;

// The types of mergemod.dll's type library {0ADDA82F-2C26-11D2-AD65-00A0C9AF11A6} that MsmApply calls,
// declared here as the WindowsInstaller types are in MsmApply.cs. They reach the registered mergemod.dll
// through COM, so they work on Windows only.
namespace MsmMergeTypeLib {
    /// <summary>
    /// Merge object: merges a module into a database, or extracts its cabinet and files
    /// </summary>
    [Guid("351A72AB-21CB-47AB-B7AA-C4D7B02EA305"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMsmMerge2 {
        /// <summary>
        /// Calls go through IDispatch, so each member's DispId, not its place in the interface,
        /// must match the type library.
        /// </summary>
        [DispId(1)]
        void OpenDatabase([MarshalAs(UnmanagedType.BStr), In] String Path);
        [DispId(2)]
        void OpenModule([MarshalAs(UnmanagedType.BStr), In] String Path, [In] short Language);
        /// <summary>
        /// True writes the merged tables to the database; false discards them.
        /// </summary>
        [DispId(3)]
        void CloseDatabase([In] bool Commit);
        [DispId(4)]
        void CloseModule();
        [DispId(5)]
        void OpenLog([MarshalAs(UnmanagedType.BStr), In] String Path);
        [DispId(6)]
        void CloseLog();
        /// <summary>
        /// The errors of the last Merge.
        /// </summary>
        IMsmErrors Errors { [DispId(8)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(10)]
        void Merge([MarshalAs(UnmanagedType.BStr), In] String Feature, [MarshalAs(UnmanagedType.BStr), In] String RedirectDir);
        [DispId(12)]
        void ExtractCAB([MarshalAs(UnmanagedType.BStr), In] String FileName);
        /// <summary>
        /// Files are written under Path, and their paths come back in pFilePaths.
        /// </summary>
        [DispId(15)]
        void ExtractFilesEx([MarshalAs(UnmanagedType.BStr), In] String Path, [In] bool fLongFileNames, [MarshalAs(UnmanagedType.Interface)] out IMsmStrings pFilePaths);
        IMsmStrings ModuleFiles { [DispId(18)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// The creatable merge object (CLSID of MsmMerge2)
    /// </summary>
    [Guid("F94985D5-29F9-4743-9805-99BC3F35B678"), ComImport, ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class MsmMerge2Class : IMsmMerge2 {
        /// <summary>
        /// Each member mirrors IMsmMerge2 with the same DispId, and the runtime routes the call to
        /// the COM object.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void OpenDatabase([MarshalAs(UnmanagedType.BStr), In] String Path);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void OpenModule([MarshalAs(UnmanagedType.BStr), In] String Path, [In] short Language);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void CloseDatabase([In] bool Commit);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void CloseModule();
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void OpenLog([MarshalAs(UnmanagedType.BStr), In] String Path);
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void CloseLog();
        public virtual extern IMsmErrors Errors { [DispId(8), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(10), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Merge([MarshalAs(UnmanagedType.BStr), In] String Feature, [MarshalAs(UnmanagedType.BStr), In] String RedirectDir);
        [DispId(12), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void ExtractCAB([MarshalAs(UnmanagedType.BStr), In] String FileName);
        [DispId(15), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void ExtractFilesEx([MarshalAs(UnmanagedType.BStr), In] String Path, [In] bool fLongFileNames, [MarshalAs(UnmanagedType.Interface)] out IMsmStrings pFilePaths);
        public virtual extern IMsmStrings ModuleFiles { [DispId(18), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// Merge conflicts and failures, 1-based
    /// </summary>
    [Guid("0ADDA82A-2C26-11D2-AD65-00A0C9AF11A6"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMsmErrors {
        /// <summary>
        /// DispId 0 is the default member, so the indexer maps to Item. It starts at 1.
        /// </summary>
        IMsmError this[[In] int Item] { [DispId(0)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        int Count { [DispId(1)] get; }
    }

    /// <summary>
    /// One merge error: the database table and the keys of its row
    /// </summary>
    [Guid("0ADDA828-2C26-11D2-AD65-00A0C9AF11A6"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMsmError {
        String DatabaseTable { [DispId(4)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        /// <summary>
        /// The keys of the conflicting row in DatabaseTable.
        /// </summary>
        IMsmStrings DatabaseKeys { [DispId(5)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// A 1-based string collection, also enumerable
    /// </summary>
    [Guid("0ADDA827-2C26-11D2-AD65-00A0C9AF11A6"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMsmStrings {
        /// <summary>
        /// DispId 0 is the default member, so the indexer maps to Item. It starts at 1.
        /// </summary>
        String this[[In] int Item] { [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        int Count { [DispId(1)] get; }
        /// <summary>
        /// DispId -4 asks for the collection's IEnumVARIANT, which the marshaler wraps so foreach
        /// works.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(EnumeratorToEnumVariantMarshaler))]
        IEnumerator GetEnumerator();
    }
}
