using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace MSILayer.ColumnDataTypes
{
  public static class FileInfoWinAPI
  {
    [StructLayout(LayoutKind.Sequential)]
    private struct VS_FIXEDFILEINFO
    {
      public uint dwSignature;        /* e.g. 0xfeef04bd */
      public uint dwStrucVersion;     /* e.g. 0x00000042 = "0.42" */
      public uint dwFileVersionMS;    /* e.g. 0x00030075 = "3.75" */
      public uint dwFileVersionLS;    /* e.g. 0x00000031 = "0.31" */
      public uint dwProductVersionMS; /* e.g. 0x00030010 = "3.10" */
      public uint dwProductVersionLS; /* e.g. 0x00000031 = "0.31" */
      public uint dwFileFlagsMask;    /* = 0x3F for version "0.42" */
      public uint dwFileFlags;        /* e.g. VFF_DEBUG | VFF_PRERELEASE */
      public uint dwFileOS;           /* e.g. VOS_DOS_WINDOWS16 */
      public uint dwFileType;         /* e.g. VFT_DRIVER */
      public uint dwFileSubtype;      /* e.g. VFT2_DRV_KEYBOARD */
      public uint dwFileDateMS;       /* e.g. 0 */
      public uint dwFileDateLS;       /* e.g. 0 */
    }

    /// <summary>
    /// Gives an empty string when the language cannot be read.
    /// </summary>
    public static string GetFileLanguageLCIDString(string filePath)
    {
      ushort? fileLanguageLcid = GetFileLanguageLCID(filePath);

      if (!fileLanguageLcid.HasValue)
        return string.Empty;

      return fileLanguageLcid.Value.ToString(NumberFormatInfo.InvariantInfo);
    }

    public static ushort? GetFileLanguageLCID(string filePath)
    {
      try
      {
        if (string.IsNullOrEmpty(filePath))
          return null;

        // Longer paths get the \\?\ prefix to pass the MAX_PATH limit.
        if (filePath.Length > 250)
          filePath = @"\\?\" + filePath;

        int Handle;
        var lenFileInfo = Win32Imports.GetFileVersionInfoSize(filePath, out Handle);

        // A size of zero means the file has no version resource or could not be read.
        if (lenFileInfo == 0)
          return null;

        var fileinfo = new byte[lenFileInfo];
        if (!Win32Imports.GetFileVersionInfo(filePath, Handle, lenFileInfo, fileinfo))
          return null;

        IntPtr Value;
        uint VLen;
        if (!Win32Imports.VerQueryValue(fileinfo, @"\VarFileInfo\Translation", out Value, out VLen))
          return null;

        // Reads only the first word of the first translation entry, the language, and skips the
        // code page.
        return (ushort?) Marshal.PtrToStructure(Value, typeof(ushort));
      }
      catch (Exception)
      {
        // Any failure here gives null instead of throwing.
        return null;
      }
    }

    /// <summary>
    /// Gives an empty string on any failure; a null path throws into the catch.
    /// </summary>
    public static string GetFileVersion(string filePath)
    {
      try
      {
        if (filePath.Length > 250)
          filePath = @"\\?\" + filePath;

        int Handle;
        var lenFileInfo = Win32Imports.GetFileVersionInfoSize(filePath, out Handle);

        if (lenFileInfo == 0)
          return string.Empty;

        var fileinfo = new byte[lenFileInfo];
        if (!Win32Imports.GetFileVersionInfo(filePath, Handle, lenFileInfo, fileinfo))
          return string.Empty;

        IntPtr Value;
        uint VLen;
        // The root block "\" holds the fixed file info.
        if (!Win32Imports.VerQueryValue(fileinfo, @"\", out Value, out VLen))
          return string.Empty;

        VS_FIXEDFILEINFO vsfi = (VS_FIXEDFILEINFO)Marshal.PtrToStructure(Value, typeof(VS_FIXEDFILEINFO));
        // Each 32-bit half carries two 16-bit parts; 0x00030075 gives 3 and 117.
        uint F1 = vsfi.dwFileVersionMS >> 16;
        uint F2 = vsfi.dwFileVersionMS & 0xFFFF;
        uint F3 = vsfi.dwFileVersionLS >> 16;
        uint F4 = vsfi.dwFileVersionLS & 0xFFFF;

        return $"{F1}.{F2}.{F3}.{F4}";
      }
      catch (Exception)
      {
        return string.Empty;
      }
    }
  }
}
