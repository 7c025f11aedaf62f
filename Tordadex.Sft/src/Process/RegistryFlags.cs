namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Registry key/value possible values stored in particular bit fields
    /// </summary>
    public enum RegistryFlags : byte
    {
        /// <summary>
        /// Structure contains binary registry data block (value) 
        /// otherwise it's just a key placeholder
        /// </summary>
        HasValue = 0x04,
        /// <summary>
        /// The registry entry should override the local (host) key in existence 
        /// </summary>
        OverrideLocal = 0x10,
        /// <summary>
        /// The registry entry is marked to be deleted when streaming finishes
        /// </summary>
        Deleted = 32,

    }
}
