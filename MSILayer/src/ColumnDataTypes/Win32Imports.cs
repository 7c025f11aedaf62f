using System;
using System.Runtime.InteropServices;

namespace MSILayer.ColumnDataTypes
{
    /// <summary>
    /// version.dll calls that read a file's version resource.
    /// </summary>
    internal static class Win32Imports
    {
        /// <summary>
        /// Returns the size of the version resource, or 0 when the file has none. The buffer for
        /// GetFileVersionInfo must be at least that large.
        /// </summary>
        [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetFileVersionInfoSize(string lptstrFilename, out int lpdwHandle);

        [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool GetFileVersionInfo(string lptstrFilename, int dwHandle, int dwLen, byte[] lpData);

        [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool VerQueryValue(byte[] pBlock, string lpSubBlock, out IntPtr lplpBuffer, out uint puLen);
    }
}
