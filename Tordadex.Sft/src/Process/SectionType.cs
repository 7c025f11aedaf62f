namespace Tordadex.Sft.Process
{
    /// <summary>
    /// PVFS section types. All section types are fixed length - 8 bytes.
    /// </summary>
    public enum SectionType
    {
        /// <summary>
        /// Text: SMFF
        /// </summary>
        SMFF = 0,
        /// <summary>
        /// Text: PROP
        /// </summary>
        PROP = 0x1,
        /// <summary>
        /// Text: INDX
        /// </summary>
        INDX = 0x2,
        /// <summary>
        /// Text: CIDX
        /// </summary>
        CIDX = 0x3,
        /// <summary>
        /// Text: SECD
        /// </summary>
        SECD = 0x4,
        /// <summary>
        /// Text: BMAP
        /// </summary>
        BMAP = 0x5,
        /// <summary>
        /// Text: CONT
        /// </summary>
        CONT = 0x6,
        /// <summary>
        /// Text: DATA
        /// </summary>
        DATA = 0x7,
    }
}
