/*
 * Describes a CIDX section: the constructor fixes its type and revision 3, with compression, a
 * security flag and subsection sizes left settable.
 */
using System;

namespace Tordadex.Sft.Process
{
    public class CIDX : Section
    {
        public CIDX()
        {
            this.Type = SectionType.CIDX;
            this.Revision = 3;
        }
        public SECD SECD { get; set; }
        public Compression CompressionType { get; set; }
        public byte SecurityDescriptorsEnforced { get; set; }
        public uint SecurityDescriptorSubsectionSize { get; set; }
        public uint DirectoryMapSubsectionSize { get; set; }
    }
}
