/*
 * Reads a package stream section by section and decodes each known section into typed fields, then
 * extracts the embedded osguard.cp file and hands it to CpParser. Process drives the work:
 * GetNextSection reads each section's header and body from the shared stream, a per-type method
 * decodes it, and the section is appended to SftFile.Sections so that later decoders can look up
 * earlier ones such as PROP. The directory map built from CIDX and the block map built from BMAP
 * are what LoadFile and SaveFile use to find a file's blocks inside the DATA section and
 * decompress them. Most loops check BgWorkersSft.ThreadCancel and stop early when it returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Tordadex.Sft.Configuration;
using Tordadex.Sft.Helpers;
using Tordadex.Sft.Threading;
using ZetaLongPaths;
using Ionic.Zlib;
using System.Security.Principal;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// Class for .SFT file parsing.
    /// </summary>
    public class SftParser
    {
        /// <summary>
        /// Holds the result of Process: Sections is filled in Process, DirmapEntryData in
        /// ProcessCIDX, BlockMapEntries in ProcessBMAP and CpFile in ProcessCpFile.
        /// </summary>
        public SftFile SftFile { get; set; }

        /// <summary>
        /// Must be readable and seekable, because Process reads Length and both GetNextSection and
        /// LoadFile call Seek. Its position is shared, so LoadFile moves it away from where
        /// sequential parsing left it.
        /// </summary>
        Stream SftStream { get; set; }
        CpParser CpParser { get; set; }

        public SftParser(Stream sftStream)
        {
            if(sftStream == null)
                throw new ArgumentNullException("sftStream");
            SftStream = sftStream;
        }

        /// <summary>
        /// Processes .SFT file.
        /// </summary>
        public void Process(out Guid packageGuid)
        {
            // The result is rebuilt on every call, but the stream is not rewound, so a second call
            // parses from the stream's current position.
            SftFile = new SftFile();
            SftFile.Sections = new List<Section>();

            Section section;
            // Sections are read in stream order until the position reaches the stream length.
            // ProcessCIDX only sees sections already added below, so PROP must come before CIDX in
            // the stream for its compression to apply.
            while ((section = GetNextSection()) != null)
            {
                if (BgWorkersSft.ThreadCancel())
                {
                    // On cancel the out value is Guid.Empty, and PacketSize and the cp file are
                    // left unset.
                    packageGuid = Guid.Empty;
                    return;
                }

                // Section types without a decoder here are still kept, with only their header
                // fields and raw Data.
                switch (section.Type)
                {
                    case SectionType.SMFF:
                        ProcessSMFF((SMFF)section);
                        break;
                    case SectionType.PROP:
                        ProcessPROP((PROP)section);
                        break;
                    case SectionType.INDX:
                        ProcessINDX((INDX)section);
                        break;
                    case SectionType.CIDX:
                        this.ProcessCIDX((CIDX)section);
                        break;
                    case SectionType.BMAP:
                        this.ProcessBMAP((BMAP)section);
                        break;
                    case SectionType.CONT:
                        this.ProcessCONT((CONT)section);
                        break;
                    case SectionType.DATA:
                        ProcessDATA((DATA)section);
                        break;
                }

                // The section is added after it is decoded, so a decoder never finds its own
                // section in the list.
                SftFile.Sections.Add(section);
            }
            // Only the first INDX section supplies the package ID; without one the caller gets
            // Guid.Empty.
            INDX indx = SftFile.Sections.FirstOrDefault(x => x is INDX) as INDX;
            if (indx != null)
            {
                packageGuid = indx.PackageID;
            }
            else {
                packageGuid = Guid.Empty;
            }
            SftFile.PacketSize = SftStream.Length;
            
            // Runs last because it needs the directory map, the block map and the DATA section
            // gathered above.
            ProcessCpFile();
        }

        /// <summary>
        /// Processes SMFF section
        /// </summary>
        /// <param name="smff">SMFF section</param>
        static void ProcessSMFF(SMFF smff)
        {
            // Data starts right after the 9-byte header. It holds a 32-bit version at 0, then two
            // 64-bit FILETIME values at 4 and 12, read as UTC. That is 4 + 8 + 8 = 20 bytes,
            // matching the constructor's size of 29 minus the header.
            smff.PackageVersion     = BitConverter.ToUInt32(smff.Data, 0);
            smff.PackageCreateDate  = DateTime.FromFileTimeUtc(BitConverter.ToInt64(smff.Data, 4));
            smff.PackageModifyDate  = DateTime.FromFileTimeUtc(BitConverter.ToInt64(smff.Data, 12));

            // In testing mode each decoder dumps its decoded section as XML for inspection.
            if(SftConfig.TestingMode)
                DebugHelper.DumpToXml(smff);
        }
        /// <summary>
        /// Processes PROP section
        /// </summary>
        /// <param name="prop">PROP section</param>
        static void ProcessPROP(PROP prop)
        {
            // Four 32-bit fields sit at 0, 8, 12 and 16; bytes 4 to 7 are not read. The
            // Compression read here is what ProcessCIDX and LoadFile use to decompress.
            prop.Bitrate        = BitConverter.ToUInt32(prop.Data, 0);
            prop.StreamID       = BitConverter.ToUInt32(prop.Data, 8);
            prop.Compression    = (Compression)BitConverter.ToUInt32(prop.Data, 12);
            prop.BlockSize      = BitConverter.ToUInt32(prop.Data, 16);

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml(prop);
        }
        /// <summary>
        /// Processes INDX section
        /// </summary>
        /// <param name="indx">INDX section</param>
        static void ProcessINDX(INDX indx)
        {
            // Bytes 4 to 19 form the package GUID. Guid(byte[]) reads its first three fields
            // little-endian, so the GUID's text form is not the raw byte order.
            byte[] value = new byte[16];

            Array.Copy(indx.Data, 4, value, 0, value.Length);
            indx.PackageID                  = new Guid(value);
            // Sizes follow as 32-bit values at 20 to 36, then 64-bit offsets at 40 to 64.
            // BlockmapOffset at 72 is read as 32 bits, and the two directory-map dates are UTC
            // FILETIMEs at 80 and 88.
            indx.DirectoryMapVersion        = BitConverter.ToUInt32(indx.Data, 20);
            indx.SECDMapSize                = BitConverter.ToUInt32(indx.Data, 24);
            indx.DirectoryMapSize           = BitConverter.ToUInt32(indx.Data, 28);
            indx.TotalFileDataSize          = BitConverter.ToUInt32(indx.Data, 32);
            indx.BlockmapSize               = BitConverter.ToUInt32(indx.Data, 36);
            indx.FB1DataSize                = BitConverter.ToUInt64(indx.Data, 40);
            indx.SECDOffset                 = BitConverter.ToUInt64(indx.Data, 48);
            indx.DirectoryMapOffset         = BitConverter.ToUInt64(indx.Data, 56);
            indx.FB1Offset                  = BitConverter.ToUInt64(indx.Data, 64);
            indx.BlockmapOffset             = BitConverter.ToUInt32(indx.Data, 72);
            indx.DirmapCreateDate           = DateTime.FromFileTimeUtc(BitConverter.ToInt64(indx.Data, 80));
            indx.DirmapModifyDate           = DateTime.FromFileTimeUtc(BitConverter.ToInt64(indx.Data, 88));

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml(indx);
        }
        /// <summary>
        /// Processes CIDX section
        /// </summary>
        /// <param name="cidx">CIDX section</param>
        void ProcessCIDX(CIDX cidx)
        {
            // The header holds the compression at 0, a flag byte at 4 and the two subsection sizes
            // at 8 and 12; bytes 5 to 7 are not read.
            cidx.CompressionType            = (Compression)BitConverter.ToUInt32(cidx.Data, 0);
            cidx.SecurityDescriptorsEnforced = cidx.Data[4];
            cidx.SecurityDescriptorSubsectionSize = BitConverter.ToUInt32(cidx.Data, 8);
            cidx.DirectoryMapSubsectionSize = BitConverter.ToUInt32(cidx.Data, 12);

            // The security descriptor subsection starts at 16 and the directory map follows it
            // directly. For example, with a 100-byte SECD subsection the map begins at 116.
            byte[] secdData = new byte[cidx.SecurityDescriptorSubsectionSize];
            byte[] dirmapData = new byte[cidx.DirectoryMapSubsectionSize];
            Array.Copy(cidx.Data, 16, secdData, 0, cidx.SecurityDescriptorSubsectionSize);
            Array.Copy(cidx.Data, cidx.SecurityDescriptorSubsectionSize + 16, dirmapData, 0, cidx.DirectoryMapSubsectionSize);

            // Decompression uses the compression of an earlier PROP section and falls back to None
            // when no PROP has been added yet.
            PROP prop = SftFile.Sections.Find(item => item.Type == SectionType.PROP) as PROP;

            secdData = UncompressData(prop != null ? prop.Compression : Compression.None, secdData);
            dirmapData = UncompressData(prop != null ? prop.Compression : Compression.None, dirmapData);

            // SECD processing
            List<SecurityDescriptor> lSecDescriptors = ProcessSECD(secdData);

            // This list is replaced each time a CIDX section is decoded, so with several CIDX
            // sections only the last one's entries remain.
            SftFile.DirmapEntryData = new List<DirmapEntry>();
            Int32 DataPosition = 0;
            byte[] guidBuffer = new byte[16];
            // The map is expected to hold at least one entry, because the loop body runs before
            // the length check.
            do
            {
                if(BgWorkersSft.ThreadCancel())
                    return;

                DirmapEntry entry = new DirmapEntry();
                // Each entry begins with a fixed 92-byte header: version at 0, own GUID at 4,
                // parent GUID at 20, the two name lengths at 36 and 38, a type byte at 40, size at
                // 44, file attributes at 52 and a flag byte at 56.
                entry.Version = BitConverter.ToUInt32(dirmapData, DataPosition);
                Array.Copy(dirmapData, DataPosition + 4, guidBuffer, 0, guidBuffer.Length);
                entry.ID = new Guid(guidBuffer);
                Array.Copy(dirmapData, DataPosition + 20, guidBuffer, 0, guidBuffer.Length);
                entry.ParentID = new Guid(guidBuffer);
                // These lengths are byte counts, not character counts: Encoding.Unicode uses two
                // bytes per character, so a value of 20 means a 10-character name.
                UInt16 nameOff = BitConverter.ToUInt16(dirmapData, DataPosition + 36);
                UInt16 shortnameOff = BitConverter.ToUInt16(dirmapData, DataPosition + 38);
                entry.Type = (DirmapEntryTypes)dirmapData[DataPosition + 40];
                entry.Size = BitConverter.ToUInt32(dirmapData, DataPosition + 44);
                entry.FsAttribs = (FileAttributes)BitConverter.ToUInt32(dirmapData, DataPosition + 52);
                entry.Attribs = (SoftricityAttribs)dirmapData[DataPosition + 56];

                // These three dates are converted to local time, unlike the UTC dates in SMFF and
                // INDX.
                entry.CreateDate = DateTime.FromFileTime(BitConverter.ToInt64(dirmapData, DataPosition + 66));
                entry.ModifyDate = DateTime.FromFileTime(BitConverter.ToInt64(dirmapData, DataPosition + 74));
                entry.AccessDate = DateTime.FromFileTime(BitConverter.ToInt64(dirmapData, DataPosition + 82));

                if (lSecDescriptors != null)
                {
                    // A 16-bit index at offset 90 picks this entry's descriptor from the decoded
                    // list.
                    entry.SecurityDescriptor = lSecDescriptors[BitConverter.ToInt16(dirmapData, DataPosition + 90)];
                }

                // The names follow the header back to back: the long name at 92, the short name
                // right after it.
                entry.LongName = Encoding.Unicode.GetString(dirmapData, DataPosition + 92, (int)nameOff);
                entry.ShortName = Encoding.Unicode.GetString(dirmapData, DataPosition + 92 + nameOff, (int)shortnameOff);

                SftFile.DirmapEntryData.Add(entry);

                // Moves past the header and both names. For example, name lengths of 20 and 24
                // advance the position by 92 + 20 + 24 = 136 bytes to the next entry.
                DataPosition += nameOff + 92 + shortnameOff;
            } while (DataPosition < dirmapData.Length);

            

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml(cidx);
        }
        /// <summary>
        /// Processes SECD section.
        /// </summary>
        /// <param name="secd"></param>
        static List<SecurityDescriptor> ProcessSECD(byte[] secd)
        {
            int iOffset = 0;
            while (iOffset < secd.Length)
            {
                byte[] sig = new byte[9];
                Array.Copy(secd, iOffset, sig, 0, sig.Length);
                iOffset += 9;
                UInt32 rSize = BitConverter.ToUInt32(secd, iOffset = iOffset + 10);
                UInt32 csdSize = BitConverter.ToUInt32(secd, iOffset = iOffset + 8);
                iOffset += 4;
                byte[] csd = new byte[csdSize];
                Array.Copy(secd, iOffset, csd, 0, csd.Length);
                SecurityIdentifier securityIdentifier = new SecurityIdentifier(csd, 0);
                iOffset += (Int32)csdSize;
            }
            return null;
        }
        /// <summary>
        /// Processes BMAP section
        /// </summary>
        /// <param name="bmap">BMAP section</param>
        void ProcessBMAP(BMAP bmap)
        {
            byte[] guidBuffer = new byte[16];

            // The GUID occupies 0 to 15, followed by a version byte at 16, a bits-per-block byte
            // at 20 and a compression byte at 21; bytes 17 to 19 are not read.
            Array.Copy(bmap.Data, 0, guidBuffer, 0, guidBuffer.Length);
            bmap.ID             = new Guid(guidBuffer);
            bmap.Version        = bmap.Data[16];
            bmap.BitsPerBlock   = bmap.Data[20];
            bmap.Compression    = (Compression)bmap.Data[21];

            // Uncompressed maps keep their size field at 22 and compressed ones at 26. The
            // entries, or the compressed payload, start four bytes later, at 26 or 30.
            int iPos = (int)bmap.Compression == 0 ? 22 : 26;
            uint dataSize = BitConverter.ToUInt32(bmap.Data, iPos);

            byte[] data = new byte[0];

            iPos += 4;
            // When compressed, exactly dataSize bytes are decompressed and parsing restarts at 0
            // in the output. Otherwise the section's own Data is walked from offset 26 to its end.
            if (bmap.Compression != Compression.None)
            {
                data = new byte[dataSize];
                Array.Copy(bmap.Data, iPos, data, 0, data.Length);
                data = UncompressData(bmap.Compression, data);

                iPos = 0;
            }
            else
                data = bmap.Data;

            SftFile.BlockMapEntries = new List<BlockMapEntry>();
            // Each entry is a directory-entry key, a block count, and that many 32-bit block
            // pointers, so it takes 8 + 4 × count bytes; an entry with three blocks takes 20
            // bytes.
            while (iPos < data.Length)
            {
                if (BgWorkersSft.ThreadCancel())
                    return;

                BlockMapEntry bItem = new BlockMapEntry()
                {
                    DirectoryEntry = BitConverter.ToUInt32(data, iPos),
                    BlockCount = BitConverter.ToUInt32(data, iPos + 4)
                };
                iPos += 8;
                bItem.BlockPointers = new List<uint>();
                for (Int32 i = 0; i < bItem.BlockCount; ++i)
                {
                    bItem.BlockPointers.Add(BitConverter.ToUInt32(data, iPos));
                    iPos += 4;
                }

                SftFile.BlockMapEntries.Add(bItem);
            }

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml(SftFile.BlockMapEntries);

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml(bmap);
        }
        /// <summary>
        /// Processes CONT section
        /// </summary>
        /// <param name="cont">CONT section</param>
        void ProcessCONT(CONT cont)
        {
            // The GUID count at 12 is stored, but only the history count at 16 drives parsing;
            // bytes 0 to 11 are not read.
            cont.VersionGUIDCount = BitConverter.ToUInt32(cont.Data, 12);
            cont.HistoryEntryCount = BitConverter.ToUInt32(cont.Data, 16);
            byte[] value = new byte[16];

            // The GUID array starts at 20. Its first element becomes Version and is also the first
            // history entry's Guid.
            Array.Copy(cont.Data, 20, value, 0, value.Length);
            cont.Version = new Guid(value);

            // History records start right after HistoryEntryCount GUIDs of 16 bytes each; with 2
            // entries that is 2 × 16 + 20 = 52.
            int iPos = (Int32)(cont.HistoryEntryCount * 16 + 20);
            for (uint i = 0u; i < cont.HistoryEntryCount; ++i)
            {
                if (BgWorkersSft.ThreadCancel())
                    return;

                var history = new CONT.History();

                // The i-th history record is paired with the i-th GUID of the array.
                Array.Copy(cont.Data, 20 + i * 16, value, 0, value.Length);
                history.Guid = new Guid(value);

                // Offset 0 of each record holds its total size, which is read further down. Fixed
                // fields run from 4 to 156, and bytes 120 to 127 and 136 to 139 are not read.
                history.SequencerVersionMajor = BitConverter.ToUInt32(cont.Data, iPos + 4);
                history.SequencerVersionMinor = BitConverter.ToUInt32(cont.Data, iPos + 8);
                history.SequencerVersionRevision = BitConverter.ToUInt32(cont.Data, iPos + 12);
                history.SequencerVersionBuild = BitConverter.ToUInt32(cont.Data, iPos + 16);
                history.AccountNameSize = BitConverter.ToUInt32(cont.Data, iPos + 20);
                history.WindowsVersionMajor = BitConverter.ToUInt32(cont.Data, iPos + 24);
                history.WindowsVersionMinor = BitConverter.ToUInt32(cont.Data, iPos + 28);
                history.WindowsVersionBuild = BitConverter.ToUInt32(cont.Data, iPos + 32);
                history.PlatformId = BitConverter.ToUInt32(cont.Data, iPos + 36);
                history.ServicePackVersionMajor = BitConverter.ToUInt16(cont.Data, iPos + 40);
                history.ServicePackVersionMinor = BitConverter.ToUInt16(cont.Data, iPos + 42);
                history.SuiteMask = BitConverter.ToUInt16(cont.Data, iPos + 44);
                history.SystemType = BitConverter.ToUInt16(cont.Data, iPos + 46);
                history.Processor = BitConverter.ToUInt32(cont.Data, iPos + 48);
                history.ProcessorFamily = BitConverter.ToUInt32(cont.Data, iPos + 52);
                history.PageSize = BitConverter.ToUInt32(cont.Data, iPos + 56);
                history.MinimumAddress = BitConverter.ToUInt32(cont.Data, iPos + 60);
                history.MaximumAddress = BitConverter.ToUInt32(cont.Data, iPos + 64);
                history.ProcessorMask = BitConverter.ToUInt32(cont.Data, iPos + 68);
                history.NumberOfProcessors = BitConverter.ToUInt32(cont.Data, iPos + 72);
                history.ProcessorLevel = BitConverter.ToUInt32(cont.Data, iPos + 76);
                history.ProcessorRevision = BitConverter.ToUInt32(cont.Data, iPos + 80);
                history.ModificationTimestampYear = BitConverter.ToUInt16(cont.Data, iPos + 84);
                history.ModificationTimestampMonth = BitConverter.ToUInt16(cont.Data, iPos + 86);
                history.ModificationTimestampWeekday = BitConverter.ToUInt16(cont.Data, iPos + 88);
                history.ModificationTimestampDay = BitConverter.ToUInt16(cont.Data, iPos + 90);
                history.ModificationTimestampHour = BitConverter.ToUInt16(cont.Data, iPos + 92);
                history.ModificationTimestampMinute = BitConverter.ToUInt16(cont.Data, iPos + 94);
                history.ModificationTimestampSecond = BitConverter.ToUInt16(cont.Data, iPos + 96);
                history.ModificationTimestampMillisecond = BitConverter.ToUInt16(cont.Data, iPos + 98);
                history.HostnameSize = BitConverter.ToUInt32(cont.Data, iPos + 100);
                history.SystemDirectoryPathSize = BitConverter.ToUInt32(cont.Data, iPos + 104);
                history.WindowsDirectoryPathSize = BitConverter.ToUInt32(cont.Data, iPos + 108);
                history.UserDirectoryPathSize = BitConverter.ToUInt32(cont.Data, iPos + 112);
                history.LastBoot = BitConverter.ToUInt32(cont.Data, iPos + 116);
                history.RemoteDesktop = BitConverter.ToUInt32(cont.Data, iPos + 128);
                history.TerminalServices = BitConverter.ToUInt32(cont.Data, iPos + 132);
                // UpgradeMode is a single byte, so every field after it sits at an odd offset
                // (141, 145 and so on).
                history.UpgradeMode = cont.Data[iPos + 140];
                history.SaveMode = BitConverter.ToUInt32(cont.Data, iPos + 141);
                history.dotNetVersionSize = BitConverter.ToUInt32(cont.Data, iPos + 145);
                history.IEVersionSize = BitConverter.ToUInt32(cont.Data, iPos + 149);
                history.MediaPlayerVersionSize = BitConverter.ToUInt32(cont.Data, iPos + 153);
                // Variable-length strings start at 157, each a UTF-16 run whose byte length was
                // read above, placed back to back. For example, with a 10-byte account name and a
                // 16-byte hostname, the system directory path starts at 157 + 26 = 183 from the
                // record start.
                history.AccountName = System.Text.Encoding.Unicode.GetString(cont.Data, iPos + 157, (int)history.AccountNameSize);
                history.Hostname = System.Text.Encoding.Unicode.GetString(cont.Data, iPos + 157 + (int)history.AccountNameSize, (int)history.HostnameSize);
                history.SystemDirectoryPath = System.Text.Encoding.Unicode.GetString(cont.Data, iPos + 157 + (int)history.AccountNameSize + (int)history.HostnameSize, (int)history.SystemDirectoryPathSize);
                history.WindowsDirectoryPath = System.Text.Encoding.Unicode.GetString(cont.Data, iPos + 157 + (int)history.AccountNameSize + (int)history.HostnameSize + (int)history.SystemDirectoryPathSize, (int)history.WindowsDirectoryPathSize);
                history.UserDirectoryPath = System.Text.Encoding.Unicode.GetString(cont.Data, iPos + 157 + (int)history.AccountNameSize + (int)history.HostnameSize + (int)history.SystemDirectoryPathSize + (int)history.WindowsDirectoryPathSize, (int)history.UserDirectoryPathSize);
                history.dotNetVersion = System.Text.Encoding.Unicode.GetString(cont.Data, iPos + 157 + (int)history.AccountNameSize + (int)history.HostnameSize + (int)history.SystemDirectoryPathSize + (int)history.WindowsDirectoryPathSize + (int)history.UserDirectoryPathSize, (int)history.dotNetVersionSize);
                history.IEVersion = System.Text.Encoding.Unicode.GetString(cont.Data, iPos + 157 + (int)history.AccountNameSize + (int)history.HostnameSize + (int)history.SystemDirectoryPathSize + (int)history.WindowsDirectoryPathSize + (int)history.UserDirectoryPathSize + (int)history.dotNetVersionSize, (int)history.IEVersionSize);
                history.MediaPlayerVersion = System.Text.Encoding.Unicode.GetString(cont.Data, iPos + 157 + (int)history.AccountNameSize + (int)history.HostnameSize + (int)history.SystemDirectoryPathSize + (int)history.WindowsDirectoryPathSize + (int)history.UserDirectoryPathSize + (int)history.dotNetVersionSize + (int)history.IEVersionSize, (int)history.MediaPlayerVersionSize);

                history.EntrySize = BitConverter.ToUInt32(cont.Data, iPos);

                cont.Histories.Add(history);
                
                // Advances by the record's own stated size rather than the sum of the parts read,
                // so any trailing bytes in a record are skipped.
                iPos += (int)history.EntrySize;
            }

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml(cont);
        }
        /// <summary>
        /// Processes DATA section.
        /// </summary>
        /// <param name="data"></param>
        void ProcessDATA(DATA data)
        {
            // Data holds only the first 36 bytes after the header: the GUID at 10, the feature
            // block number at 26, the data offset at 28, and two 16-bit sizes at 32 and 34. Bytes
            // 0 to 9 are not read.
            byte[] guid = new byte[16];
            Array.Copy(data.Data, 10, guid, 0, 16);
            data.DictionaryEntryID = new Guid(guid);
            data.FeatureBlockNumber = BitConverter.ToInt16(data.Data, 26);
            data.DataOffset = BitConverter.ToUInt32(data.Data, 28);
            data.DataSize = BitConverter.ToUInt16(data.Data, 32);
            data.PhysicalDataSize = BitConverter.ToUInt16(data.Data, 34);

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml(data);
        }
        /// <summary>
        /// Reads one section at the stream's current position and leaves the position at the next
        /// section, or returns null at the end of the stream.
        /// </summary>
        Section GetNextSection()
        {
            if (SftStream.Position >= SftStream.Length)
                return null;
            Section newSection;

            // Every section starts with a 9-byte header: a 4-character ASCII type tag, a 32-bit
            // total size that includes the header, and a revision byte.
            Byte[] readW = new byte[9];
            SftStream.Read(readW, 0, readW.Length);
            // Enum.Parse throws ArgumentException for a tag that is not a SectionType name; that
            // exception propagates out of Process.
            SectionType type = (SectionType)Enum.Parse(typeof(SectionType), Encoding.ASCII.GetString(readW, 0, 4));
            switch (type)
            {
                case SectionType.SMFF: newSection = new SMFF(); break;
                case SectionType.PROP: newSection = new PROP(); break;
                case SectionType.INDX: newSection = new INDX(); break;
                case SectionType.CIDX: newSection = new CIDX(); break;
                case SectionType.BMAP: newSection = new BMAP(); break;
                case SectionType.CONT: newSection = new CONT(); break;
                case SectionType.DATA: newSection = new DATA(); break;
                // Known enum values without a subclass get a plain Section.
                default: newSection = new Section(); break;
            }

            // Offset points at the start of the header; LoadFile uses the DATA section's offset as
            // the base for block pointers.
            newSection.Offset = SftStream.Position - 9;
            newSection.Type = type;
            newSection.Size = BitConverter.ToUInt32(readW, 4);
            newSection.Revision = readW[8];
            // All sections except DATA load their full body of Size - 9 bytes. DATA loads only 36
            // bytes and leaves its file blocks in the stream for LoadFile.
            newSection.Data = newSection.Type != SectionType.DATA ? new Byte[newSection.Size - 9] : new Byte[36];
            SftStream.Read(newSection.Data, 0, newSection.Data.Length);
            // Skips whatever was not loaded: zero bytes for most sections and Size - 45 bytes for
            // DATA. For example, a 10,045-byte DATA section skips 10,000 bytes.
            SftStream.Seek(newSection.Size - newSection.Data.Length - 9, SeekOrigin.Current);

            return newSection;
        }
        /// <summary>
        /// Uncompress data.
        /// </summary>
        /// <param name="compression">Compression type.</param>
        /// <param name="data">Data to uncompress.</param>
        static byte[] UncompressData(Compression compression, byte[] data)
        {
            // With no compression the same array instance is returned, not a copy.
            if (compression == Compression.None)
                return data;

            Stream uncompressedStream = new MemoryStream();
            Stream compressedStream = new MemoryStream(data);

            byte[] uncompressedData = null;
            switch (compression)
            {
                case Compression.BZip2:
                    try
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // SharpZipLib reads the whole compressed stream and writes the
                            // decompressed bytes into ms.
                            ICSharpCode.SharpZipLib.BZip2.BZip2.Decompress(compressedStream, ms);
                            uncompressedData = ms.ToArray();
                        }
                    }
                    catch (Exception)
                    {
                        // A decompression error is swallowed and the compressed bytes are returned
                        // unchanged.
                        uncompressedData = data;
                    }
                    break;
                case Compression.ZLib:
                    try
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // Compressed bytes are written into a decompressing ZlibStream whose
                            // output goes to ms. It is disposed before ToArray so the last
                            // decompressed bytes are flushed.
                            using (ZlibStream df = new ZlibStream(ms, CompressionMode.Decompress, CompressionLevel.Default))
                            {
                                df.Write(data, 0, data.Length);
                            }
                            uncompressedData = ms.ToArray();
                        }
                    }
                    catch (Exception)
                    {
                        uncompressedData = data;
                    }
                    break;
                // Any other compression value yields a new array holding a copy of the input
                // bytes.
                default: 
                    uncompressedStream = compressedStream;
                    break;
            }
            if (uncompressedData != null)
                return uncompressedData;

            Byte[] buf = new Byte[uncompressedStream.Length];
            Byte[] ubuf = new Byte[buf.Length];
            uncompressedStream.Read(ubuf, 0, (Int32)uncompressedStream.Length);
            return ubuf;
        }
        /// <summary>
        /// Writes the directory entry with the given ID to a file inside path, named by its long
        /// name. Returns false on cancel, on a refused name, or when LoadFile fails.
        /// </summary>
        public bool SaveFile(string path, Guid entryID)
        {
            if(BgWorkersSft.ThreadCancel())
                return false;

            DirmapEntry entry = SftFile.DirmapEntryData.Find(item => item.ID == entryID);

            if (!Directory.Exists(path))
            {
                // A failure to create the directory is ignored here.
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception)
                {
                }
            }

            string fileName = entry.LongName;
            // Refusing separators and dot names means Path.Combine receives a single name
            // component rather than a relative path.
            if (string.IsNullOrEmpty(fileName)
                || fileName.IndexOfAny(new[] { '\\', '/' }) >= 0
                || fileName == "." || fileName == "..")
                return false;
            string fullPath = Path.Combine(path, fileName);
            // Paths under 260 characters, the classic Windows MAX_PATH limit, use the normal API;
            // longer ones open a native handle through ZetaLongPaths. Both routes overwrite an
            // existing file, and a false result from LoadFile still leaves the created file
            // behind.
            if (fullPath.Length < 260)
            {
                using (FileStream sourceFile = System.IO.File.Open(fullPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    return LoadFile(entryID, sourceFile);
            }
            else
            {
                var handle = ZlpIOHelper.CreateFileHandle(fullPath, ZetaLongPaths.Native.CreationDisposition.CreateAlways, ZetaLongPaths.Native.FileAccess.GenericWrite, ZetaLongPaths.Native.FileShare.None);
                using (FileStream sourceFile = new FileStream(handle, FileAccess.Write))
                    {
                        var result = LoadFile(entryID, sourceFile);
                        LongPathFileReader.Dispose();
                        return result;
                    }
              }
        }
        int GetNewFileNumber(string path, string name)
        {
            int fileNumber = 0;

            while (true)
            {
                string newName = Path.GetFileNameWithoutExtension(name);
                string extension = Path.GetExtension(name);
                if (!File.Exists(path + "\\" + newName + "_" + fileNumber.ToString() + extension))
                    break;
                fileNumber++;
            }

            return fileNumber;
        }
        /// <summary>
        /// Loads file from SFT-file to write stream.
        /// </summary>
        /// <param name="entryID">ID of file entry in DIRMAP.</param>
        /// <param name="writeStream">Output stream where to write loaded file.</param>
        public bool LoadFile(Guid entryID, Stream writeStream)
        {
            // Blocks are located relative to the first DATA section in the list.
            Section dataSection = SftFile.Sections.Find(item => item.Type == SectionType.DATA);
            if (dataSection == null)
                return false;

            // Block map entries are keyed by the first four bytes of the entry GUID as laid out by
            // ToByteArray, read as a 32-bit value.
            UInt32 partEntryID = BitConverter.ToUInt32(entryID.ToByteArray(), 0);
            BlockMapEntry bItem = SftFile.BlockMapEntries.Find(item => item.DirectoryEntry == partEntryID);
            if (bItem == null)
                return false;

            // hrStart + ptr - 45 equals dataSection.Offset + ptr, so each pointer is a byte offset
            // from the start of the DATA section's header; a pointer of 0 reaches the DATA section
            // itself.
            long hrStart = dataSection.Offset + 45;
            foreach (UInt32 ptr in bItem.BlockPointers)
            {
                if (BgWorkersSft.ThreadCancel())
                    return false;

                this.SftStream.Seek(hrStart + ptr - 45, SeekOrigin.Begin);

                // Each block starts with a 45-byte header, the same size as the 9-byte section
                // header plus the 36 bytes read for DATA, with the block's total size at offset 4.
                // For example, a size of 4141 leaves 4096 payload bytes.
                byte[] header = new byte[45];
                this.SftStream.Read(header, 0, header.Length);
                UInt32 packSize = BitConverter.ToUInt32(header, 4);

                byte[] buffer = new byte[packSize - 45];
                this.SftStream.Read(buffer, 0, buffer.Length);
                // Each block is decompressed on its own using the PROP compression and written in
                // block-map order.
                PROP propSection = SftFile.Sections.Find(item1 => item1.Type == SectionType.PROP) as PROP;
                buffer = UncompressData(propSection != null ? propSection.Compression : Compression.None, buffer);

                writeStream.Write(buffer, 0, buffer.Length);
            }

            return true;
        }
        /// <summary>
        /// Processing of .cp-file.
        /// </summary>
        void ProcessCpFile()
        {
            if(BgWorkersSft.ThreadCancel())
                return;

            // The name match uses the current culture and ignores case. A missing file or a failed
            // load throws ApplicationException, which propagates out of Process.
            DirmapEntry cpEntry = SftFile.DirmapEntryData.Find(item => item.LongName.Equals("osguard.cp", StringComparison.CurrentCultureIgnoreCase));
            if (cpEntry == null)
                throw new ApplicationException("File osguard.cp not found");

            MemoryStream cpStream = new MemoryStream();
            if (!this.LoadFile(cpEntry.ID, cpStream))
                throw new ApplicationException("Can't load osguard.cp");

            SftFile.CpFile = new CpFile();
            // LoadFile leaves the memory stream positioned at its end, so it is rewound before
            // CpParser reads it.
            cpStream.Seek(0, SeekOrigin.Begin);
            this.CpParser = new CpParser(cpStream, this.SftFile.CpFile);
            this.CpParser.Process();
        }
    }
}
