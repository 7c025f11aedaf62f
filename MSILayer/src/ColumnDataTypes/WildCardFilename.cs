namespace MSILayer.ColumnDataTypes
{
  /// <summary>
  /// Holds the file name text as given; ToString may return null.
  /// </summary>
  public class WildCardFilename
  {
    private string _filename;

    public WildCardFilename(string filename)
    {
      _filename = filename;
    }

    public override string ToString()
    {
      return _filename;
    }
  }
}
