namespace MSILayer.ColumnDataTypes
{
  /// <summary>
  /// Holds shortcut target text as given; ToString may return null.
  /// </summary>
  public class Shortcut
  {
    private string _target;

    public  Shortcut(string target)
    {
      _target = target;
    }

    public override string ToString()
    {
      return _target;
    }
  }
}
