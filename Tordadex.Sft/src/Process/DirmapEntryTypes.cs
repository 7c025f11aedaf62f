namespace Tordadex.Sft.Process
{
    /// <summary>
    /// DIRMAP.XML entry types
    /// </summary>
    public enum DirmapEntryTypes : byte
    {
        /// <summary>
        /// File
        /// </summary>
        File = 1,
        /// <summary>
        /// Directory
        /// </summary>
        Directory = 2
    }
}
