/*
 * Describes a BMAP section: the constructor fixes its type, revision 2 and version 1, while the
 * other fields stay settable.
 */
using System;

namespace Tordadex.Sft.Process
{
    public class BMAP : Section
    {
        public BMAP()
        {
            this.Type = SectionType.BMAP;
            this.Revision =2;
            this.Version= 1;

        }
        public Guid ID { get; set; }
        public uint Version { get; set; }
        public byte BitsPerBlock { get; set; }
        public Compression Compression { get; set; }
    }
}
