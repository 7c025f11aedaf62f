/*
 * Declares plain data holders with no logic: VFSEntry carries a long and short name with a
 * subentry count, and VRDEntry records one entry's sizes, name and data offsets and lengths, type,
 * attributes, flags and last write time alongside its Name string and Value bytes.
 */
namespace Tordadex.Sft.Process
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    #region Virtual Registry Driver File Structure protocol

    public class VFSEntry
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }
        public Int32 SubentryCount { get; set; }
    }

    public class VRDEntry
    {
        public UInt32 EntrySize { get; set; }
        public UInt32 HeaderSize { get; set; }
        public RegistryEntryType EntryType { get; set; }
        public UInt32 NameOffset { get; set; }
        public UInt32 NameSize { get; set; }
        public UInt32 DataOffset { get; set; }
        public UInt32 DataLength { get; set; }
        public VRDAttribs Attributes { get; set; }
        public DateTime LastWriteTime { get; set; }
        public RegistryDataType ValueType { get; set; }
        public UInt32 Virtualize { get; set; }
        public VRDFlags Flags { get; set; }
        public String Name { get; set; }
        public Byte[] Value { get; set; }
        /// <summary>
        /// The empty constructor leaves Values and every other reference property null until a
        /// caller assigns them.
        /// </summary>
        public List<VRDEntry> Values { get; set; }


        public VRDEntry()
        {
        }
    }

    #endregion

}
