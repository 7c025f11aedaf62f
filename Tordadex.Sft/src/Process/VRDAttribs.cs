using System;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Registry entry flag word; DeletedNode and VirtualNode reuse the Reserved1 and Reserved2
    /// bits.
    /// </summary>
    [Flags]
    public enum VRDAttribs : uint
    {
        /// <summary>
        /// Zero value, so HasFlag(None) is always true.
        /// </summary>
        None = 0x00000000,

        Reserved1 = 0x00000040,
        Reserved2 = 0x00000080,

        // nodes
        /// <summary>
        /// Registry key or value is marked to be deleted on stream close
        /// </summary>
        DeletedNode = 0x00000040,
        /// <summary>
        /// 2(bit 6) = the registry key should override the local key on stream close
        /// </summary>
        VirtualNode = 0x00000080,

        // values
        HasValue = 0x00000400,
        /// <summary>
        /// HasValue, VirtualValue, DeletedValue and NonDefaultValue sit in bits 10, 12, 13 and 14.
        /// </summary>
        VirtualValue = 0x00001000,
        DeletedValue = 0x00002000,
        /// <summary>
        /// 1(bit 14) = Value is not default (unnamed) for this key
        /// </summary>
        NonDefaultValue = 0x00004000,

        /// <summary>
        /// The editor's names: a deleted key carries Tombstone and a deleted value TombstoneValue,
        /// as CpGenerator writes them; a key made in the editor merges with the local key
        /// (KeyExplicit, as a key that is not overridden), an entry shown with data has HasValue
        /// (AlwaysShow), and the unnamed value has no NonDefaultValue bit (Default).
        /// </summary>
        Tombstone = DeletedValue,
        TombstoneValue = Reserved1,
        KeyExplicit = NonDefaultValue,
        AlwaysShow = HasValue,
        Default = None,

        /// <summary>
        /// OtherBit names cover every remaining bit so that unknown flags can still be shown by
        /// name.
        /// </summary>
        OtherBtOtherBit01 = 0x00000001,
        OtherBit02 = 0x00000002,
        OtherBit04 = 0x00000004,
        OtherBit08 = 0x00000008,

        OtherBit10 = 0x00000010,
        OtherBit20 = 0x00000020,
        OtherBit100 = 0x00000100,
        OtherBit200 = 0x00000200,

        OtherBit800 = 0x00000800,
        OtherBit8000 = 0x00008000,
        OtherBit10000 = 0x00010000,
        OtherBit20000 = 0x00020000,

        OtherBit40000 = 0x00040000,
        OtherBit80000 = 0x00080000,
        OtherBit100000 = 0x00100000,
        OtherBit200000 = 0x00200000,

        OtherBit400000 = 0x00400000,
        OtherBit800000 = 0x00800000,
        OtherBit1000000 = 0x01000000,
        OtherBit2000000 = 0x02000000,

        OtherBit4000000 = 0x04000000,
        OtherBit8000000 = 0x08000000,
        OtherBit10000000 = 0x10000000,
        OtherBit20000000 = 0x20000000,


        OtherBit40000000 = 0x40000000,
        OtherBit80000000 = 0x80000000
    }
}
