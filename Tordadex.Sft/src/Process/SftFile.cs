using System.Collections.Generic;
using System.Linq;
using System;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Class for work with *.sft files
    /// </summary>
    public class SftFile
    {
        /// <summary>
        /// Gets or sets CP file
        /// </summary>
        public CpFile CpFile { get; set; }

        /// <summary>
        /// Gets or sets sections
        /// </summary>
        public List<Section> Sections { get; set; }

        /// <summary>
        /// Gets or sets block map entry
        /// </summary>
        public List<BlockMapEntry> BlockMapEntries { get; set; }

        /// <summary>
        /// Gets or sets dir map entry
        /// </summary>
        public List<DirmapEntry> DirmapEntryData { get; set; }

        public string SftPacketName
        {
            get
            {
                // The root entry is the one whose ParentID is RootGuid. Null when DirmapEntryData
                // is null or when no entry has that parent.
                return DirmapEntryData == null ? null : DirmapEntryData.FirstOrDefault(entry => entry.ParentID == RootGuid)?.LongName;
            }
        }

        public long PacketSize { get; set; }

        public SftFile()
        {
            // Both map lists start empty so readers can add entries without null checks; Sections
            // is left null.
            BlockMapEntries = new List<BlockMapEntry>();
            DirmapEntryData = new List<DirmapEntry>();
        }

        public T GetSection<T>() where T: Section
        {
            // Returns the first section whose runtime type is T or derives from it, or null when
            // none matches. Sections is never set by the constructor, so it must be assigned
            // before this is called.
            return Sections.FirstOrDefault(section => section is T) as T;
        }
        
        public static readonly Guid RootGuid = new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff");
    }
}
