using System;
using System.Runtime.InteropServices;

namespace Tordadex.Sft.Exe
{
    /// <summary>
    /// Layout must match the native SHFILEINFO: MAX_PATH (260) characters for the display name
    /// and 80 for the type name.
    /// </summary>
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public IntPtr iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }
}
