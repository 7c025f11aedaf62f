/*
 * Section subtype for the package header, preset to type SMFF, revision 2 and size 29; the parser
 * then fills in its version and dates.
 */
using System;

namespace Tordadex.Sft.Process
{
    public class SMFF : Section
    {
        public UInt32 PackageVersion { get; set; }
        public DateTime PackageCreateDate { get; set; }
        public DateTime PackageModifyDate { get; set; }

        public SMFF()
        {
            this.Type = SectionType.SMFF;
            this.Revision = 2;
            this.Size = 29;
        }
    }
}
