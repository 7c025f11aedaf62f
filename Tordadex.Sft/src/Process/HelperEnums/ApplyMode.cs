namespace Tordadex.Sft.Process.HelperEnums
{
    /// <summary>
    /// Decisions for file conflict resolver
    /// </summary>
    public enum ApplyMode
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so inserting or reordering one
        /// changes the stored numbers.
        /// </summary>
        ApplyToAll,
        AutoRename,
        Cancel,
        LargerOnly,
        NewerOnly,
        None,
        Rename,
        RenameAll,
        Replace,
        ReplaceAll,
        Skip,
        SkipAll
    }
}
