using System;

namespace MSILayer.ColumnDataTypes
{
  /// <summary>
  /// Compares ordinally; null text prints as an empty string.
  /// </summary>
  public class Formatted
  {
    private readonly string _formatted;

    public Formatted(string formatted)
    {
      _formatted = formatted;
    }

    public override string ToString()
    {
      return _formatted ?? string.Empty;
    }

    public override bool Equals(object obj)
    {
      // A null value matches only null.
      if (_formatted == null && obj == null) return true;
      if (_formatted == null || obj == null) return false;
      // Compares the text ordinally against a Formatted or a string; other objects are unequal.
      if (obj is Formatted) return Equals((Formatted)obj);
      return obj is string && Equals((string)obj);
    }

    public bool Equals(string str)
    {
      if (_formatted == null && str == null) return true;
      if (_formatted == null || str == null) return false;
      return _formatted.Equals(str, StringComparison.Ordinal);
    }

    public bool Equals(Formatted str)
    {
      if (_formatted == null && str == null) return true;
      if (_formatted == null || str == null) return false;
      return _formatted.Equals(str._formatted, StringComparison.Ordinal);
    }

    public override int GetHashCode()
    {
      // Null and empty text get the same hash.
      return (_formatted ?? string.Empty).GetHashCode();
    }
  }
}
