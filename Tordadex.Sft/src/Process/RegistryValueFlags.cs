namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Value entry presense means either Normal or Deleted value
    /// </summary>
    public enum RegistryValueFlags : byte
    {
        /// <summary>
        /// Normal registry value
        /// </summary>
        Normal = 0x80,
        /// <summary>
        /// Registry value that is marked to be deleted when streaming finishes
        /// </summary>
        Deleted = Normal | 0x40,
    }
}
