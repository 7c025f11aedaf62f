namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Entry compression types
    /// </summary>
    public enum Compression : byte
    {
        /// <summary>
        /// DEFAULT
        /// </summary>
        None = 0,
        /// <summary>
        /// Z_LIB
        /// </summary>
        ZLib = 0x88,
        /// <summary>
        /// BZIP
        /// </summary>
        BZip2 = 0x84
    }
}
