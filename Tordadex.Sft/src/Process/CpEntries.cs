using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Machine registry section of the state file: a header, fixed 72-byte records and a string
    /// table of names and value data.
    /// </summary>
    public class MachineVRD
    {
        public uint EntryCount { get; set; }
        public uint StringTableSize { get; set; }
        public List<MachineVRDEntry> Entries { get; set; }
    }

    /// <summary>
    /// One 72-byte record of the machine registry section. The Pointer fields are record indexes
    /// (uint.MaxValue for none); the P links are the same links as objects while a section is
    /// built.
    /// </summary>
    public class MachineVRDEntry
    {
        public uint NameOffset { get; set; }
        public uint NameSize { get; set; }
        public uint ValueDataOffset { get; set; }
        public uint ValueDataSize { get; set; }
        public ulong Reserved1 { get; set; }
        public DateTime LastWrittenTimeStamp { get; set; }
        public uint Reserved2 { get; set; }
        public VRDAttribs Attributes { get; set; }
        public RegistryEntryType EntryType { get; set; }
        public RegistryDataType ValueType { get; set; }
        public uint HasValues { get; set; }
        public uint Reserved3 { get; set; }
        public uint PointerToParent { get; set; }
        public uint PointerToValue { get; set; }
        public uint PointerToChildKey { get; set; }
        public uint PointerToNextKey { get; set; }
        public string Name { get; set; }
        public byte[] Value { get; set; }

        public uint index;
        [XmlIgnore] public MachineVRDEntry PParent;
        [XmlIgnore] public MachineVRDEntry PChild;
        [XmlIgnore] public MachineVRDEntry PNext;
        [XmlIgnore] public MachineVRDEntry PValue;
    }

    /// <summary>
    /// Maps a package path to the path the application sees. Offsets are from the entry start.
    /// </summary>
    public class MappingDataEntry
    {
        public uint EntrySize { get; set; }
        public uint EntryBlockHeaderSize { get; set; }
        public uint VirtualizedPathSize { get; set; }
        public uint VirtualizedPathOffset { get; set; }
        public uint PackagePathSize { get; set; }
        public uint PackagePathOffset { get; set; }
        public uint PathFlags { get; set; }
        public uint Attributes { get; set; }
        public string PackagePath { get; set; }
        public string VirtualizedPath { get; set; }
    }

    /// <summary>
    /// A font file the package registers.
    /// </summary>
    public class FontDataEntry
    {
        public uint EntrySize { get; set; }
        public uint EntryBlockHeaderSize { get; set; }
        public uint EntryFlags { get; set; }
        public uint PathOffset { get; set; }
        public uint PathSize { get; set; }
        public string Path { get; set; }
    }

    /// <summary>
    /// A folder of the virtual file system with its short name. FullName is only kept while the
    /// list is built.
    /// </summary>
    public class ListOfVFSEntry
    {
        public uint EntrySize { get; set; }
        public uint EntryBlockHeaderSize { get; set; }
        public uint Reserved { get; set; }
        public uint SubentryCount { get; set; }
        public uint NameOffset { get; set; }
        public uint NameSize { get; set; }
        public uint ShortnameOffset { get; set; }
        public uint ShortnameSize { get; set; }
        public string Name { get; set; }
        public string Shortname { get; set; }
        [XmlIgnore]
        public string FullName { get; set; }
    }

    /// <summary>
    /// A named kernel object that is not virtualized.
    /// </summary>
    public class NTObjectsEntry
    {
        public uint EntrySize { get; set; }
        public uint EntryBlockHeaderSize { get; set; }
        public uint NameSize { get; set; }
        public uint NameOffset { get; set; }
        public string ObjectName { get; set; }
    }
}
