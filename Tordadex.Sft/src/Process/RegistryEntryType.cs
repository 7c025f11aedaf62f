namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Describes vrd entry type
    /// </summary>
    public enum RegistryEntryType : byte
    {
        /// <summary>
        /// Undefined entry type
        /// </summary>
        None = 0,
        /// <summary>
        /// Registry key (directory) entry type
        /// </summary>
        RegistryKey = 1,
        /// <summary>
        /// Registry key value (file) entry type
        /// </summary>
        RegistryValue = 2,
    }
}
