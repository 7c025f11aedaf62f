using System.Text;
using System.Text.RegularExpressions;

namespace MSILayer.ColumnDataTypes
{
  public class Identifier
  {
    /// <summary>
    /// An identifier begins with a letter or underscore, followed by letters, digits, underscores
    /// or dots.
    /// </summary>
    private static readonly Regex reId           = new Regex(@"^[_a-zA-Z][_a-zA-Z\.\d]*$");
    private static readonly Regex _reFirstLetter = new Regex(@"^[_a-zA-Z]");
    /// <summary>
    /// The underscore is left out, so each underscore already present is counted as replaced.
    /// </summary>
    private static readonly Regex _reNextLetter  = new Regex(@"[a-zA-Z\.\d]");

    private static readonly Identifier _targetdir     = new Identifier("TARGETDIR");
    private static readonly Identifier _null          = new Identifier(null);
    private static readonly Identifier _installdir    = new Identifier("INSTALLDIR");

    private readonly string _id;

    public static Identifier TARGETDIR => _targetdir;

    public static Identifier INSTALLDIR => _installdir;

    public static Identifier NULL => _null;

    #region Implicit Conversion
    public static implicit operator Identifier(string str)
    {
      return new Identifier(str);
    }

    public static implicit operator string(Identifier id)
    {
      // A null Identifier converts to an empty string, never null.
      return (id ?? new Identifier(null)).ToString();
    }
    #endregion

    public Identifier(string id, bool noNormalize = false) : this(id, "id", noNormalize)
    {
    }

    public Identifier(string id, string defaultId, bool noNormalize = false)
    {
      if (id != null)
      {
        // replace non-ASCII characters
        id = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(id));

        // Check if Id is already normalized
        if (!noNormalize)
        {
          // Normalizes only text that is not already valid.
          if (!reId.Match(id).Success)
            id = Normalize(id, defaultId);
        }
      }

      _id = id;
    }

    /// <summary>
    /// Check if the id is a valid identifier
    /// </summary>
    /// <param name="id"></param>
    /// <returns>true - if id is correct</returns>
    public static bool IsValidID(string id)
    {
      return !string.IsNullOrEmpty(id) && reId.IsMatch(id);
    }

    private static string Normalize(string id, string defaultId)
    {
      if (!_reFirstLetter.Match(id).Success)
      {
        // A leading digit or dot gets an underscore in front, so "1a" becomes "_1a".
        id = "_" + id;
      }

      var strb = new StringBuilder();
      var count = 0;
      foreach (var c in id.ToCharArray())
      {
        char add = c;
        if (!_reNextLetter.Match(c.ToString()).Success)
        {
          add = '_';
          count++;
        }

        strb.Append(add);
      }

      // main goal for this convertsion is to create a usable identifer
      // if we have too many underscores as a result of the conversion. The id becomes "useless", indeed
      // it even may be difficult to comprehend (WIX accepts only 4 underscores in a row).
      // Thus we just fall back to the automatically-generated id without deriving it from the file(component) name

      return count <= (strb.Length < 2 ? 0 : strb.Length - 2) ? strb.ToString() : defaultId;
    }
    
    #region Object overrides
    public override bool Equals(object obj)
    {
      return Equals(obj as Identifier);
    }

    public bool Equals(Identifier obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return Equals(obj._id, _id);
    }

    public static bool operator ==(Identifier x, Identifier y)
    {
      if (ReferenceEquals(null, x) && ReferenceEquals(null, y)) return true;
      if (ReferenceEquals(null, x) && !ReferenceEquals(null, y)) return false;
      // When x is set and y is null, Equals returns false.
      return x.Equals(y);
    }

    public static bool operator !=(Identifier x, Identifier y)
    {
      return !(x == y);
    }

    public override int GetHashCode()
    {
      return _id == null ? 0 : _id.GetHashCode();
    }

    public override string ToString()
    {
      return _id ?? string.Empty;
    }
    #endregion
  }
}
