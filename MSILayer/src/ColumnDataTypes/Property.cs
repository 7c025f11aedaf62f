namespace MSILayer.ColumnDataTypes
{
  /// <summary>
  /// Holds a property name as given; ToString may return null.
  /// </summary>
  public class Property
  {
    private string _property;

    public Property(string property)
    {
      _property = property;
    }

    public override string ToString()
    {
      return _property;
    }
  }
}
