/*
 * Parses a CP stream into a CpFile in two passes. Process reads the fixed header. ReadSections
 * follows the chain of section headers and, through ProcessPages, gathers each section's bytes
 * from its chain of pages. ProcessSections then decodes the known section types from those bytes
 * into lists and values on the CpFile. The chain walks and decoding loops poll
 * BgWorkersSft.ThreadCancel and return early when it is set, leaving the CpFile partly filled.
 * Offsets, sizes and counts that fail the checks raise ApplicationException("Unknown format"). In
 * SftConfig.TestingMode the decoded lists are passed to DebugHelper.DumpToXml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Tordadex.Sft.Configuration;
using Tordadex.Sft.Helpers;
using Tordadex.Sft.Threading;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Works on one stream and one CpFile for its lifetime; Process fills the CpFile in place and
    /// replaces its Header and Sections on each call.
    /// </summary>
    public class CpParser
    {
        private Stream CPStream { get; set; }
        private CpFile CpFile { get; set; }

        public CpParser(Stream cpStream, CpFile cpFile)
        {
            // Only the stream is checked here; cpFile is first dereferenced in Process, which
            // writes CpFile.Header.
            if (cpStream == null) throw new ArgumentNullException("cpStream");

            CPStream = cpStream;
            CpFile = cpFile;
        }

        /// <summary>
        /// The header is read from the stream's current position with no seek, while every later
        /// read seeks to an absolute offset, so the stream must already sit at the header start.
        /// </summary>
        public void Process()
        {
            // Bytes past 0x38 are not read even if HeaderSize is larger; the sections are reached
            // through FirstSectionOffset instead.
            byte[] bytes = new byte[0x38]; // CPHeader min size is 0x38

            CpFile.Header = new CPHeader();

            CPStream.Read(bytes, 0, bytes.Length);
            // BitConverter uses host byte order, so fields are read little-endian on little-endian
            // machines: identifier at 0x00, first section at 0x04, header size at 0x0C, GUID at
            // 0x10 to 0x1F, section count at 0x20, versions at 0x28 to 0x37.
            CpFile.Header.Identifier = BitConverter.ToUInt32(bytes, 0);
            CpFile.Header.FirstSectionOffset = BitConverter.ToUInt32(bytes, 4);
            byte[] uniqueIDBytes = new byte[0x10];
            // The Guid(byte[]) constructor takes these 16 bytes with its first three groups as
            // little-endian integers.
            Array.Copy(bytes, 0x10, uniqueIDBytes, 0, uniqueIDBytes.Length);
            //check magic number 00 00 01 00 for identifier 0x10000
            if (CpFile.Header.Identifier != 0x10000) throw new ApplicationException("Unknown format");
            CpFile.Header.HeaderSize = BitConverter.ToUInt32(bytes, 0x0C);
            CpFile.Header.UniqueID = new Guid(uniqueIDBytes);
            CpFile.Header.SectionCount = BitConverter.ToUInt32(bytes, 0x20);
            // Each version is stored as build, revision, minor, major; for example bytes 01 00 02
            // 00 03 00 04 00 at 0x28 give build 1, revision 2, minor 3 and major 4.
            CpFile.Header.RequiredClientVersionBuid = BitConverter.ToUInt16(bytes, 0x28);
            CpFile.Header.RequiredClientVersionRevision = BitConverter.ToUInt16(bytes, 0x2A);
            CpFile.Header.RequiredClientVersionMinor = BitConverter.ToUInt16(bytes, 0x2C);
            CpFile.Header.RequiredClientVersionMajor = BitConverter.ToUInt16(bytes, 0x2E);
            CpFile.Header.SequencerVersionBuild = BitConverter.ToUInt16(bytes, 0x30);
            CpFile.Header.SequencerVersionRevision = BitConverter.ToUInt16(bytes, 0x32);
            CpFile.Header.SequencerVersionMinor = BitConverter.ToUInt16(bytes, 0x34);
            CpFile.Header.SequencerVersionMajor = BitConverter.ToUInt16(bytes, 0x36);

            // All sections must be read before ProcessSections runs, because each decoder finds
            // its section by identifier in CpFile.Sections.
            ReadSections(CpFile.Header);

            ProcessSections();
        }

        /// <summary>
        /// Walks a linked list of 40-byte section headers from FirstSectionOffset until 0xFFFFFFFF.
        /// Each header holds the type in its first two bytes, the data size at 0x1C, the first page
        /// offset at 0x20 and the next section offset at 0x24.
        /// </summary>
        private void ReadSections(CPHeader spHead)
        {
            CpFile.Sections = new List<CPSection>();

            uint sectionOffset = spHead.FirstSectionOffset;
            byte[] sectionHeader = new byte[40];
            // Remembers every offset already visited, so a chain that loops back raises on its
            // second visit instead of running forever.
            HashSet<uint> visitedOffsets = new HashSet<uint>();

            while (sectionOffset != 0xFFFFFFFF)
            {
                // On cancel the list keeps the sections added so far, and Process still calls
                // ProcessSections, which checks the flag again before doing anything.
                if (BgWorkersSft.ThreadCancel()) return;

                // Offsets at or past the stream end are rejected before seeking.
                if (sectionOffset >= CPStream.Length || !visitedOffsets.Add(sectionOffset))
                    throw new ApplicationException("Unknown format");

                CPStream.Seek(sectionOffset, SeekOrigin.Begin);
                CPStream.Read(sectionHeader, 0, sectionHeader.Length);

                CPSection section = new CPSection()
                {
                    Identifier = (SPSectionType)BitConverter.ToUInt16(sectionHeader, 0), //first two bytes
                    SectionSize = BitConverter.ToUInt32(sectionHeader, 0x1C),
                    FirstPageOffset = BitConverter.ToUInt32(sectionHeader, 0x20),
                    NextSectionOffset = BitConverter.ToUInt32(sectionHeader, 0x24),
                };

                // A section cannot claim more bytes than the whole stream, which bounds the array
                // ProcessPages allocates for it.
                if (section.SectionSize > CPStream.Length)
                    throw new ApplicationException("Unknown format");

                ProcessPages(section);

                sectionOffset = section.NextSectionOffset;
                // Sections are added in chain order, so FirstOrDefault in the decoders picks the
                // earliest section of a given type.
                CpFile.Sections.Add(section);
            }
        }

        //copies data from pages into section
        private void ProcessPages(CPSection section)
        {
            // Each page is a 12-byte header, with the next-page offset at 0x08, followed directly
            // by up to 1024 data bytes. Pages are copied in chain order until SectionSize bytes
            // are filled or the chain reaches 0xFFFFFFFF.
            int offset = 0;
            // If the chain ends early, the rest of Data stays zero-filled; a SectionSize of 0
            // gives an empty array and no page is read.
            section.Data = new byte[section.SectionSize];

            byte[] pageHeader = new byte[12];

            uint pageOffset = section.FirstPageOffset;
            int pageCount = 0;
            while (pageOffset != 0xFFFFFFFF && offset < section.SectionSize)
            {
                if (BgWorkersSft.ThreadCancel()) return;

                CPStream.Seek(pageOffset, SeekOrigin.Begin);
                CPStream.Read(pageHeader, 0, pageHeader.Length);

                pageOffset = BitConverter.ToUInt32(pageHeader, 0x08);

                // Worked example: a SectionSize of 2500 takes 1024, 1024 and then 452 bytes from
                // three pages, and the loop stops once offset reaches 2500 even if more pages are
                // linked.
                int toRead = (int)((section.SectionSize - offset) > 1024 ? 1024 : section.SectionSize - offset);
                // The data read follows straight on from the page header, with no seek between
                // them.
                CPStream.Read(section.Data, offset, toRead);
                offset += toRead;
                pageCount++;
            }
        }

        /// <summary>
        /// Runs the decoders in a fixed order, checking for cancel before each one; each decoder
        /// returns quietly when its section is absent, so a file may carry any subset of the types.
        /// </summary>
        private void ProcessSections()
        {
            if (BgWorkersSft.ThreadCancel()) return;
            ProcessMappingDataSection();

            if (BgWorkersSft.ThreadCancel()) return;
            ProcessVRD(SPSectionType.VRD);

            if (BgWorkersSft.ThreadCancel()) return;
            ProcessFontData();

            if (BgWorkersSft.ThreadCancel()) return;
            ProcessListOfVFS();

            if (BgWorkersSft.ThreadCancel()) return;
            ProcessNTObjects();

            if (BgWorkersSft.ThreadCancel()) return;
            ProcessMachineVRD();

            if (BgWorkersSft.ThreadCancel()) return;
            ProcessVRD(SPSectionType.VRDUser);

            if (BgWorkersSft.ThreadCancel()) return;
            ProcessUniqueIDCopy();
        }

        /// <summary>
        /// This layout differs from the other VRD sections: a 12-byte prefix with the entry count
        /// at 0x04 and the string table size at 0x08, then fixed 72-byte records, then a data area
        /// right after the last record that holds names and values at offsets relative to its
        /// start.
        /// </summary>
        private void ProcessMachineVRD()
        {
            CPSection section = CpFile.Sections.Where(item => item.Identifier == SPSectionType.VRDMachine).FirstOrDefault();
            if (section == null) return;

            CpFile.MachineVRD = new MachineVRD();
            CpFile.MachineVRD.Entries = new List<MachineVRDEntry>();

            CpFile.MachineVRD.EntryCount = BitConverter.ToUInt32(section.Data, 0x04);
            CpFile.MachineVRD.StringTableSize = BitConverter.ToUInt32(section.Data, 0x08);
            // Rejects a count whose records would not fit; for example 156 data bytes allow (156 -
            // 12) / 72 = 2 records, and dataStartIndex is then 12 + 2 * 72 = 156.
            if (CpFile.MachineVRD.EntryCount > (uint)(section.Data.Length - 0x0c) / 72)
                throw new ApplicationException("Unknown format");
            uint dataStartIndex = 0x0c + CpFile.MachineVRD.EntryCount * 72;

            int offset = 12;
            for (int i = 0; i < CpFile.MachineVRD.EntryCount; i++)
            {
                if (BgWorkersSft.ThreadCancel()) return;

                MachineVRDEntry entry = new MachineVRDEntry();

                entry.NameOffset = BitConverter.ToUInt32(section.Data, offset);
                entry.NameSize = BitConverter.ToUInt32(section.Data, offset + 0x04);
                entry.ValueDataOffset = BitConverter.ToUInt32(section.Data, offset + 0x08);
                entry.ValueDataSize = BitConverter.ToUInt32(section.Data, offset + 0x0c);
                // Unlike ProcessVRD, which uses FromFileTimeUtc, this timestamp is converted to
                // local time.
                entry.LastWrittenTimeStamp = DateTime.FromFileTime(BitConverter.ToInt64(section.Data, offset + 0x18));
                entry.Attributes = (VRDAttribs)BitConverter.ToUInt32(section.Data, offset + 0x24);
                // The type fields are 32 bits on disk, but the byte cast keeps only their low byte
                // before the enum conversion.
                entry.EntryType = (RegistryEntryType)(byte)BitConverter.ToUInt32(section.Data, offset + 0x28);
                entry.ValueType = (RegistryDataType)(byte)BitConverter.ToUInt32(section.Data, offset + 0x2C);
                entry.HasValues = BitConverter.ToUInt32(section.Data, offset + 0x30);
                entry.PointerToParent = BitConverter.ToUInt32(section.Data, offset + 0x38);
                entry.PointerToValue = BitConverter.ToUInt32(section.Data, offset + 0x3c);
                entry.PointerToChildKey = BitConverter.ToUInt32(section.Data, offset + 0x40);
                entry.PointerToNextKey = BitConverter.ToUInt32(section.Data, offset + 0x44);
                // NameSize is a byte count of UTF-16 text, so a 5-character name has NameSize 10.
                entry.Name = Encoding.Unicode.GetString(section.Data, (int)(dataStartIndex + entry.NameOffset), (int)entry.NameSize);
                // A value offset of 0xFFFFFFFF or a zero size means there is no value, and Value
                // stays null.
                if (entry.ValueDataOffset != 0xFFFFFFFF && entry.ValueDataSize > 0)
                {
                    entry.Value = new byte[entry.ValueDataSize];
                    Array.Copy(section.Data, dataStartIndex + entry.ValueDataOffset, entry.Value, 0, entry.ValueDataSize);
                    // The prefix stripping below is skipped in testing mode, so dumped entries
                    // keep their raw value bytes.
                    if (!SftConfig.TestingMode)
                    {
                        if (entry.ValueType == RegistryDataType.REG_EXPAND_SZ || entry.ValueType == RegistryDataType.REG_MULTI_SZ || entry.ValueType == RegistryDataType.REG_SZ)
                        {
                            // String values longer than 10 bytes that start with 01 01 carry a
                            // prefix: a 32-bit variable count at byte 2, then four bytes per
                            // variable. Only the text after these is kept, and its last two bytes
                            // are dropped as well.
                            if (entry.Value.Length > 10 && entry.Value[0] == 0x01 && entry.Value[1] == 0x01)
                            {
                                int sectionStart = 0x02;
                                int fixedStart = 0x02;
                                int fixedEnd = 0x04;
                                int vSize = 0x04;
                                uint varCount = BitConverter.ToUInt32(entry.Value, sectionStart);
                                // Worked example: ValueDataSize 30 with varCount 2 gives 30 - 2 -
                                // 4 - 8 - 2 = 14 bytes, copied from byte 2 + 4 + 8 = 14 of the
                                // value.
                                long realDataSize = (varCount > 0) ? (entry.ValueDataSize - sectionStart - fixedEnd - (varCount * vSize) - fixedStart) : entry.ValueDataSize;
                                // An odd length is cut by one so the kept bytes form whole UTF-16
                                // code units; for example 15 becomes 14.
                                if (realDataSize % 2 != 0) realDataSize -= 1;
                                entry.Value = new byte[realDataSize];
                                Array.Copy(section.Data, dataStartIndex + entry.ValueDataOffset + sectionStart + fixedEnd + (varCount * vSize), entry.Value, 0, realDataSize);
                                // ValueDataSize is rewritten to the stripped length, so it no
                                // longer matches the size stored in the record.
                                entry.ValueDataSize = (uint)realDataSize;
                            }
                        }
                    }
                }

                // Records are a fixed 72 bytes, so the cursor advances by 72 whatever the fields
                // hold.
                offset += 72;

                CpFile.MachineVRD.Entries.Add(entry);
            }

            if (SftConfig.TestingMode)
            {
                DebugHelper.DumpToXml(CpFile.MachineVRD.Entries);
            }
        }

        /// <summary>
        /// Reads back-to-back variable-length entries, each starting with its total size. Path
        /// offsets are relative to the entry's start, and path sizes are byte counts of UTF-16
        /// text.
        /// </summary>
        private void ProcessMappingDataSection()
        {
            CPSection section = CpFile.Sections.Where(item => item.Identifier == SPSectionType.MappingData).FirstOrDefault();
            if (section == null) return;

            CpFile.MappingDataEntries = new List<MappingDataEntry>();

            int offset = 0;
            while (offset < section.Data.Length)
            {
                if (BgWorkersSft.ThreadCancel()) return;

                MappingDataEntry mdEntry = new MappingDataEntry();

                mdEntry.EntrySize = BitConverter.ToUInt32(section.Data, offset);
                // A zero size ends the list; returning here also skips the testing-mode dump,
                // which runs only when the loop reaches the end of the data.
                if (mdEntry.EntrySize == 0)
                    return;
                CheckEntrySize(mdEntry.EntrySize, offset, section.Data);
                mdEntry.EntryBlockHeaderSize = BitConverter.ToUInt32(section.Data, offset + 0x04);
                mdEntry.VirtualizedPathSize = BitConverter.ToUInt32(section.Data, offset + 0x08);
                mdEntry.VirtualizedPathOffset = BitConverter.ToUInt32(section.Data, offset + 0x0C);
                mdEntry.PackagePathSize = BitConverter.ToUInt32(section.Data, offset + 0x10);
                mdEntry.PackagePathOffset = BitConverter.ToUInt32(section.Data, offset + 0x14);
                mdEntry.PathFlags = BitConverter.ToUInt32(section.Data, offset + 0x18);
                mdEntry.Attributes = BitConverter.ToUInt32(section.Data, offset + 0x1c);
                mdEntry.PackagePath = Encoding.Unicode.GetString(section.Data, offset + (int)mdEntry.PackagePathOffset, (int)mdEntry.PackagePathSize);
                mdEntry.VirtualizedPath = Encoding.Unicode.GetString(section.Data, offset + (int)mdEntry.VirtualizedPathOffset, (int)mdEntry.VirtualizedPathSize);

                CpFile.MappingDataEntries.Add(mdEntry);

                // Advancing by EntrySize lets entries carry path text of any length, and
                // CheckEntrySize has already kept this step inside the data.
                offset += (int)mdEntry.EntrySize;
            }

            if (SftConfig.TestingMode)
            {
                DebugHelper.DumpToXml(CpFile.MappingDataEntries);
            }
        }

        /// <summary>
        /// Serves both the VRD and VRDUser sections, choosing the CpFile list to fill from the type
        /// and returning for any other type. Entries sit back to back; each has a 0x34-byte fixed
        /// part, followed directly by its name and then its value.
        /// </summary>
        private void ProcessVRD(SPSectionType sectionType)
        {
            CPSection section = CpFile.Sections.Where(item => item.Identifier == sectionType).FirstOrDefault();
            if (section == null) return;

            List<VRDEntry> spVRDList = null;

            if (sectionType == SPSectionType.VRD)
            {
                spVRDList = CpFile.RegistryEntries = new List<VRDEntry>();
            }
            if (sectionType == SPSectionType.VRDUser)
            {
                spVRDList = CpFile.UserRegistryEntries = new List<VRDEntry>();
            }

            if (spVRDList == null)
                return;

            int offset = 0;
            uint vrdSize;

            // A size is read only while four bytes remain, and a zero size or the end of the data
            // stops the walk.
            while (offset <= section.Data.Length - 4 && (vrdSize = BitConverter.ToUInt32(section.Data, offset)) != 0)
            {
                if (BgWorkersSft.ThreadCancel()) return;

                VRDEntry vrdEntry = new VRDEntry();

                CheckEntrySize(vrdSize, offset, section.Data);
                vrdEntry.EntrySize = vrdSize;
                vrdEntry.HeaderSize = BitConverter.ToUInt32(section.Data, offset + 0x04);
                vrdEntry.EntryType = (RegistryEntryType)(byte)BitConverter.ToUInt32(section.Data, offset + 0x08);
                vrdEntry.NameOffset = BitConverter.ToUInt32(section.Data, offset + 0x0c);
                vrdEntry.NameSize = BitConverter.ToUInt32(section.Data, offset + 0x10);
                vrdEntry.DataOffset = BitConverter.ToUInt32(section.Data, offset + 0x14);
                vrdEntry.DataLength = BitConverter.ToUInt32(section.Data, offset + 0x18);
                vrdEntry.Attributes = (VRDAttribs)BitConverter.ToUInt32(section.Data, offset + 0x1c);
                // Here the FileTime is converted as UTC.
                vrdEntry.LastWriteTime = DateTime.FromFileTimeUtc(BitConverter.ToInt64(section.Data, offset + 0x20));
                vrdEntry.ValueType = (RegistryDataType)(byte)BitConverter.ToUInt32(section.Data, offset + 0x28);
                vrdEntry.Virtualize = BitConverter.ToUInt32(section.Data, offset + 0x2c);
                vrdEntry.Flags = (VRDFlags)(byte)BitConverter.ToUInt32(section.Data, offset + 0x30);
                // The name is taken from 0x34 into the entry, and the value starts right after
                // NameSize bytes of name.
                vrdEntry.Name = Encoding.Unicode.GetString(section.Data, offset + 0x34, (int)vrdEntry.NameSize);
                if (vrdEntry.DataLength > 0)
                {
                    vrdEntry.Value = new byte[vrdEntry.DataLength];
                    Array.Copy(section.Data, offset + 0x34 + vrdEntry.NameSize, vrdEntry.Value, 0, vrdEntry.Value.Length);
                    // The same 01 01 prefix stripping as in ProcessMachineVRD applies here in
                    // every mode; for example DataLength 22 with varCount 1 keeps 22 - 2 - 4 - 4 -
                    // 2 = 10 bytes, starting at byte 10 of the value.
                    if (vrdEntry.ValueType == RegistryDataType.REG_EXPAND_SZ || vrdEntry.ValueType == RegistryDataType.REG_MULTI_SZ || vrdEntry.ValueType == RegistryDataType.REG_SZ)
                    {
                        if (vrdEntry.DataLength > 10 && vrdEntry.Value[0] == 0x01 && vrdEntry.Value[1] == 0x01)
                        {
                            int sectionStart = 0x02;
                            int fixedStart = 0x02;
                            int fixedEnd = 0x04;
                            int vSize = 0x04;
                            uint varCount = BitConverter.ToUInt32(vrdEntry.Value, sectionStart);
                            long realDataSize = (varCount > 0) ? (vrdEntry.DataLength - sectionStart - fixedEnd - (varCount * vSize) - fixedStart) : vrdEntry.DataLength;
                            if (realDataSize % 2 != 0) realDataSize -= 1;
                            vrdEntry.Value = new byte[realDataSize];
                            Array.Copy(section.Data, offset + 0x34 + vrdEntry.NameSize + sectionStart + fixedEnd + (varCount * vSize), vrdEntry.Value, 0, realDataSize);
                            vrdEntry.DataLength = (uint)realDataSize;
                        }
                    }
                }

                spVRDList.Add(vrdEntry);

                // EntrySize moves the cursor, not the name and value lengths, so any bytes after
                // the value inside an entry are stepped over.
                offset += (int)vrdEntry.EntrySize;
            }

            if (SftConfig.TestingMode)
            {
                if (sectionType == SPSectionType.VRD)
                {
                    DebugHelper.DumpToXml(CpFile.RegistryEntries);
                }

                if (sectionType == SPSectionType.VRDUser)
                {
                    // User entries are passed with a "USER" argument so their dump can be told
                    // apart from the machine-wide VRD dump.
                    DebugHelper.DumpToXml(CpFile.UserRegistryEntries, "USER");
                }
            }
        }

        /// <summary>
        /// Uses the same entry walk as the mapping data: size at 0x00, path offset at 0x0C relative
        /// to the entry start, and path byte size at 0x10.
        /// </summary>
        private void ProcessFontData()
        {
            CPSection section = CpFile.Sections.Where(item => item.Identifier == SPSectionType.Fonts).FirstOrDefault();
            if (section == null) return;

            CpFile.FontEntries = new List<FontDataEntry>();

            int offset = 0;
            while (offset < section.Data.Length)
            {
                if (BgWorkersSft.ThreadCancel()) return;

                FontDataEntry fontEntry = new FontDataEntry();

                fontEntry.EntrySize = BitConverter.ToUInt32(section.Data, offset);
                // Unlike the mapping, VFS and NT object loops, a zero size here breaks out of the
                // loop instead of returning.
                if (fontEntry.EntrySize == 0)
                    break;
                CheckEntrySize(fontEntry.EntrySize, offset, section.Data);
                fontEntry.EntryBlockHeaderSize = BitConverter.ToUInt32(section.Data, offset + 0x04);
                fontEntry.EntryFlags = BitConverter.ToUInt32(section.Data, offset + 0x08);
                fontEntry.PathOffset = BitConverter.ToUInt32(section.Data, offset + 0x0C);
                fontEntry.PathSize = BitConverter.ToUInt32(section.Data, offset + 0x10);
                fontEntry.Path = Encoding.Unicode.GetString(section.Data, offset + (int)fontEntry.PathOffset, (int)fontEntry.PathSize);

                CpFile.FontEntries.Add(fontEntry);

                offset += (int)fontEntry.EntrySize;
                // This dump sits inside the loop, so in testing mode the growing list is passed to
                // DumpToXml after each entry.
                if (SftConfig.TestingMode)
                {
                    DebugHelper.DumpToXml(CpFile.FontEntries);
                }
            }
        }

        /// <summary>
        /// Each entry carries two UTF-16 strings, a name and a short name, each at an offset
        /// relative to the entry start; SubentryCount is stored but does not change how far the
        /// cursor moves.
        /// </summary>
        private void ProcessListOfVFS()
        {
            CPSection section = CpFile.Sections.Where(item => item.Identifier == SPSectionType.ListOfVFS).FirstOrDefault();
            if (section == null) return;

            CpFile.ListOfVFSEntries = new List<ListOfVFSEntry>();

            int offset = 0;
            while (offset < section.Data.Length)
            {
                if (BgWorkersSft.ThreadCancel()) return;

                ListOfVFSEntry vfsEntry = new ListOfVFSEntry();

                vfsEntry.EntrySize = BitConverter.ToUInt32(section.Data, offset);
                if (vfsEntry.EntrySize == 0)
                    return;
                CheckEntrySize(vfsEntry.EntrySize, offset, section.Data);
                vfsEntry.EntryBlockHeaderSize = BitConverter.ToUInt32(section.Data, offset + 0x04);
                vfsEntry.Reserved = BitConverter.ToUInt32(section.Data, offset + 0x08);
                vfsEntry.SubentryCount = BitConverter.ToUInt32(section.Data, offset + 0x0C);
                vfsEntry.NameOffset = BitConverter.ToUInt32(section.Data, offset + 0x10);
                vfsEntry.NameSize = BitConverter.ToUInt32(section.Data, offset + 0x14);
                vfsEntry.ShortnameOffset = BitConverter.ToUInt32(section.Data, offset + 0x18);
                vfsEntry.ShortnameSize = BitConverter.ToUInt32(section.Data, offset + 0x1C);
                vfsEntry.Name = Encoding.Unicode.GetString(section.Data, offset + (int)vfsEntry.NameOffset, (int)vfsEntry.NameSize);
                vfsEntry.Shortname = Encoding.Unicode.GetString(section.Data, offset + (int)vfsEntry.ShortnameOffset, (int)vfsEntry.ShortnameSize);

                CpFile.ListOfVFSEntries.Add(vfsEntry);

                offset += (int)vfsEntry.EntrySize;
            }

            if (SftConfig.TestingMode)
            {
                DebugHelper.DumpToXml(CpFile.ListOfVFSEntries);
            }
        }

        /// <summary>
        /// Each entry holds one object name, with its size at 0x08 and its offset at 0x0C, the same
        /// order as the mapping data, while the font and VFS entries put the offset first.
        /// </summary>
        private void ProcessNTObjects()
        {
            CPSection section = CpFile.Sections.Where(item => item.Identifier == SPSectionType.NTObjects).FirstOrDefault();
            if (section == null) return;

            CpFile.NTObjectsEntries = new List<NTObjectsEntry>();

            int offset = 0;
            while (offset < section.Data.Length)
            {
                if (BgWorkersSft.ThreadCancel()) return;

                NTObjectsEntry ntObjEntry = new NTObjectsEntry();

                ntObjEntry.EntrySize = BitConverter.ToUInt32(section.Data, offset);
                if (ntObjEntry.EntrySize == 0)
                    return;
                CheckEntrySize(ntObjEntry.EntrySize, offset, section.Data);
                ntObjEntry.EntryBlockHeaderSize = BitConverter.ToUInt32(section.Data, offset + 0x04);
                ntObjEntry.NameSize = BitConverter.ToUInt32(section.Data, offset + 0x08);
                ntObjEntry.NameOffset = BitConverter.ToUInt32(section.Data, offset + 0x0C);
                ntObjEntry.ObjectName = Encoding.Unicode.GetString(section.Data, offset + (int)ntObjEntry.NameOffset, (int)ntObjEntry.NameSize);

                CpFile.NTObjectsEntries.Add(ntObjEntry);

                offset += (int)ntObjEntry.EntrySize;
            }

            if (SftConfig.TestingMode)
            {
                DebugHelper.DumpToXml(CpFile.NTObjectsEntries);
            }
        }

        /// <summary>
        /// Guards each step of the entry walks: an entry must be non-empty and lie wholly inside
        /// data. For example, with 100 bytes and offset 60, a size of 40 passes and ends exactly at
        /// 100, while 41 raises.
        /// </summary>
        private static void CheckEntrySize(uint entrySize, int offset, byte[] data)
        {
            if (entrySize == 0 || offset < 0 || offset >= data.Length || entrySize > (uint)(data.Length - offset))
                throw new ApplicationException("Unknown format");
        }

        private void ProcessVirtualRegistryData()
        {
            CPSection section = CpFile.Sections.Where(item => item.Identifier == SPSectionType.VRDMachine).FirstOrDefault();
            if (section == null) return;
        }

        private void ProcessUniqueIDCopy()
        {
            CPSection section = CpFile.Sections.Where(item => item.Identifier == SPSectionType.UniqueIDCopy).FirstOrDefault();
            if (section == null) return;

            // Guid(byte[]) needs exactly 16 bytes and throws ArgumentException for any other
            // length, so this section's data must be 16 bytes long.
            CpFile.UniqueIdentifier = new Guid(section.Data);
        }
    }
}
