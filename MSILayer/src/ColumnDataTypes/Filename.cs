using System.Text.RegularExpressions;

namespace MSILayer.ColumnDataTypes
{
  /// <summary>
  /// Parses the "short|long" form; without a pipe the whole text is taken as the long name.
  /// </summary>
  public class Filename
  {
    private readonly string longName;
    private readonly string shortName;

    /// <summary>
    /// Anchored only at the end, so it takes the text after the last pipe; both parts are optional,
    /// so it always matches.
    /// </summary>
    private static readonly Regex longNameRx    = new Regex(@"\|?(?<longName>[^\\\?\|><\:/\*""\n]{1,65535})?$" , RegexOptions.ExplicitCapture);
    /// <summary>
    /// A short name is at most 12 characters and must be followed by a pipe.
    /// </summary>
    private static readonly Regex shortNameRx   = new Regex(@"^(?<shortName>[^\\\?\|><\:/\*""+,;=\[\]]{1,12})\|", RegexOptions.ExplicitCapture);

    public Filename(string filename, bool checkFormat = true)
    {
      // "." stands for the parent directory and bypasses both patterns.
      if (filename == ".")
      {
        shortName = longName = filename;
        return;
      }

      var shortNameMatch  = shortNameRx.Match(filename);
      var longNameMatch   = longNameRx.Match(filename);

      if (shortNameMatch.Success && longNameMatch.Success)
      {
        shortName   = shortNameMatch.Groups["shortName"].Value;
        longName    = longNameMatch.Groups["longName"].Value;
      }
      else if (!shortNameMatch.Success && longNameMatch.Success)
      {
        shortName   = string.Empty;
        longName    = longNameMatch.Groups["longName"].Value;

        // The long pattern stops at a forbidden character, so a mismatch here means the input held
        // one.
        if (!string.Equals(longName, filename))
        {
          if (checkFormat)
          {
            throw new System.FormatException($"Filename is not in expected format. Filename: '{filename}'");
          }
        }
      }
      else
      {
        // Reached when no short name exists and the long pattern fails.
        throw new System.FormatException($"Filename is not in expected format. Filename: '{filename}'");
      }
    }

    /// <summary>
    /// True when there is no short name or both forms are the same.
    /// </summary>
    public bool IsShort => string.IsNullOrEmpty(Short) || Short == Long;

    public string Long => longName;

    /// <summary>
    /// Falls back to the short name when the long one is empty.
    /// </summary>
    public string PathName => string.IsNullOrEmpty(longName) ? shortName : longName;

    public string Short => shortName;

    public static bool operator ==(Filename left, Filename right)
    {
      return Equals(left, right);
    }

    public static bool operator !=(Filename left, Filename right)
    {
      return !Equals(left, right);
    }

    public override bool Equals(object obj)
    {
      if (obj == null) return false;

      var filename = obj as Filename;

      if (filename == null) return false;

      return Equals(filename);
    }

    public bool Equals(Filename obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return Equals(obj.shortName, shortName) && Equals(obj.longName, longName);
    }

    public override int GetHashCode()
    {
      return ((shortName != null ? shortName.GetHashCode() : 0) * 397) ^ (longName != null ? longName.GetHashCode() : 0);
    }

    public override string ToString()
    {
      // Prints "short|long" only when both parts are present.
      if (shortName != ".")
      {
        if (!string.IsNullOrEmpty(longName))
        {
          if (!string.IsNullOrEmpty(shortName))
            return $"{shortName}|{longName}";

          return longName;
        }

        return shortName;
      }

      return ".";
    }
  }
}
