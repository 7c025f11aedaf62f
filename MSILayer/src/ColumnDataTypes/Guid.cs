using System;

namespace MSILayer.ColumnDataTypes
{
  /// <summary>
  /// Wraps System.Guid so it always prints in the braced upper-case form.
  /// </summary>
  public class Guid
  {
    private System.Guid _guid;

    public Guid()
    {
      _guid = System.Guid.NewGuid();
    }

    public Guid(string guid)
    {
      _guid = new System.Guid(guid);
    }

    public override string ToString()
    {
      // The "b" format gives {xxxxxxxx-xxxx-...} in braces; the text is then upper-cased.
      return _guid.ToString("b").ToUpper();
    }
  }
}
