namespace Tordadex.MsiEditor
{
    /// <summary>
    /// One choice of a lookup list: the value written to the cell and a text that describes it,
    /// e.g. a directory key and its target path.
    /// </summary>
    public class SpecialLookupCollectionItem
    {
        public SpecialLookupCollectionItem(string text, string infoField)
        {
            Text = text;
            InfoField = infoField;
        }

        public string Text { get; set; }

        public string InfoField { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
