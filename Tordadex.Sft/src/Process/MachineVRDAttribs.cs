using System;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Bit flags of a machine registry entry; only bits 0x04, 0x10 and 0x20 have a stated meaning
    /// here, and 0x10 is named twice (OverrideLocalKey and OtherBit10).
    /// </summary>
    [Flags]
    public enum MachineVRDAttribs : uint
    {
        /// <summary>
        /// These reserved bits occupy the same positions that VRDAttribs names DeletedNode and
        /// VirtualNode.
        /// </summary>
        Reserved1 = 0x00000040,
        Reserved2 = 0x00000080,

        /// <summary>
        /// Registry key or value is marked to be deleted on stream close
        /// </summary>
        DeletedKey = 0x00000020,

        /// <summary>
        /// Registry key or value should override the local key on stream close
        /// </summary>
        OverrideLocalKey = 0x00000010,

        /// <summary>
        /// --Structure contains a data block which has a type (REG_SZ, REG_DWORD, etc.) and a size.
        /// </summary>
        ValueDataPresent = 0x00000004,

        /// <summary>
        /// The OtherBit names exist so that any raw flag word can be shown bit by bit; several
        /// overlap named members (0x10 with OverrideLocalKey).
        /// </summary>
        OtherBit01 = 0x00000001,
        OtherBit02 = 0x00000002,
        OtherBit08 = 0x00000008,
        OtherBit10 = 0x00000010,

        OtherBit100 = 0x00000100,
        OtherBit200 = 0x00000200,
        /// <summary>
        /// Same bit values as HasValue, VirtualValue and DeletedValue in VRDAttribs.
        /// </summary>
        OtherBit400_HasValue = 0x00000400,
        OtherBit800 = 0x00000800,

        OtherBit1000_VirtualValue = 0x00001000,
        OtherBit2000_DeletedValue = 0x00002000,
        OtherBit4000 = 0x00004000,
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
