/*
 * Holds one section's header fields and the bytes gathered from its chain of pages.
 */
namespace Tordadex.Sft.Process
{
    public class CPSection
    {
        public uint Offset { get; set; }
        public SPSectionType Identifier { get; set; }
        public uint SectionSize { get; set; }
        public uint FirstPageOffset { get; set; }
        public uint NextSectionOffset { get; set; }
        public byte[] Data { get; set; }

        public CPSection()
        {
            // 0xFFFFFFFF is the end-of-chain marker that ReadSections stops at, so a new section
            // links nowhere by default.
            NextSectionOffset = 0xFFFFFFFF;
        }
    }
}
