using System;
using System.Runtime.InteropServices;

namespace SystemMonitoring.Utils.Native
{
    static class NativeMethods
    {
        /// <summary>
        /// The port name is marshalled as a UTF-16 string. The handle written to hPort is released
        /// with CloseHandle.
        /// </summary>
        [DllImport( "fltlib.dll", CharSet = CharSet.Unicode )]
        public static extern HRESULT FilterConnectCommunicationPort(
            string lpPortName,
            uint dwOptions,
            IntPtr lpContext,
            ushort wSizeOfContext,
            IntPtr lpSecurityAttributes,
            ref IntPtr hPort );

        /// <summary>
        /// Failure comes back as the HRESULT, so no last error is kept. lpBytesReturned tells how
        /// much of lpOutBuffer was filled.
        /// </summary>
        [DllImport( "fltlib.dll" )]
        public static extern HRESULT FilterSendMessage(
            IntPtr hPort,
            IntPtr lpInBuffer,
            uint dwInBufferSize,
            IntPtr lpOutBuffer,
            uint dwOutBufferSize,
            ref uint lpBytesReturned );

        [DllImport( "kernel32.dll", SetLastError = true )]
        [return: MarshalAs( UnmanagedType.Bool )]
        public static extern bool CloseHandle( IntPtr hObject );

        /// <summary>
        /// Null names open the active database of the local machine. The handle is zero on failure
        /// and is released with CloseServiceHandle, not CloseHandle.
        /// </summary>
        [DllImport( "advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true )]
        public static extern IntPtr OpenSCManager( string lpMachineName, string lpDatabaseName, SC_MANAGER_ACCESS dwDesiredAccess );

        [DllImport( "advapi32.dll", SetLastError = true )]
        [return: MarshalAs( UnmanagedType.Bool )]
        public static extern bool CloseServiceHandle( IntPtr hSCObject );
    }
}
