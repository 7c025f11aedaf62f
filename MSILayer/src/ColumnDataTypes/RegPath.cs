namespace MSILayer.ColumnDataTypes
{
  /// <summary>
  /// Drops backslashes at both ends, so "\Software\X\" becomes "Software\X"; null throws.
  /// </summary>
  public class RegPath
  {
    private readonly string _regPath;

    public RegPath(string regPath)
    {
      _regPath = regPath.Trim('\\');
    }

    public override string ToString()
    {
      return _regPath;
    }
  }
}
