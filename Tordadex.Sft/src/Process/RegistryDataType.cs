namespace Tordadex.Sft.Process
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms724884%28v=vs.85%29.aspx
    /// </summary>
    public enum RegistryDataType : byte
    {
        /// <summary>
        /// No value type
        /// </summary>
        REG_NONE = 0,
        /// <summary>
        /// Unicode nul terminated string
        /// </summary>
        REG_SZ = 1,
        /// <summary>
        /// Unicode nul terminated string(with environment variable references)
        /// </summary>
        REG_EXPAND_SZ = 2,
        /// <summary>
        /// Free form binary
        /// </summary>
        REG_BINARY = 3,
        /// <summary>
        /// 32-bit number
        /// </summary>
        REG_DWORD = 4,
        /// <summary>
        /// 32-bit number (same as REG_DWORD)
        /// </summary>
        REG_DWORD_BIG_ENDIAN = 5,
        /// <summary>
        /// Symbolic Link (unicode)
        /// </summary>
        REG_LINK = 6,
        /// <summary>
        /// Multiple Unicode strings
        /// </summary>
        REG_MULTI_SZ = 7,
        /// <summary>
        /// Resource list in the resource map
        /// </summary>
        REG_RESOURCE_LIST = 8,
        /// <summary>
        /// Resource list in the hardware description
        /// </summary>
        REG_FULL_RESOURCE_DESCRIPTOR = 9,
        /// <summary>
        /// Resource list in the hardware description
        /// </summary>
        REG_RESOURCE_REQUIREMENTS_LIST = 10,
        /// <summary>
        /// 64-bit number
        /// </summary>
        REG_QWORD = 11,
    }
}
