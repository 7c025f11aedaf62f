namespace MSILayer
{
    /// <summary>
    /// Value of a single field of an MSI record
    /// </summary>
    public interface IMSIValue
    {
        MSIColumnInfo ColumnInfo { get; }
        int? IntegerData { get; set; }
        string StringData { get; set; }
    }
}
