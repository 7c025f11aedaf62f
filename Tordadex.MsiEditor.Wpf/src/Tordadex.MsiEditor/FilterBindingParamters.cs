namespace Tordadex.MsiEditor
{
    /// <summary>
    /// A filter value and the column it applies to.
    /// </summary>
    public class FilterBindingParamters
    {
        public FilterItem FilterItem { get; set; }

        public string ColumnName { get; set; }
    }
}
