using System;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Attribute types for files and folders stored in the pvfs
    /// </summary>
    [Flags]
    public enum SoftricityAttribs : byte
    {
        /// <summary>
        /// Combinable flags; None is zero, so HasFlag(None) is always true.
        /// </summary>
        None = 0x00,
        AppData = 0x01,
        AppConfig = 0x02,
        UserData = 0x04,
        UserConfig = 0x08,
        Permanent = 0x10,
        Override = 0x20,
        /// <summary>
        /// Other names for the same flags: an isolated file is AppData, a merged entry carries no
        /// Override flag, OVERRIDEN is Override.
        /// </summary>
        Isolated = AppData,
        Merge = None,
        OVERRIDEN = Override,
        /// <summary>
        /// A transparent folder merges with the local one: it carries no more than AppData.
        /// </summary>
        Transparent = AppData
    }
}
