/*
 * Plain holder for a block map entry; BlockPointers stays null until a caller assigns it.
 */
using System.Collections.Generic;

namespace Tordadex.Sft.Process
{
    public class BlockMapEntry
    {
        public uint DirectoryEntry { get; set; }
        public uint BlockCount { get; set; }
        public List<uint> BlockPointers { get; set; }
    }
}
