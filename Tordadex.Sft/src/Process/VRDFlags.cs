using System;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// vrd.xml entry flags.
    /// Flags may mean that parsed strings are included by other nodes
    /// </summary>
    [Flags]
    public enum VRDFlags : byte
    {
        /// <summary>
        /// Value field is included in other structures
        /// </summary>
        None = 0,
        /// <summary>
        /// Key/value name is contained in other parts
        /// </summary>
        ParsedKey = 1,
        /// <summary>
        /// Value name is contained in other parts
        /// </summary>
        ParsedData = 2
    }
}
