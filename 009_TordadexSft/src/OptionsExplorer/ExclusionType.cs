namespace Tordadex.Sft.OptionsExplorer
{
    /// <summary>
    /// Kind of a user-set exclusion (ExclusionItem.Type).
    /// </summary>
    public enum ExclusionType
    {
    }
}
