namespace MSILayer.ColumnDataTypes
{
  /// <summary>
  /// Null cabinet text prints as an empty string.
  /// </summary>
  public class Cabinet
  {
    private string _cab;

    public Cabinet(string cab)
    {
      _cab = cab;
    }

    public override string ToString()
    {
      return _cab ?? string.Empty;
    }
  }
}
