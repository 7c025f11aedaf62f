/*
 * Base for all sections, holding a type, size, revision, raw Data bytes and an Offset, all
 * settable with no checks.
 */
using System;

namespace Tordadex.Sft.Process
{
    public class Section
    {
        public SectionType Type { get; set; }
        public uint Size { get; set; }
        public byte Revision { get; set; }
        public byte[] Data { get; set; }
        public long Offset { get; set; }
    }
}
