namespace Tordadex.Sft.Helpers
{
    /// <summary>
    /// Shell icon size asked of IconExtractor.
    /// </summary>
    public enum IconSize
    {
        Large,
        Small
    }
}
