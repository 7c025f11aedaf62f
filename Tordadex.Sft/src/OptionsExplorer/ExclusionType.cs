namespace Tordadex.Sft.OptionsExplorer
{
    /// <summary>
    /// Kind of a user-set exclusion (ExclusionItem.Type).
    /// </summary>
    public enum ExclusionType
    {
        /// <summary>A file or folder of the package (AreaType.FS of a ruleset).</summary>
        FS,
        /// <summary>A registry key of the package (AreaType.REG of a ruleset).</summary>
        REG
    }
}
