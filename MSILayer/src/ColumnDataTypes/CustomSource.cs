namespace MSILayer.ColumnDataTypes
{
  /// <summary>
  /// Holds custom source text as given; ToString may return null.
  /// </summary>
  public class CustomSource
  {
    private string _customSource;

    public CustomSource(string customSource)
    {
      _customSource = customSource;
    }

    public override string ToString()
    {
      return _customSource;
    }
  }
}
