using System;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Protection types for folders stored in the .spvrd file
    /// </summary>
    [Flags]
    public enum FolderDataType : byte
    {
        /// <summary>
        /// Folder is protected only by AppData rule
        /// </summary>
        AppData = 0x01,
        /// <summary>
        /// Folder is protected only by UserData rule
        /// </summary>
        UserData = 0x04,
        /// <summary>
        /// Folder is not protected
        /// </summary>
        None = 0x00
    }
}
