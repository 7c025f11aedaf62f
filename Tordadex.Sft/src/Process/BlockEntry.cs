/*
 * Plain holder for one block's fields; it computes and checks nothing, so callers must fill every
 * value.
 */
using System;

namespace Tordadex.Sft.Process
{
    public class BlockEntry
    {
        public byte FBNum { get; set; }
        public Guid DirectoryEntryID { get; set; }
        public uint DataOffset { get; set; }
        public ushort DataSize { get; set; }
        public ushort PhysicalDataSize { get; set; }
    }
}
