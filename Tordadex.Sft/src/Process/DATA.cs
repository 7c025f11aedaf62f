/*
 * Describes a DATA section record with a dictionary entry GUID, a feature block number, an offset
 * and sizes; the constructor sets the inherited Type to DATA, Size to 45 and Revision to 1.
 */
using System;

namespace Tordadex.Sft.Process
{
    public class DATA : Process.Section
    {
        public Guid DictionaryEntryID { get; set; }
        public short FeatureBlockNumber { get; set; }
        public uint DataOffset { get; set; }
        public ushort DataSize { get; set; }
        public ushort PhysicalDataSize { get; set; }
        public DATA()
        {
            Type = Process.SectionType.DATA;
            Size = 45;
            Revision = 1;
            DataSize = 0;
        }
    }
}
