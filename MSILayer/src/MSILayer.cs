using System;
using System.Runtime.InteropServices;

namespace MSILayer
{
  /// <summary>
  /// Same field order and widths as the Win32 FILETIME, so it can be passed to native calls as is.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct FILETIME
  {
    private readonly uint dwLowDateTime;
    private readonly uint dwHighDateTime;

    public FILETIME(DateTime dateTime)
    {
      ulong fileTime = (ulong) dateTime.ToFileTimeUtc();

      // Splits the 64-bit count of 100-ns ticks into low and high halves; the cast keeps only the
      // lower 32 bits.
      dwLowDateTime = (uint) fileTime;
      dwHighDateTime = (uint) (fileTime >> 32);
    }

    public DateTime DateTimeUtc => DateTime.FromFileTimeUtc(((long) dwHighDateTime << 32) + dwLowDateTime);
  }

  public static class MsiEumsExtensionMethods
  {
    public static bool IsAttributeSet(this ComponentAttributes attributes, ComponentAttributes attribute)
    {
      // A zero flag cannot be tested by masking, so it counts as set only when neither SourceOnly
      // nor Optional is set.
      if (attribute == 0) return (attributes & (ComponentAttributes.msidbComponentAttributesSourceOnly | ComponentAttributes.msidbComponentAttributesOptional)) == 0;
      return (attributes & attribute) == attribute;
    }
  }
}
