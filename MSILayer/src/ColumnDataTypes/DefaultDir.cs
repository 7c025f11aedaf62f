namespace MSILayer.ColumnDataTypes
{
  /// <summary>
  /// A value with a colon keeps its full text for output, but only the part after the first colon
  /// is compared.
  /// </summary>
  public class DefaultDir
  {
    private readonly Filename   _dir;
    private readonly string     _mutant;

    public Filename Dir => _dir;

    [System.Obsolete("Use ToString() instead")]
    public string Mutant => _mutant;

    public DefaultDir(string dirname, bool checkFormat = true)
    {
      // For "a:b|c" the tokens are "a" and "b|c"; a null dirname throws here.
      var tokens = dirname.Split(':');
      if (tokens.Length > 1)
      {
        _mutant = dirname;
        _dir    = new Filename(tokens[1], checkFormat);
      }
      else if (dirname.IndexOf('|') != -1 || dirname == ".")
      {
        // Only this branch leaves the raw text unset, so ToString rebuilds it from the parsed
        // name.
        _dir = new Filename(dirname, checkFormat);
      }
      else
      {
        _mutant = dirname;
        // A plain name without a pipe is parsed with format checks off.
        _dir    = new Filename(dirname, false);
      }
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as DefaultDir);
    }

    public override string ToString()
    {
      // The raw text wins over the parsed name, so "x:y" prints unchanged.
      return _mutant ?? _dir.ToString();
    }

    public bool Equals(DefaultDir obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      return Equals(obj._dir, _dir);
    }

    public override int GetHashCode()
    {
      // Hashes only the directory, which matches Equals ignoring the raw text.
      return (_dir != null ? _dir.GetHashCode() : 0) * 397;
    }

    public static bool operator ==(DefaultDir left, DefaultDir right)
    {
      return Equals(left, right);
    }

    public static bool operator !=(DefaultDir left, DefaultDir right)
    {
      return !Equals(left, right);
    }
  }
}
