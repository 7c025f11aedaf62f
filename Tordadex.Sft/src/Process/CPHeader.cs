/*
 * Holds the values that CpParser.Process reads from the fixed 0x38-byte block at the start of the
 * stream. FirstSectionOffset starts the section chain that ReadSections walks, and each version is
 * kept as four separate 16-bit parts.
 */
using System;

namespace Tordadex.Sft.Process
{
    public class CPHeader
    {
        public uint Identifier { get; set; }
        public uint HeaderSize { get; set; }
        public Guid UniqueID { get; set; }
        public uint FirstSectionOffset { get; set; }
        public uint SectionCount { get; set; }
        public ushort RequiredClientVersionBuid { get; set; }
        public ushort RequiredClientVersionRevision { get; set; }
        public ushort RequiredClientVersionMinor { get; set; }
        public ushort RequiredClientVersionMajor { get; set; }
        public ushort SequencerVersionBuild { get; set; }
        public ushort SequencerVersionRevision { get; set; }
        public ushort SequencerVersionMinor { get; set; }
        public ushort SequencerVersionMajor { get; set; }
    }
}
