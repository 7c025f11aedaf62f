namespace MSILayer.ColumnDataTypes
{
  /// <summary>
  /// Holds condition text as given; ToString may return null.
  /// </summary>
  public class Condition
  {
    private string _condition;

    public Condition(string condition)
    {
      _condition = condition;
    }

    public override string ToString()
    {
      return _condition;
    }
  }
}
