using System;
using System.Collections.Generic;
using System.IO;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// One directory-map record describing a file or folder in the package.
    /// </summary>
    public class DirmapEntry
    {
        /// <summary>
        /// DM version
        /// </summary>
        public uint Version { get; set; }
        
        public DirmapEntryTypes Type { get; set; }

        public Guid ID { get; set; }
        public Guid ParentID { get; set; }

        public string ShortName { get; set; }

        public string LongName { get; set; }

        /// <summary>
        /// Access time..CreationTime, LastAccess, LastModify
        /// </summary>
        public DateTime AccessDate { get; set; }

        /// <summary>
        /// Modify time..CreationTime, LastAccess, LastModify
        /// </summary>
        public DateTime ModifyDate { get; set; }

        /// <summary>
        /// Creation time..CreationTime, LastAccess, LastModify
        /// </summary>
        public DateTime CreateDate { get; set; }

        public FileAttributes FsAttribs { get; set; }

        /// <summary>
        /// SoftricityAttribs - ReadOnly/EXT/Original etc
        /// </summary>
        public SoftricityAttribs Attribs
        {
            get { return _attribs; }
            set { _attribs = value; }
        }
        private SoftricityAttribs _attribs;

        /// <summary>
        /// Blocks and compressedParts are not created here; both stay null until assigned.
        /// </summary>
        public List<BlockEntry> Blocks { get; set; }

        public List<byte[]> compressedParts { get; set; }

        /// <summary>
        /// Decompressed file size
        /// </summary>
        public uint Size { get; set; }

        /// <summary>
        /// compressed file size
        /// </summary>
        public uint cSize { get; set; }

        /// <summary>
        /// Field rather than property, so it is ignored by property-based binding or serializers.
        /// </summary>
        public Stream Source;

        public SecurityDescriptor SecurityDescriptor { get; set; }
    }
}
