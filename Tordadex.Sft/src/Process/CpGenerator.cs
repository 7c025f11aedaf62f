/*
 * Builds the osguard.cp image in a MemoryStream from the package's file-system and registry
 * entities and adds it to the package. Generate reserves 56 header bytes, GenerateSections
 * serializes each section into its own Data buffer in a fixed order, and WriteSections lays them
 * out as 40-byte section headers followed by chains of pages of up to 1024 bytes. GenerateHeader
 * runs last because it needs the last section's offset, the section count and the GUID made by the
 * UniqueIDCopy section. Cancellation is polled between steps and ends a run early. Static helpers
 * rebuild registry entities from a collection view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Tordadex.Sft;
using Tordadex.Sft.Helpers;
using Tordadex.Sft.Utils;
using Tordadex.Sft.Configuration;
using Tordadex.Sft.Threading;
using log4net;
using System.Reflection;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// GenerateHeader and GenerateListOfVFS are public but rely on state set up by Generate and
    /// GenerateSections: GenerateHeader reads OsguardStream, UniqueID and the already written
    /// sections, and GenerateListOfVFS appends to CpFile.ListOfVFSEntries, which must already
    /// exist.
    /// </summary>
    public class CpGenerator
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Most recent key VRDEntry seen by GenerateVRDEntries once its list holds more than one
        /// entry. When a machine value is copied into UserRegistryEntries, this key entry is copied
        /// with it, so the same object instance can sit in both the machine and the user lists.
        /// </summary>
        private VRDEntry temp;
        private SftFile SftFile { get; set; }
        /// <summary>
        /// Set only by GenerateUniqueIDCopySection and read by GenerateHeader, so the file header
        /// and the last section carry the same GUID.
        /// </summary>
        private Guid UniqueID { get; set; }
        private SftEntities SftEntities { get; set; }
        /// <summary>
        /// Target stream for the whole file; Generate replaces it with a fresh MemoryStream on each
        /// run, and WriteSections and WritePages seek inside it, so its Position is the write
        /// cursor between pages.
        /// </summary>
        private Stream OsguardStream { get; set; }
        /// <summary>
        /// Absolute stream position where the next section header goes; it starts at 56 to leave
        /// room for the file header and WriteSections moves it to the stream position after each
        /// section's last page.
        /// </summary>
        private UInt32 Offset { get; set; }
        /// <summary>
        /// Root prefixes for GenerateMappingData: the package side points into the VFS folder under
        /// the mount variable and the asset directory, while the virtualized side starts with only
        /// the \??\ prefix, to which mapped names are appended.
        /// </summary>
        private string BeginPackagePath { get; set; }
        private string BeginVirtualizedPath { get; set; }

        /// <summary>
        /// Only stores the inputs and builds the two path prefixes; no stream or CpFile exists
        /// until Generate runs. With assetDir App the package prefix is \??\%SFT_MNT%\App\VFS\.
        /// </summary>
        public CpGenerator(string assetDir, SftFile sftFile, SftEntities sftEntities)
        {
            this.SftFile = sftFile;
            this.SftEntities = sftEntities;
            BeginPackagePath = string.Format("\\??\\%SFT_MNT%\\{0}\\VFS\\", assetDir);
            BeginVirtualizedPath = string.Format("\\??\\");
        }


        /// <summary>
        /// Generate Header
        /// </summary>
        public void GenerateHeader()
        {
            // Replaces any earlier header object; the 56-byte buffer matches the header size
            // written at offset 12 and the 56 bytes Generate reserves before the first section.
            SftFile.CpFile.Header = new CPHeader();
            byte[] headerByte = new byte[56];
            // generate header
            SftFile.CpFile.Header.UniqueID = UniqueID;
            // The identifier and all version numbers below are fixed constants and do not depend
            // on the package content.
            SftFile.CpFile.Header.Identifier = 65536;
            // Points at the last section written, not the first: WriteSections sets each section's
            // NextSectionOffset to the start of the one before it, so a reader starts at the final
            // UniqueIDCopy section and walks backwards until the first section's uint.MaxValue.
            // Last() throws when Sections is empty, so the sections must be generated first.
            SftFile.CpFile.Header.FirstSectionOffset = SftFile.CpFile.Sections.Last().Offset;
            SftFile.CpFile.Header.RequiredClientVersionBuid = 0;
            SftFile.CpFile.Header.RequiredClientVersionRevision = 0;
            SftFile.CpFile.Header.RequiredClientVersionMinor = 1;
            SftFile.CpFile.Header.RequiredClientVersionMajor = 3;
            SftFile.CpFile.Header.SequencerVersionBuild = 20870;
            SftFile.CpFile.Header.SequencerVersionRevision = 1;
            SftFile.CpFile.Header.SequencerVersionMinor = 6 ;
            SftFile.CpFile.Header.SequencerVersionMajor = 4;

            // copy to header byte[]
            Byte[] byIdentifier = BitConverter.GetBytes(SftFile.CpFile.Header.Identifier);
            Byte[] byOffset = BitConverter.GetBytes(SftFile.CpFile.Header.FirstSectionOffset);
            Byte[] byReqOsVer = BitConverter.GetBytes((UInt32)0xFFFFFFFE);
            Byte[] byHeaderSize = BitConverter.GetBytes((UInt32)56);
            Byte[] byGuid = SftFile.CpFile.Header.UniqueID.ToByteArray();
            // Writes Sections.Count + 1 as a 4-byte int; with all eight sections present the field
            // is 9, and when the VRDMachine section was left out it is 8.
            Byte[] bySFNum = BitConverter.GetBytes(SftFile.CpFile.Sections.Count + 1);

            Byte[] byReqVersionBuid = BitConverter.GetBytes(SftFile.CpFile.Header.RequiredClientVersionBuid);
            Byte[] byReqVersionRev = BitConverter.GetBytes(SftFile.CpFile.Header.RequiredClientVersionRevision);
            Byte[] byReqVersionMinor = BitConverter.GetBytes(SftFile.CpFile.Header.RequiredClientVersionMinor);
            Byte[] byReqVersionMajor = BitConverter.GetBytes(SftFile.CpFile.Header.RequiredClientVersionMajor);
            Byte[] bySeqVersionBuild = BitConverter.GetBytes(SftFile.CpFile.Header.SequencerVersionBuild);
            Byte[] bySeqVersionRev = BitConverter.GetBytes(SftFile.CpFile.Header.SequencerVersionRevision);
            Byte[] bySeqVersionMinor = BitConverter.GetBytes(SftFile.CpFile.Header.SequencerVersionMinor);
            Byte[] bySeqVersionMajor = BitConverter.GetBytes(SftFile.CpFile.Header.SequencerVersionMajor);





            // Header layout: identifier at 0, first-section offset at 4, the fixed 0xFFFFFFFE at
            // 8, header size 56 at 12, the 16-byte GUID at 16..32 and the section-count field at
            // 32..36; bytes 36..40 stay zero.
            Array.Copy(byIdentifier, 0, headerByte, 0, byIdentifier.Length);
            Array.Copy(byOffset, 0, headerByte, 4, byOffset.Length);
            Array.Copy(byReqOsVer, 0, headerByte, 8, byReqOsVer.Length);
            Array.Copy(byHeaderSize, 0, headerByte, 12, byHeaderSize.Length);
            Array.Copy(byGuid, 0, headerByte, 16, byGuid.Length);
            Array.Copy(bySFNum, 0, headerByte, 32, bySFNum.Length);

            // Client and sequencer version parts sit at 2-byte steps from 40 to 54, so each field
            // may convert to at most 2 bytes; a wider type would be partly overwritten by the next
            // copy, and at 54 it would make Array.Copy throw past the 56-byte buffer.
            Array.Copy(byReqVersionBuid, 0, headerByte, 40, byReqVersionBuid.Length);
            Array.Copy(byReqVersionRev, 0, headerByte, 42, byReqVersionRev.Length);
            Array.Copy(byReqVersionMinor, 0, headerByte, 44, byReqVersionMinor.Length);
            Array.Copy(byReqVersionMajor, 0, headerByte, 46, byReqVersionMajor.Length);

            Array.Copy(bySeqVersionBuild, 0, headerByte, 48, bySeqVersionBuild.Length);
            Array.Copy(bySeqVersionRev, 0, headerByte, 50, bySeqVersionRev.Length);
            Array.Copy(bySeqVersionMinor, 0, headerByte, 52, bySeqVersionMinor.Length);
            Array.Copy(bySeqVersionMajor, 0, headerByte, 54, bySeqVersionMajor.Length);





            // write header
            OsguardStream.Seek(0, SeekOrigin.Begin);
            // The header goes at position 0, into the 56 bytes Generate skipped by starting Offset
            // at 56, so it can be written last without moving any section.
            OsguardStream.Write(headerByte, 0, headerByte.Length);
        }


        /// <summary>
        /// Builds every section's Data in memory first and writes nothing until WriteSections runs
        /// at the end; the call order fixes the order of Sections and therefore the file layout and
        /// the backward chain. A cancellation seen at any check returns before WriteSections,
        /// leaving the stream without section bytes.
        /// </summary>
        private void GenerateSections()
        {
            if (BgWorkersSft.ThreadCancel())
                return;
            // Positions the stream at Offset, 56 in a normal run; WriteSections and WritePages
            // seek explicitly, so this only sets the starting cursor.
            OsguardStream.Seek(Offset, SeekOrigin.Begin);
            Log.Debug("Start osquard.cp sections generation");
            /// Section 1
            GenerateMappingDataSection();
            /// Section 2
            if (BgWorkersSft.ThreadCancel())
                return;
            // Besides filling RegistryEntries, this pass copies per-user machine values into
            // UserRegistryEntries, which the VRDUser pass further down starts from, so the two
            // calls have to stay in this order.
            GenerateVRDSection(SPSectionType.VRD);

            if (BgWorkersSft.ThreadCancel())
                return;
            /// Section 3
            GenerateListOfVFSSection();
            /// Section 4
            if (BgWorkersSft.ThreadCancel())
                return;
            GenerateFontsSection();
            /// Section 5
            if (BgWorkersSft.ThreadCancel())
                return;
            GenerateNTObjectsSection();
            /// Section 6
            if (BgWorkersSft.ThreadCancel())
                return;
            // Adds no section at all when no machine entries were produced, so a section's index
            // in Sections is not fixed.
            GenerateVRDMachineSection();
            /// Section 7
            if (BgWorkersSft.ThreadCancel())
                return;
            // Continues from the UserRegistryEntries the VRD pass collected; it clears Virtualize
            // on shared key entries only after the VRD section has been serialized, so the bytes
            // already built for that section are not affected.
            GenerateVRDSection(SPSectionType.VRDUser);
            /// Section 8
            if (BgWorkersSft.ThreadCancel())
                return;
            // Runs last among the sections because it creates UniqueID, which GenerateHeader then
            // copies into the file header.
            GenerateUniqueIDCopySection();

            if (BgWorkersSft.ThreadCancel())
                return;
            Log.Debug("End osquard.cp sections generation");
            WriteSections();
        }

        /// <summary>
        /// Serializes Sections in list order starting at Offset: for each section the pages are
        /// written first, then the stream seeks back and writes the 40-byte header at the section
        /// start. Example: with Offset 56 and a 100-byte section, the header fills 56..96, one page
        /// fills 96..208 (12-byte page header plus 100 bytes), and the next section begins at 208.
        /// </summary>
        private void WriteSections()
        {
            Log.Debug("Start WriteSections to osguard.cp");
            if (BgWorkersSft.ThreadCancel())
                return;
            for (int i = 0; i < SftFile.CpFile.Sections.Count; i++)
            {
                CPSection section = SftFile.CpFile.Sections[i];
                // fill offsets
                section.Offset = Offset;
                // Pages start directly after the 40-byte section header.
                section.FirstPageOffset = section.Offset + 40; // offset of header size
                section.SectionSize = (uint)section.Data.Length;

                WritePages(section);
                // Each following section gets this section's start as its NextSectionOffset,
                // building a chain that runs from the last section back to the first.
                if(this.SftFile.CpFile.Sections.Count > i + 1)
                    this.SftFile.CpFile.Sections[i + 1].NextSectionOffset = section.Offset;


                // Captures the end of the last page as the next section's start before the seek
                // below moves the stream back to this section's header.
                Offset = (uint)OsguardStream.Position;
                // The first section ends the chain with uint.MaxValue; every later section keeps
                // the offset assigned to it in the previous iteration.
                section.NextSectionOffset = i > 0 ? section.NextSectionOffset : uint.MaxValue;

                // Only the identifier is narrowed to 2 bytes; header bytes 2..28 stay zero, and
                // size, first page offset and next section offset follow as 4-byte fields at 28,
                // 32 and 36.
                byte[] byIdentifier = BitConverter.GetBytes((UInt16)section.Identifier);

                Byte[] bySize       = BitConverter.GetBytes(section.SectionSize);
                Byte[] byFirstPage  = BitConverter.GetBytes(section.FirstPageOffset);
                Byte[] byNextSec    = BitConverter.GetBytes(section.NextSectionOffset);



                OsguardStream.Seek(section.Offset, SeekOrigin.Begin);
                byte[] headerByte = new byte[40];
                Array.Copy(byIdentifier, 0, headerByte, 0, byIdentifier.Length);
                Array.Copy(bySize, 0, headerByte, 28, bySize.Length);
                Array.Copy(byFirstPage, 0, headerByte, 32, byFirstPage.Length);
                Array.Copy(byNextSec, 0, headerByte, 36, byNextSec.Length);

                OsguardStream.Write(headerByte, 0, headerByte.Length);
            }
            Log.Debug("End WriteSections to osguard.cp");
        }

        /// <summary>
        /// Writes section.Data as linked pages, each a 12-byte header (fixed 1, fixed 0, absolute
        /// offset of the next page) followed by up to 1024 data bytes; the loop repeats while the
        /// last page was full. Example: 2500 bytes give pages of 1024, 1024 and 452 bytes, the
        /// first two pointing 1036 bytes further on and the last holding uint.MaxValue. An empty
        /// Data gives one header with no payload. Returns the stream position after the final page.
        /// </summary>
        private UInt32 WritePages(CPSection section)
        {
            int offset = 0;
            int length = 1024;

            // writr header
            OsguardStream.Seek(section.Offset + 40, SeekOrigin.Begin);
            while (length == 1024)
            {
                // fale offsets

                long blockStart = OsguardStream.Position;
                // More data remains only when offset + 1024 is strictly below Data.Length, and the
                // same test decides whether this page links onward.
                length = offset + 1024 < section.Data.Length ? 1024 : (int)(section.Data.Length - offset);
                UInt32 nextBlockOffset = (offset + 1024 < section.Data.Length) ? 
                    (UInt32)(OsguardStream.Position + length + 12) : UInt32.MaxValue;


                {
                    byte[] byCRC     = BitConverter.GetBytes((UInt32)1);
                    byte[] byCopy    = BitConverter.GetBytes((UInt32)0);
                    byte[] byNextBlock  = BitConverter.GetBytes(nextBlockOffset);
                    OsguardStream.Write(byCRC, 0, byCRC.Length);
                    OsguardStream.Write(byCopy, 0, byCopy.Length);
                    OsguardStream.Write(byNextBlock, 0, byNextBlock.Length);
                }


                OsguardStream.Write(section.Data, offset, length);
                // Re-seeks to the computed end of this page so the next page header starts exactly
                // 12 + length bytes after blockStart.
                OsguardStream.Seek(blockStart + length + 12, SeekOrigin.Begin);
                
                offset += length;
            }
            return (UInt32)OsguardStream.Position;
        }


        /// <summary>
        /// Collects mapping entries by walking the top-level VFS directory, then packs them back to
        /// back with no count field or padding. Each entry is a 32-byte header (entry size, header
        /// size, virtualized path size and offset, package path size and offset, flags, attributes)
        /// followed by the package path and then the virtualized path in UTF-16 without
        /// terminators; header offsets are relative to the entry start.
        /// </summary>
        private void GenerateMappingDataSection()
        {
            if (BgWorkersSft.ThreadCancel())
                return;
            Log.Debug("Start MappingData section generation");

            CPSection section = new CPSection();
            section.Identifier = SPSectionType.MappingData;
            SftFile.CpFile.MappingDataEntries = new List<MappingDataEntry>();

            // Only the top-level entity named exactly VFS is walked, and its children form the
            // first level of mapped paths.
            var vfs = this.SftEntities.FileSystem.FileSystemEntity.Find(item => item.Name.Equals("VFS"));
            GenerateMappingData(vfs as SftDirEntity, BeginPackagePath, BeginVirtualizedPath);

            // Sizes are summed first so section.Data is allocated once; each EntrySize already
            // includes the header and both strings.
            int size = 0;
            foreach (MappingDataEntry entry in SftFile.CpFile.MappingDataEntries)
                size += (int)entry.EntrySize;

            section.Data = new byte[size];

            int sectionPos = 0;
            foreach (MappingDataEntry entry in SftFile.CpFile.MappingDataEntries)
            {
                if (BgWorkersSft.ThreadCancel())
                    return;
                byte[] byteEntrySize = BitConverter.GetBytes(entry.EntrySize);
                byte[] byteEntryBlockHeaderSize = BitConverter.GetBytes(entry.EntryBlockHeaderSize);
                byte[] byteVirtualizedPathSize = BitConverter.GetBytes(entry.VirtualizedPathSize);
                byte[] byteVirtualizedPathOffset = BitConverter.GetBytes(entry.VirtualizedPathOffset);
                byte[] bytePackagePathOffset = BitConverter.GetBytes(entry.PackagePathOffset);
                byte[] bytePackagePathSize = BitConverter.GetBytes(entry.PackagePathSize);
                byte[] bytePathFlags = BitConverter.GetBytes(entry.PathFlags);
                byte[] byteAttributes = BitConverter.GetBytes(entry.Attributes);
                byte[] packagePath = Encoding.Unicode.GetBytes(entry.PackagePath);
                byte[] virtualizedPath = Encoding.Unicode.GetBytes(entry.VirtualizedPath);

                Array.Copy(byteEntrySize, 0, section.Data, sectionPos, byteEntrySize.Length);
                Array.Copy(byteEntryBlockHeaderSize, 0, section.Data, sectionPos + 4, byteEntryBlockHeaderSize.Length);
                Array.Copy(byteVirtualizedPathSize, 0, section.Data, sectionPos + 8, byteVirtualizedPathSize.Length);
                Array.Copy(byteVirtualizedPathOffset, 0, section.Data, sectionPos + 12, byteVirtualizedPathOffset.Length);
                Array.Copy(bytePackagePathSize, 0, section.Data, sectionPos + 16, bytePackagePathSize.Length);
                Array.Copy(bytePackagePathOffset, 0, section.Data, sectionPos + 20, bytePackagePathOffset.Length);
                Array.Copy(bytePathFlags, 0, section.Data, sectionPos + 24, bytePathFlags.Length);
                Array.Copy(byteAttributes, 0, section.Data, sectionPos + 28, byteAttributes.Length);
                // Paths land at the per-entry offsets computed in AddMappingDataEntry, so the
                // package path directly follows the 32-byte header and the virtualized path
                // follows the package path.
                Array.Copy(packagePath, 0, section.Data, sectionPos + entry.PackagePathOffset, packagePath.Length);
                Array.Copy(virtualizedPath, 0, section.Data, sectionPos + entry.VirtualizedPathOffset, virtualizedPath.Length);
                sectionPos += (int)entry.EntrySize;
            }
            SftFile.CpFile.Sections.Add(section);

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml<List<MappingDataEntry>>(SftFile.CpFile.MappingDataEntries);
            Log.Debug("End MappingData section generation");
        }

        /// <summary>
        /// Recursively computes both paths for every child and records an entry only for mapped
        /// items, while still descending into every directory so mapped items deeper down are
        /// reached with correctly built parent paths.
        /// </summary>
        private void GenerateMappingData(SftDirEntity sftDirEntity, string parentPackagePath, string parentVirtualizedPath)
        {
            for (int i = 0; i < sftDirEntity.FileSystemEntity.Count; i++)
            {
                SftFileSystemEntity item = sftDirEntity.FileSystemEntity[i];

                // Directories get a trailing backslash and files do not. Example: parent
                // \??\%SFT_MNT%\App\VFS\ and directory Data give \??\%SFT_MNT%\App\VFS\Data\.
                string packagePath = parentPackagePath + item.Name + (item is SftDirEntity ? "\\" : string.Empty);
                string virtualizedPath;

                // A Specific directory is wrapped in percent signs and given a trailing backslash:
                // parent \??\ and name X give \??\%X%\.
                if (item is SftDirEntity && ((SftDirEntity)item).Specific)
                {
                    virtualizedPath = string.Format("{0}{1}{2}{1}{3}", parentVirtualizedPath,  item is SftDirEntity && ((SftDirEntity)item).Specific ? "%" : string.Empty, item.Name, item is SftDirEntity ? "\\" : string.Empty);
                }
                else if (item.IsMapped)
                {
                    // A mapped item ignores its parent's virtualized path and takes its MapTo
                    // target directly after \??\.
                    virtualizedPath = "\\??\\" + item.MapTo;
                }
                else
                {
                    // Unmapped items directly under the root use their MapTo; deeper ones append a
                    // backslash and their own name. Example: parent \??\%X%\ and name Y give
                    // \??\%X%\\Y, which the next line collapses to \??\%X%\Y.
                    virtualizedPath = string.Format("{0}{1}", parentVirtualizedPath, parentVirtualizedPath.Equals("\\??\\") ? item.MapTo : "\\" + item.Name);
                }

                virtualizedPath = virtualizedPath.Replace("\\" + "\\", "\\");



                if (item.IsMapped)
                    AddMappingDataEntry(packagePath, virtualizedPath);

                if (item is SftDirEntity)
                    GenerateMappingData(item as SftDirEntity, packagePath, virtualizedPath);
            }
        }

        /// <summary>
        /// Precomputes every size and offset of one mapping entry so the section writer only has to
        /// copy. position is 0, so offsets are relative to the entry start. Example: a 10-character
        /// package path (20 bytes) and an 8-character virtualized path (16 bytes) give EntrySize
        /// 68, PackagePathOffset 32 and VirtualizedPathOffset 52.
        /// </summary>
        private void AddMappingDataEntry(string packagePath, string virtualizedPath)
        {
            uint position = 0;
            MappingDataEntry newEntyr = new MappingDataEntry();
            newEntyr.PackagePath = packagePath;
            newEntyr.VirtualizedPath = virtualizedPath;
            newEntyr.PackagePathSize = (uint)Encoding.Unicode.GetByteCount(newEntyr.PackagePath);
            newEntyr.VirtualizedPathSize = (uint)Encoding.Unicode.GetByteCount(newEntyr.VirtualizedPath);


            newEntyr.EntryBlockHeaderSize = 32;
            newEntyr.EntrySize = (uint)newEntyr.EntryBlockHeaderSize + newEntyr.PackagePathSize + newEntyr.VirtualizedPathSize;
            newEntyr.PackagePathOffset = position + (uint)newEntyr.EntryBlockHeaderSize;
            newEntyr.VirtualizedPathOffset = position + (uint)newEntyr.EntryBlockHeaderSize + newEntyr.PackagePathSize;
            newEntyr.PathFlags = getMappingDataPathFlags(virtualizedPath); ;
            newEntyr.Attributes = getMappingDataAttribute(virtualizedPath);

            SftFile.CpFile.MappingDataEntries.Add(newEntyr);
        }

        /// <summary>
        /// Flag 3 marks a virtualized path that SpecialFolders.IsPartOfStandardFolder accepts; any
        /// other path gets 2.
        /// </summary>
        private uint getMappingDataPathFlags(string path)
        {
            return SpecialFolders.IsPartOfStandardFolder(path) ? (uint)3 : (uint)2;
        }

        /// <summary>
        /// A trailing backslash, which GenerateMappingData adds to directory paths, selects
        /// attribute 5; other paths get 1.
        /// </summary>
        private uint getMappingDataAttribute(string path)
        {
            if (path.EndsWith(("\\")))
                return (uint)5;
            else
                return (uint)1;
        }

        /// <summary>
        /// Builds a flattened tree of the machine registry: a synthetic REGISTRY root, then entries
        /// from the MACHINE node in depth-first order, linked by parent, first-child, next-sibling
        /// and first-value indexes. The data is a 12-byte header (the value 2, the entry count, the
        /// string table size), one 72-byte record per entry, then a string table of names and
        /// values in record order.
        /// </summary>
        private void GenerateVRDMachineSection()
        {
            if (BgWorkersSft.ThreadCancel())
                return;
            Log.Debug("Start VRDMachine section generation");

            CPSection section = new CPSection();
            section.Identifier = SPSectionType.VRDMachine;


            List<MachineVRDEntry> entries = new List<MachineVRDEntry>();


            // The root's child pointer starts at 1 because the first entry fillMachineVRDEntries
            // adds gets index 1; buildMachineVRDIndexes later rewrites it from PChild. NameSize 16
            // is the UTF-16 size of the eight-character name.
            MachineVRDEntry root = new MachineVRDEntry()
            {
                Attributes = VRDAttribs.None,
                EntryType = RegistryEntryType.RegistryKey,
                HasValues = 0,
                LastWrittenTimeStamp = DateTime.Now,
                Name = "REGISTRY",
                NameOffset = 0,
                NameSize = 16,
                PointerToChildKey = 1,
                PointerToNextKey = uint.MaxValue,
                PointerToParent =  uint.MaxValue,
                PointerToValue =  uint.MaxValue,
                Value = null,
                ValueDataOffset = uint.MaxValue,
                ValueDataSize = 0,
                ValueType = RegistryDataType.REG_NONE
            };

            entries.Add(root);

            // get machine node
            SftKeyEntity machine = EntitiesContainer.Entities.Register.RegisterEntities.Find(item => item.ShortName.Equals("MACHINE")) as SftKeyEntity;
            SftKeyEntity user = EntitiesContainer.Entities.Register.RegisterEntities.Find(item => item.ShortName.ToUpper().Equals("USER")) as SftKeyEntity;


            /// fill VRDMachineEntries
            if (machine != null)
            {
                // A parse failure is logged and swallowed; entries added before the exception stay
                // in the list and are still serialized.
                try
                {
                    fillMachineVRDEntries(entries, machine as SftKeyEntity, root, null);
                }
                catch (Exception ex)
                {
                    Log.Error("Machine registry entries can not be parsed");
                    Log.Debug(ex.Message, ex);
                }
            }

            if (user == null)
            {
                user = new SftKeyEntity()
                {

                    ShortName = "USER",
                    entryType = RegistryEntryType.RegistryKey,
                    Parent = machine != null ? machine.Parent : new SftKeyEntity(),
                    attributes = VRDAttribs.None
                };
            }

           // When only the synthetic root is present (no MACHINE node, a failure at the first key,
           // or cancellation), the section is left out of Sections entirely.
           if(entries.Count == 1)
               return;

            // Entries named USER in any letter case are dropped before indexes are resolved;
            // buildMachineVRDIndexes checks list membership, so links pointing at them keep their
            // earlier values.
            entries.RemoveAll(x => x.Name.ToUpper().Equals("USER")); 
            /// build Indexes
            buildMachineVRDIndexes(entries);

            /// count string table size
            uint size = countStringTableOffset(entries);

            /// fill section header
            uint startOffset = (uint)(12 + 72 * entries.Count);

            // The string table begins after the header and all records; with 3 entries it starts
            // at 12 + 216 = 228, and startOffset tracks the write position inside it. The header's
            // third field is the table's byte size from countStringTableOffset.
            section.Data = new byte[12 + 72 * entries.Count + size];
            {
                byte[] byteSectionType = BitConverter.GetBytes((uint)2);
                byte[] byteCount = BitConverter.GetBytes((uint)entries.Count);
                byte[] byteStringTableOffset = BitConverter.GetBytes(size);
                Array.Copy(byteSectionType, 0, section.Data, 0, byteSectionType.Length);
                Array.Copy(byteCount, 0, section.Data, 4, byteCount.Length);
                Array.Copy(byteStringTableOffset, 0, section.Data, 8, byteStringTableOffset.Length);
            }
            uint position = 12;
            foreach (MachineVRDEntry entry in entries)
            {
                if (BgWorkersSft.ThreadCancel())
                    return;
                byte[] byteNameOffset = BitConverter.GetBytes(entry.NameOffset);
                byte[] byteNameSize = BitConverter.GetBytes(entry.NameSize);
                byte[] byteV1DataOffset = BitConverter.GetBytes(entry.ValueDataOffset);
                byte[] byteV1DataSize = BitConverter.GetBytes(entry.ValueDataSize);
                byte[] byteReserved1 = BitConverter.GetBytes(entry.Reserved1);
                // LastWrittenTimeStamp is stored as an 8-byte FILETIME from ToFileTime, filling
                // offsets 24..32.
                byte[] byteLastWriteTime = BitConverter.GetBytes(entry.LastWrittenTimeStamp.ToFileTime());
                byte[] byteReserved2 = BitConverter.GetBytes(entry.Reserved2);
                byte[] byteAttributes = BitConverter.GetBytes((uint)entry.Attributes);
                byte[] byteEntryType = BitConverter.GetBytes((uint)entry.EntryType);
                byte[] byteValueType = BitConverter.GetBytes((uint)entry.ValueType);
                byte[] byteHasValues = BitConverter.GetBytes(entry.HasValues);
                byte[] byteReserved3 = BitConverter.GetBytes(entry.Reserved3);
                byte[] bytePointerToParent = BitConverter.GetBytes(entry.PointerToParent);
                // The two local names are crossed: offset 60 receives PointerToValue and offset 64
                // receives PointerToChildKey.
                byte[] bytePointerToChildKey = BitConverter.GetBytes(entry.PointerToValue);
                byte[] bytePointerToValue = BitConverter.GetBytes(entry.PointerToChildKey);
                byte[] bytePointerToNextKey = BitConverter.GetBytes(entry.PointerToNextKey);
                byte[] byteName = Encoding.Unicode.GetBytes(entry.Name);
                byte[] byteValue = entry.Value ;

                Array.Copy(byteNameOffset, 0, section.Data, position, byteNameOffset.Length);  // 0..4
                Array.Copy(byteNameSize, 0, section.Data, position + 4, byteNameSize.Length); //4..8
                Array.Copy(byteV1DataOffset, 0, section.Data, position + 8, byteV1DataOffset.Length); // 8..12
                Array.Copy(byteV1DataSize, 0, section.Data, position + 12, byteV1DataSize.Length); //12..16
                Array.Copy(byteReserved1, 0, section.Data, position + 16, byteReserved1.Length); // 16..24
                Array.Copy(byteLastWriteTime, 0, section.Data, position + 24, byteLastWriteTime.Length);  // 24..32
                Array.Copy(byteReserved2, 0, section.Data, position + 32, byteReserved2.Length);     // 32..36
                Array.Copy(byteAttributes, 0, section.Data, position + 36, byteAttributes.Length);    // 36..40
                Array.Copy(byteEntryType, 0, section.Data, position + 40, byteEntryType.Length);    // 40..44
                Array.Copy(byteValueType, 0, section.Data, position + 44, byteValueType.Length);    // 44..48
                Array.Copy(byteHasValues, 0, section.Data, position + 48, byteHasValues.Length);    // 48..52
                Array.Copy(byteReserved3, 0, section.Data, position + 52, byteReserved3.Length);    // 52..56
                Array.Copy(bytePointerToParent, 0, section.Data, position + 56, bytePointerToParent.Length);    // 56..60
                Array.Copy(bytePointerToChildKey, 0, section.Data, position + 60, bytePointerToChildKey.Length);  // 60..64
                Array.Copy(bytePointerToValue, 0, section.Data, position + 64, bytePointerToValue.Length); // 64..68
                Array.Copy(bytePointerToNextKey, 0, section.Data, position + 68, bytePointerToNextKey.Length); // 68..72

                position += 72;

                // Names and values are appended in the same order countStringTableOffset used, so
                // the offsets stored in each record match where the bytes land.
                Array.Copy(byteName, 0, section.Data, startOffset, byteName.Length); // string table
                startOffset += (uint)byteName.Length;

                if (byteValue != null)// string table
                {
                    Array.Copy(byteValue, 0, section.Data, startOffset, byteValue.Length);
                    startOffset += (uint)byteValue.Length;
                }
            }
            SftFile.CpFile.Sections.Add(section);
            if(SftConfig.TestingMode)
                DebugHelper.DumpToXml<List<MachineVRDEntry>>(entries);
            Log.Debug("End VRDMachine section generation");
        }

        /// <summary>
        /// Assigns each entry's name and value offsets relative to the start of the string table
        /// and returns the table's total size. A value follows its own name, and an entry with no
        /// value data gets ValueDataOffset uint.MaxValue. Example: names of 16 and 14 bytes with a
        /// 6-byte value on the second give name offsets 0 and 16, value offset 30 and a total of
        /// 36.
        /// </summary>
        private uint countStringTableOffset(List<MachineVRDEntry> entries)
        {
            uint size = 0;
            foreach (var entry in entries)
            {
                entry.NameOffset = size;
                size = size + entry.NameSize;
                if (entry.ValueDataSize > 0)
                {
                    entry.ValueDataOffset = size;
                    size = size + entry.ValueDataSize;
                }
                else
                {
                    entry.ValueDataOffset = uint.MaxValue;
                }
            }
            return size;
        }

        /// <summary>
        /// Turns the object links set in fillMachineVRDEntries into record indexes. A link is
        /// resolved only when its target is still in the list; otherwise the pointer keeps its
        /// initial value, uint.MaxValue for filled entries. A cancellation returns with later
        /// entries unresolved.
        /// </summary>
        private void buildMachineVRDIndexes(List<MachineVRDEntry> entries)
        {
            foreach (var entry in entries)
            {
                if (BgWorkersSft.ThreadCancel())
                    return;
                if (entry.PChild != null && entries.Contains(entry.PChild))
                    entry.PointerToChildKey = entry.PChild.index;

                if (entry.PNext != null && entries.Contains(entry.PNext))
                    entry.PointerToNextKey = entry.PNext.index;

                if (entry.PParent != null && entries.Contains(entry.PParent))
                    entry.PointerToParent = entry.PParent.index;

                if (entry.PValue != null && entries.Contains(entry.PValue))
                    entry.PointerToValue = entry.PValue.index;
            }
        }

        /// <summary>
        /// Adds one entry for key, then recurses depth-first: subkeys first, then non-default
        /// values sorted by Name, each group with its own sibling chain. The returned entry becomes
        /// previousVRD for the caller's next sibling. index is the list position at insertion, so
        /// an entry always precedes its descendants.
        /// </summary>
        private MachineVRDEntry fillMachineVRDEntries(List<MachineVRDEntry> entries, SftRegisterEntity key, MachineVRDEntry parentVRD, MachineVRDEntry previousVRD)
        {
            if (BgWorkersSft.ThreadCancel())
                return null;
            // The two per-user SID keys are kept out of the machine tree.
            if (key.Name.Equals(@"\REGISTRY\USER\%SFT_SID%") || key.Name.Equals(@"\REGISTRY\USER\%SFT_SID%_Classes"))
                return null;

            MachineVRDEntry entry = new MachineVRDEntry();
            entry.PParent = parentVRD;
            entry.EntryType = key.entryType;
            entry.Name = key.ShortName;
            entry.LastWrittenTimeStamp = DateTime.Now;
            // Length * 2 equals the UTF-16 byte count the writer later copies for Name.
            entry.NameSize = (uint)(key.ShortName.Length * 2);

            entry.PointerToChildKey = uint.MaxValue;
            entry.PointerToNextKey = uint.MaxValue;
            entry.PointerToValue = uint.MaxValue;
            entry.PointerToParent = uint.MaxValue;
            entry.index = (uint)entries.Count;
            entries.Add(entry);

            List<SftRegisterEntity> keys = null;
            List<SftRegisterEntity> values = null;
            if (entry.EntryType == RegistryEntryType.RegistryKey)
            {
                SftKeyEntity key2 = key as SftKeyEntity;
                // Only the first subkey becomes the parent's child link; later siblings are
                // reached through PNext.
                if (parentVRD.PChild == null)
                    parentVRD.PChild = entry;
                if (previousVRD != null)
                    previousVRD.PNext = entry;


                // HasValues becomes 1 for deleted keys and for linked value entries; other keys
                // are left unchanged.
                if (key2.IsDeleted)
                    entry.HasValues = 1;

                keys = key2.RegisterEntities.FindAll(item => item.entryType == RegistryEntryType.RegistryKey).ToList();
                // (Default) is excluded from the value list because its data is stored on the key
                // entry itself below.
                values = key2.RegisterEntities.FindAll(item => item.entryType == RegistryEntryType.RegistryValue && (!item.ShortName.Equals("(Default)"))).ToList().OrderBy(it => it.Name).ToList();

                entry.ValueType = RegistryDataType.REG_SZ;
                if (key2.HasValue("(Default)") != -1)
                {

                    // When the key has a (Default) value, its type and bytes are stored on the key
                    // record and ValueDataSize reserves room in the string table; keys without one
                    // keep REG_SZ and no data.
                    entry.ValueType = ((SftValueEntity)(key as SftKeyEntity)).ValueType;
                    entry.Value = getVRDValue(key2);
                    uint size = (uint)(entry.Value == null ? 0 : entry.Value.Length);
                    entry.ValueDataSize = size;


                }

                MachineVRDEntry previos = null;
                foreach (var item in keys)
                    previos = fillMachineVRDEntries(entries, item, entry, previos);

                previos = null;
                foreach (var item in values)
                    previos = fillMachineVRDEntries(entries, item, entry, previos);
            }
            else if (entry.EntryType == RegistryEntryType.RegistryValue)
            {
                string value = (key as SftValueEntity).ValueStr;
                // A value mentioning any of these per-user folder variables is not linked into the
                // sibling chain: returning previousVRD lets the next sibling attach to the one
                // before it.
                if (value.IndexOf("%CSIDL_LOCAL_APPDATA%") != -1 || value.IndexOf("%CSIDL_DESKTOPDIRECTORY%") != -1 || value.IndexOf("%USERPROFILE%") != -1 || value.IndexOf("%CSIDL_PERSONAL%") != -1)
                {
                    return previousVRD;
                }
                if (previousVRD != null)
                    previousVRD.PNext = entry;
                // The first value is reached through the parent's PValue and later ones through
                // PNext, in the same way keys use PChild.
                if (parentVRD.PValue == null)
                    parentVRD.PValue = entry;

                entry.PValue = null;
                entry.PChild = null;
                entry.PNext = null;
                entry.HasValues = 1;
                entry.Value = getVRDValue(key as SftValueEntity);
                // A null raw Value forces empty data regardless of what getVRDValue returned, so
                // ValueDataSize becomes 0.
                if ((key as SftValueEntity).Value == null)
                    entry.Value = null;
                entry.ValueType = (key as SftValueEntity).ValueType;
                entry.ValueDataSize = (uint)(entry.Value != null ? entry.Value.Length : 0);
            }

            entry.Attributes = getVRDAttribs(key);
            // The MACHINE and USER roots are written with REG_NONE whatever type was set above.
            if (key.Name.Equals(@"\REGISTRY\MACHINE") || key.Name.Equals(@"\REGISTRY\USER"))
                entry.ValueType = RegistryDataType.REG_NONE;
            return entry;
        }

        /// <summary>
        /// Builds the prefix placed before string data that contains known folder variables: bytes
        /// 01 01, a 4-byte count, then one 4-byte byte offset per variable. Only values accepted by
        /// SpecialFolders.IsPartOfStandardFolder are scanned; null, non-string, empty or other
        /// values give an empty array. Example: x%A% with A a known folder yields 01 01, count 1,
        /// offset 2, ten bytes in all.
        /// </summary>
        private byte[] getVRDValueMask(object valueObject)
        {
            if (valueObject == null)
                return new byte[0];
            string value = "";
            if (valueObject is string)
                value = valueObject as string;
            else if (valueObject is string[])
            {
                // Multi-string values are scanned as items each followed by a NUL character, so
                // positions match that joined layout.
                foreach (string item in valueObject as string[])
                    value += item + "\0";
            }
            else
                return new byte[0];

            // find system variables positions
            if (string.IsNullOrEmpty(value))
                return new byte[0];

            if (SpecialFolders.IsPartOfStandardFolder(value))
            {
                List<int> systemVariablesPositions = new List<int>();
                int startPos = 0, endPos = 0;
                while (startPos != -1)
                {
                    // Percent signs are consumed in pairs: after a pair, scanning resumes past its
                    // closing sign whether or not the name matched, and an opening sign with no
                    // partner ends the scan.
                    startPos = value.IndexOf("%", startPos);
                    if (startPos != -1)
                    {
                        endPos = value.IndexOf("%", startPos + 1);
                        if (endPos != -1)
                        {
                            string systemVariableName = value.Substring(startPos + 1, endPos - startPos - 1);
                            if (SpecialFolders.Folders.Keys.Contains(systemVariableName) ||
                                SpecialFolders.SFT_Folders.Contains(systemVariableName))
                            {
                                systemVariablesPositions.Add(startPos);
                            }
                            startPos = endPos + 1;
                        }
                        else
                            startPos = -1;
                    }
                }
                if (systemVariablesPositions.Count >= 1)
                {
                    byte[] structAttribs = new byte[6 + systemVariablesPositions.Count * 4];
                    Array.Copy(new byte[] { 0x1, 0x1 }, structAttribs, 2);
                    ;
                    byte[] count = BitConverter.GetBytes(systemVariablesPositions.Count);

                    Array.Copy(count, 0, structAttribs, 2, 4);

                    int copyPos = 2 + 4;
                    foreach (int item in systemVariablesPositions)
                    {
                        // Positions are stored as UTF-16 byte offsets, hence the doubling of the
                        // character index.
                        byte[] itemPos = BitConverter.GetBytes(item * 2);
                        Array.Copy(itemPos, 0, structAttribs, copyPos, 4);
                        copyPos += 4;
                    }
                    return structAttribs;
                }
            }
            return new byte[0];
        }

        /// <summary>
        /// Returns signature, data and endStr zero bytes of terminator in one array; deleted values
        /// and REG_NONE give null, and types not handled in the switch give an empty array.
        /// </summary>
        private byte[] getVRDValue(SftValueEntity value)
        {
            byte[] signature = new byte[0];
            byte[] resultvalue = new byte[0];
            Byte endStr = 0;

            if (value == null)
                throw new ArgumentNullException();

            if (value.IsDeleted)
                return null;

            switch (value.ValueType)
            {
                case RegistryDataType.REG_EXPAND_SZ:
                case RegistryDataType.REG_SZ:
                    signature = getVRDValueMask(value.Value);
                    // Strings get one UTF-16 NUL (2 zero bytes) after the text; the mask comes
                    // from the raw Value while the text comes from ValueStr.
                    resultvalue = Encoding.Unicode.GetBytes(value.ValueStr);
                    endStr = 2;
                    break;
                case RegistryDataType.REG_BINARY:
                    {
                        resultvalue = value.Value != null ? value.Value as byte[] : new byte[0];
                    }
                    break;
                case RegistryDataType.REG_MULTI_SZ:
                    {
                        signature = getVRDValueMask(value.Value);
                        if (value.Value is string[])
                        {
                            string[] arr = value.Value as string[];
                            if (arr.Length > 1)
                            {
                                // For arrays of several strings each item is followed by a 2-byte
                                // NUL inside resultvalue and endStr adds a closing NUL. Example:
                                // [ab, c] gives size 2*2 + 4 + 2 = 10, laid out a b NUL c NUL, and
                                // a 12-byte result once the closing NUL is added.
                                int size = (arr.Length) << 1; // size + signature*2
                                foreach (string item in arr)
                                {
                                    size = size + (item.Length << 1);   // name+valueSize + end of string *2
                                }

                                resultvalue = new byte[size];
                                int offst = 0;
                                foreach (string item in arr)
                                {
                                    byte[] value1 = Encoding.Unicode.GetBytes(item);
                                    Array.Copy(value1, 0, resultvalue, offst, value1.Length);
                                    offst += value1.Length + 2;
                                }
                                endStr = 2;
                            }
                            else if (arr.Length == 1)
                            {
                                resultvalue = Encoding.Unicode.GetBytes(arr[0]);
                                // A single item gets 4 trailing zero bytes, its own NUL plus the
                                // closing one; an empty array yields just 2 zero bytes.
                                endStr = 4;
                            }
                            else
                            {
                                endStr = 2;
                            }
                        }
                        else if (value.Value is string && value.Value != null)
                        {
                            string str = value.Value as string;
                            resultvalue = Encoding.Unicode.GetBytes(str);
                            endStr = 4;
                        }
                    }
                    break;
                case RegistryDataType.REG_DWORD:
                    // A uint is written unsigned and any other non-null object is cast to int; a
                    // null value gives 4 zero bytes. REG_QWORD below follows the same pattern with
                    // 8 bytes.
                    if (value.Value is uint)
                        resultvalue = value.Value != null ? BitConverter.GetBytes((uint)value.Value) : new byte[0x4];
                    else
                        resultvalue = value.Value != null ? BitConverter.GetBytes((int)value.Value) : new byte[0x4];
                    break;
                case RegistryDataType.REG_QWORD:
                    if (value.Value is ulong)
                        resultvalue = value.Value != null ? BitConverter.GetBytes((ulong)value.Value) : new byte[0x8];
                    else
                        resultvalue = value.Value != null ? BitConverter.GetBytes((long)value.Value) : new byte[0x8];
                    break;
                case RegistryDataType.REG_NONE:
                    return null;
            }

            byte[] result = new byte[signature.Length + resultvalue.Length + endStr];
            Array.Copy(signature, result, signature.Length);
            Array.Copy(resultvalue, 0, result, signature.Length, resultvalue.Length);
            return result;
        }

        /// <summary>
        /// Casts the key to SftValueEntity and delegates to the overload above; a null key throws
        /// ArgumentNullException.
        /// </summary>
        private byte[] getVRDValue(SftKeyEntity key)
        {
            if (key == null)
                throw new ArgumentNullException();
            SftValueEntity item = (SftValueEntity)key;
            if (item != null)
                return getVRDValue(item);
            else
                return null;
        }

        /// <summary>
        /// Combines attribute flags for a key or a value. The MACHINE and USER roots get None;
        /// every other entity gets NonDefaultValue plus flags chosen by kind, deleted and
        /// overridden state, and OtherBit10000 when its string data is part of a standard folder.
        /// </summary>
        private VRDAttribs getVRDAttribs(SftRegisterEntity registryEntity)
        {
            VRDAttribs result = VRDAttribs.None;
            string str = "";

            if (registryEntity == null)
                throw new ArgumentNullException();

            if (registryEntity.Name.Equals(@"\REGISTRY\MACHINE") || registryEntity.Name.Equals(@"\REGISTRY\USER"))
                return VRDAttribs.None;

            result |= VRDAttribs.NonDefaultValue;
            if (registryEntity is SftKeyEntity)
            {
                if (registryEntity.IsDeleted)
                {
                    // Deleted keys gain OtherBit200 and DeletedValue; overridden keys gain
                    // VirtualValue, and OtherBit8000 only when they are not deleted.
                    result |= VRDAttribs.OtherBit200;
                    result |= VRDAttribs.DeletedValue;
                }
                if ((registryEntity as SftKeyEntity).Overriden)
                {
                    if (!registryEntity.IsDeleted)
                        result |= VRDAttribs.OtherBit8000;
                    result |= VRDAttribs.VirtualValue;
                }
                if ((registryEntity as SftKeyEntity).HasValue("(Default)") != -1)
                {
                    result |= VRDAttribs.HasValue;
                    result |= VRDAttribs.Reserved2;
                    SftValueEntity value = (SftValueEntity)(registryEntity as SftKeyEntity);
                    if (value.ValueType == RegistryDataType.REG_BINARY)
                    {
                        byte[] data = (byte[])value.Value;
                        // The binary test needs at least 4 bytes with byte 2 equal to 1 and byte 3
                        // equal to 0; shorter or null data skips it.
                        if (data != null && data.Length >= 4 && data[2] == 0x1 && data[3] == 0x0)
                        {
                            result |= VRDAttribs.OtherBit10000;
                        }
                    }

                    str = getStrValueFromStrReg(value);
                }
            }
            else
            {
                // For values, deletion sets Reserved1 instead of the key flags, and HasValue and
                // Reserved2 are always added.
                if (registryEntity.IsDeleted)
                {
                    result |= VRDAttribs.Reserved1;
                }

                if (SpecialFolders.IsPartOfStandardFolder(registryEntity.ShortName))
                {
                    result |= VRDAttribs.OtherBit20000;
                }
                if ((registryEntity as SftValueEntity).ValueType == RegistryDataType.REG_BINARY)
                {
                    if ((registryEntity as SftValueEntity).Value != null)
                    {
                        byte[] data = (byte[])(registryEntity as SftValueEntity).Value;
                        if (data.Length >= 4 && data[2] == 0x1 && data[3] == 0x0)
                        {
                            result |= VRDAttribs.OtherBit10000;
                        }
                    }
                }
                result |= VRDAttribs.Reserved2;
                result |= VRDAttribs.HasValue;
                str = getStrValueFromStrReg(registryEntity as SftValueEntity);
            }
            // str stays empty unless the entity has string-typed data; for keys it comes from the
            // (Default) value.
            if (SpecialFolders.IsPartOfStandardFolder(str))
                result |= VRDAttribs.OtherBit10000;

            return result;
        }

        /// <summary>
        /// Returns ValueStr for REG_SZ, REG_MULTI_SZ and REG_EXPAND_SZ and an empty string for any
        /// other type, so non-string data is never checked against the folder list.
        /// </summary>
        private string getStrValueFromStrReg(SftValueEntity value)
        {
            if (value == null)
                throw new ArgumentNullException();

            if (value.ValueType == RegistryDataType.REG_SZ || value.ValueType == RegistryDataType.REG_MULTI_SZ || value.ValueType == RegistryDataType.REG_EXPAND_SZ)
                return value.ValueStr;
            return "";
        }


        /// <summary>
        /// Writes one entry per name from ListOfNTObjects.GetListOfNTObjects: a 20-byte header
        /// (entry size, header size 20, name size, name offset 20, then 4 zero bytes) followed by
        /// the UTF-16 name. The buffer is 4 bytes longer than the entries, and since writing starts
        /// at 0 those 4 zero bytes end the section, as in the ListOfVFS and Fonts sections. This
        /// builder has no cancellation checks.
        /// </summary>
        private void GenerateNTObjectsSection()
        {
            Log.Debug("Start NTObject section generation");
            CPSection section = new CPSection();
            section.Identifier = SPSectionType.NTObjects;

            SftFile.CpFile.NTObjectsEntries = new System.Collections.Generic.List<NTObjectsEntry>();
            GenerateListOfNTObjects(ListOfNTObjects.GetListOfNTObjects);


            int size = 4;
            foreach (NTObjectsEntry entry in SftFile.CpFile.NTObjectsEntries)
                size += (int)entry.EntrySize;

            section.Data = new byte[size];

            uint sectionPos = 0;
            foreach (NTObjectsEntry entry in SftFile.CpFile.NTObjectsEntries)
            {
                byte[] byteEntrySize = BitConverter.GetBytes(entry.EntrySize);
                byte[] byteEntryBlockHeaderSize = BitConverter.GetBytes(entry.EntryBlockHeaderSize);
                byte[] byteNameOffset = BitConverter.GetBytes(entry.NameOffset);
                byte[] byteNameSize = BitConverter.GetBytes(entry.NameSize);
                byte[] byteObjectName = Encoding.Unicode.GetBytes(entry.ObjectName);

                Array.Copy(byteEntrySize, 0, section.Data, sectionPos, byteEntrySize.Length);
                Array.Copy(byteEntryBlockHeaderSize, 0, section.Data, sectionPos + 4, byteEntryBlockHeaderSize.Length);
                Array.Copy(byteNameSize, 0, section.Data, sectionPos + 8, byteNameSize.Length);
                Array.Copy(byteNameOffset, 0, section.Data, sectionPos + 12, byteNameOffset.Length);
                Array.Copy(byteObjectName, 0, section.Data, sectionPos + entry.NameOffset, byteObjectName.Length);
                sectionPos += entry.EntrySize;
            }
            SftFile.CpFile.Sections.Add(section);
            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml<List<NTObjectsEntry>>(SftFile.CpFile.NTObjectsEntries);
            Log.Debug("End NTObject section generation");
        }

        /// <summary>
        /// Example: a 5-character name gives NameSize 10 and EntrySize 30.
        /// </summary>
        private void GenerateListOfNTObjects(List<string> NTObjects)
        {
            foreach (string item in NTObjects)
            {
                NTObjectsEntry newEntyr = new NTObjectsEntry();

                newEntyr.EntryBlockHeaderSize = 20;
                newEntyr.NameOffset = 20;
                newEntyr.ObjectName = item.ToString();
                newEntyr.NameSize = (uint)(newEntyr.ObjectName.Length * 2);
                newEntyr.EntrySize = newEntyr.NameSize + newEntyr.EntryBlockHeaderSize;
                SftFile.CpFile.NTObjectsEntries.Add(newEntyr);
            }
        }

        /// <summary>
        /// Builds a flat, pre-ordered list of folder path components under VFS, each with its short
        /// name and a count of direct children, closed by an entry whose names are empty. Each
        /// entry is a 32-byte header (entry size, header size, 4 zero bytes, subentry count, name
        /// offset and size, short name offset and size) followed by the short name and then the
        /// name in UTF-16; 4 zero bytes end the section.
        /// </summary>
        private void GenerateListOfVFSSection()
        {
            if (BgWorkersSft.ThreadCancel())
                return;
            Log.Debug("Start ListOfVFS section generation");
            CPSection section = new CPSection();
            section.Identifier = SPSectionType.ListOfVFS;

            SftFile.CpFile.ListOfVFSEntries = new System.Collections.Generic.List<ListOfVFSEntry>();
            var vfs = this.SftEntities.FileSystem.FileSystemEntity.Find(item => item.Name.Equals("VFS"));
            GenerateListOfVFS(vfs as SftDirEntity);
            // Terminating entry with empty name and short name; its EntrySize is just the 32-byte
            // header.
            AddListOfVFS(string.Empty, string.Empty);

            int size = 4;
            foreach (ListOfVFSEntry entry in SftFile.CpFile.ListOfVFSEntries)
                size += (int)entry.EntrySize;

            section.Data = new byte[size];

            uint sectionPos = 0;
            foreach (ListOfVFSEntry entry in SftFile.CpFile.ListOfVFSEntries)
            {
                if (BgWorkersSft.ThreadCancel())
                    return;
                byte[] byteEntrySize = BitConverter.GetBytes(entry.EntrySize);
                byte[] byteEntryBlockHeaderSize = BitConverter.GetBytes(entry.EntryBlockHeaderSize);
                byte[] byteSubentryCount = BitConverter.GetBytes(entry.SubentryCount);
                byte[] byteNameOffset = BitConverter.GetBytes(entry.NameOffset);
                byte[] byteNameSize = BitConverter.GetBytes(entry.NameSize);
                byte[] byteShortNmaeOffset = BitConverter.GetBytes(entry.ShortnameOffset);
                byte[] byteShortNmaeSize = BitConverter.GetBytes(entry.ShortnameSize);
                byte[] byteShortName = Encoding.Unicode.GetBytes(entry.Shortname);
                byte[] byteName = Encoding.Unicode.GetBytes(entry.Name);

                Array.Copy(byteEntrySize, 0, section.Data, sectionPos, byteEntrySize.Length);
                Array.Copy(byteEntryBlockHeaderSize, 0, section.Data, sectionPos + 4, byteEntryBlockHeaderSize.Length);
                Array.Copy(byteSubentryCount, 0, section.Data, sectionPos + 12, byteSubentryCount.Length);
                Array.Copy(byteNameOffset, 0, section.Data, sectionPos + 16, byteNameOffset.Length);
                Array.Copy(byteNameSize, 0, section.Data, sectionPos + 20, byteNameSize.Length);
                Array.Copy(byteShortNmaeOffset, 0, section.Data, sectionPos + 24, byteShortNmaeOffset.Length);
                Array.Copy(byteShortNmaeSize, 0, section.Data, sectionPos + 28, byteShortNmaeSize.Length);
                Array.Copy(byteShortName, 0, section.Data, sectionPos + entry.ShortnameOffset, byteShortName.Length);
                Array.Copy(byteName, 0, section.Data, sectionPos + entry.NameOffset, byteName.Length);
                sectionPos += entry.EntrySize;
            }

            SftFile.CpFile.Sections.Add(section);

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml<List<ListOfVFSEntry>>(SftFile.CpFile.ListOfVFSEntries);
            Log.Debug("End ListOfVFS section generation");
        }

        /// <summary>
        /// Visits a directory's children ordered by the standard folder path of their MapTo, and
        /// for each one that passes the filters adds an entry for every not-yet-listed prefix of
        /// that path, then recurses into it. Entries are deduplicated by FullName, so shared
        /// prefixes appear once, in first-seen order.
        /// </summary>
        public void GenerateListOfVFS(SftDirEntity sftDirEntity)
        {
            Utils.StringComparer comp = new Utils.StringComparer();
            var sortedVFS = sftDirEntity.FileSystemEntity.OrderBy(item => SpecialFolders.GetStandartFolderPath(item.MapTo), comp).ToList();

            foreach (SftFileSystemEntity item in sortedVFS)
            {
                if (BgWorkersSft.ThreadCancel())
                    return;
                string shortPath = SpecialFolders.GetShortPathName(item.FullName);
                // When the item's path yields no short form, the directory is created on disk and
                // the lookup retried; if creation throws, the item and its children are skipped.
                if (string.IsNullOrEmpty(shortPath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(item.FullName);
                        shortPath = SpecialFolders.GetShortPathName(item.FullName);
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("Cannot create directory; " + ex.Message + " \r\n " + ex.Source);
                        continue;
                    }
                }
                string standartPath = SpecialFolders.GetStandartFolderPath(item.MapTo).TrimEnd('\\');
                // Items whose standard path lies under the mount variable, and items that are
                // neither mapped nor have mapped children, are skipped with their whole subtree;
                // the directory creation above still happens for them.
                if (standartPath.StartsWith("%SFT_MNT%"))
                    continue;
                if (!item.IsMapped && !item.HasMappedChildren)
                    continue;
                string[] paths = standartPath.Split('\\');
                string currpath = string.Empty;
                foreach (string path in paths)
                {
                    if (BgWorkersSft.ThreadCancel())
                        return;
                    // Path.Combine plus the trailing backslash rebuilds the path one component at
                    // a time: for A\B the candidates are A and then A\B.
                    currpath = Path.Combine(currpath, path);
                    if (!SftFile.CpFile.ListOfVFSEntries.Any(pu => pu.FullName == currpath))
                    {
                        // The short name is the last component of the prefix's short path; if that
                        // is empty, the last component of the item's own short path is used
                        // instead.
                        string shortName = SpecialFolders.GetShortPathName(currpath);
                        int lastIndex = shortName.LastIndexOf('\\');
                        if (lastIndex != -1)
                            shortName = shortName.Substring(lastIndex + 1, shortName.Length - lastIndex - 1);
                        if (string.IsNullOrEmpty(shortName))
                        {
                            int lastpath = shortPath.LastIndexOf('\\');
                            if (lastpath != -1)
                                shortName = shortPath.Substring(lastpath + 1, shortPath.Length - lastpath - 1);
                        }
                        AddListOfVFS(currpath, shortName);
                    }
                    currpath += @"\";
                }
                if (item is SftDirEntity)
                    GenerateListOfVFS(item as SftDirEntity);
            }
        }

        /// <summary>
        /// Creates one entry and increments SubentryCount on the entry whose FullName is the new
        /// path without its last component. Example: adding A\B finds A and raises its count to 1;
        /// a top-level A contains no backslash, so its parent path is empty and no count changes.
        /// </summary>
        private void AddListOfVFS(string name, string shortName)
        {
            if (BgWorkersSft.ThreadCancel())
                return;
            ListOfVFSEntry entry = new ListOfVFSEntry();
            entry.EntryBlockHeaderSize = 32;
            // Names longer than two characters keep only their last component; a name of at most
            // two characters, such as C:, is kept whole.
            entry.Name = name.Length > 2 ? Path.GetFileName(name) : name;
            entry.Shortname = shortName;
            entry.SubentryCount = 0;

            // The short name follows the 32-byte header and the name follows the short name.
            // Example: an 8-character short name and a 10-character name give ShortnameOffset 32,
            // NameOffset 48 and EntrySize 68.
            entry.ShortnameOffset = (uint)entry.EntryBlockHeaderSize;
            entry.ShortnameSize = (uint)Encoding.Unicode.GetByteCount(entry.Shortname);
            entry.NameOffset = entry.ShortnameOffset + entry.ShortnameSize;
            entry.NameSize = (uint)Encoding.Unicode.GetByteCount(entry.Name);
            entry.EntrySize = (uint)entry.EntryBlockHeaderSize + entry.ShortnameSize + entry.NameSize;

            entry.FullName = name;
            string parentPath = string.Empty;
            if (entry.FullName.IndexOf('\\') != -1)
                parentPath = entry.FullName.Length > 2 ? entry.FullName.Substring(0, entry.FullName.LastIndexOf('\\')) : string.Empty;

            var parent = SftFile.CpFile.ListOfVFSEntries.FirstOrDefault(item => item.FullName == parentPath);
            if (parent != null)
                parent.SubentryCount += 1;
            
            SftFile.CpFile.ListOfVFSEntries.Add(entry);
        }

        /// <summary>
        /// Lists every .ttf, .ttc or .otf file under EntitiesContainer.Entities.FileSystem and
        /// writes one entry per font: entry size, header size 20, flags 1, path offset 20, path
        /// size, then the UTF-16 path; 4 zero bytes end the section. The source is the
        /// EntitiesContainer tree rather than the SftEntities passed to the constructor.
        /// </summary>
        private void GenerateFontsSection()
        {
            if (BgWorkersSft.ThreadCancel())
                return;
            Log.Debug("Start Fonts section generation");
            CPSection section = new CPSection();
            section.Identifier = SPSectionType.Fonts;

            SftFile.CpFile.FontEntries = new System.Collections.Generic.List<FontDataEntry>();

            System.Collections.Generic.List<SftFileEntity> fonts = GenerateFontsList(EntitiesContainer.Entities.FileSystem);
            GenerateListOfFontData(fonts);


            int size = 4;
            foreach (FontDataEntry entry in SftFile.CpFile.FontEntries)
                size += (int)entry.EntrySize;

            section.Data = new byte[size];

            uint sectionPos = 0;
            foreach (FontDataEntry entry in SftFile.CpFile.FontEntries)
            {
                byte[] byteEntrySize = BitConverter.GetBytes(entry.EntrySize);
                byte[] byteEntryBlockHeaderSize = BitConverter.GetBytes(entry.EntryBlockHeaderSize);
                byte[] byteFontFlags = BitConverter.GetBytes(entry.EntryFlags);
                byte[] bytePathOffset = BitConverter.GetBytes(entry.PathOffset);
                byte[] bytePathSize = BitConverter.GetBytes(entry.PathSize);
                byte[] bytePath = Encoding.Unicode.GetBytes(entry.Path);

                Array.Copy(byteEntrySize, 0, section.Data, sectionPos, byteEntrySize.Length);
                Array.Copy(byteEntryBlockHeaderSize, 0, section.Data, sectionPos + 4, byteEntryBlockHeaderSize.Length);
                Array.Copy(byteFontFlags, 0, section.Data, sectionPos + 8, byteFontFlags.Length);
                Array.Copy(bytePathOffset, 0, section.Data, sectionPos + 12, bytePathOffset.Length);
                Array.Copy(bytePathSize, 0, section.Data, sectionPos + 16, bytePathSize.Length);
                Array.Copy(bytePath, 0, section.Data, sectionPos + entry.PathOffset, bytePath.Length);
                sectionPos += entry.EntrySize;
            }
            SftFile.CpFile.Sections.Add(section);
            Log.Debug("End Fonts section generation");
            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml<List<FontDataEntry>>(SftFile.CpFile.FontEntries);
        }

        /// <summary>
        /// Depth-first; an argument that is not a directory yields an empty list. Extensions are
        /// matched case-insensitively under the current culture.
        /// </summary>
        private List<SftFileEntity> GenerateFontsList(SftFileSystemEntity entries)
        {
            List<SftFileEntity> fonts = new List<SftFileEntity>();
            if (entries is SftDirEntity)
            {
                foreach (SftFileSystemEntity entry in (entries as SftDirEntity).FileSystemEntity)
                {
                    SftFileEntity file = entry as SftFileEntity;
                    if (file != null)
                    {
                        if (file.FullName.EndsWith(".ttf", StringComparison.CurrentCultureIgnoreCase) ||
                            file.FullName.EndsWith(".ttc", StringComparison.CurrentCultureIgnoreCase) ||
                            file.FullName.EndsWith(".otf", StringComparison.CurrentCultureIgnoreCase))
                        {
                            fonts.Add(file);
                        }
                    }
                    if (entry is SftDirEntity)
                        fonts.AddRange(GenerateFontsList(entry));
                }
            }
            return fonts;
        }

        private void GenerateListOfFontData(List<SftFileEntity> fonts)
        {
            foreach (SftFileEntity font in fonts)
            {
                FontDataEntry newEntyr = new FontDataEntry();
                // The stored path is the font's SftMntPath converted by
                // SpecialFolders.GetSpecialFolderPath, and PathSize counts 2 bytes per character.
                newEntyr.Path = SpecialFolders.GetSpecialFolderPath(font.SftMntPath);
                newEntyr.PathOffset = 20;
                newEntyr.PathSize = (uint)(newEntyr.Path.Length * 2);
                newEntyr.EntryBlockHeaderSize = 20;
                newEntyr.EntryFlags = 1;
                newEntyr.EntrySize = newEntyr.PathSize + (uint)newEntyr.EntryBlockHeaderSize;
                SftFile.CpFile.FontEntries.Add(newEntyr);
            }
        }

        /// <summary>
        /// Serializes a list of VRDEntry records, each a 52-byte header followed by the UTF-16 name
        /// and, when DataLength is positive, the value bytes. For VRD the list is rebuilt from the
        /// whole Register tree; for VRDUser it continues the UserRegistryEntries collected during
        /// the VRD pass and adds the %SFT_SID% subtrees of \REGISTRY\USER.
        /// </summary>
        private void GenerateVRDSection(SPSectionType sectionType)
        {
            if (BgWorkersSft.ThreadCancel())
                return;
            Log.Debug("Start VRD section generation");

            CPSection section = new CPSection();
            section.Identifier = sectionType;
            List<VRDEntry> vrd = null;
            SftKeyEntity entity = null;
            if (sectionType == SPSectionType.VRD)
            {
                SftFile.CpFile.RegistryEntries = new System.Collections.Generic.List<VRDEntry>();
                vrd = SftFile.CpFile.RegistryEntries;
                entity = SftEntities.Register;
            }

            long GenSize = 0;
            if (sectionType == SPSectionType.VRDUser)
            {
                // Entries already collected by the VRD pass are kept, and their summed sizes are
                // carried into GenSize.
                if(SftFile.CpFile.UserRegistryEntries == null)
                    SftFile.CpFile.UserRegistryEntries = new List<VRDEntry>();
                else
                    GenSize = SftFile.CpFile.UserRegistryEntries.Sum(x => x.EntrySize);
                vrd = SftFile.CpFile.UserRegistryEntries;
                entity = SftEntities.Register.RegisterEntities.Find(item => item.Name == @"\REGISTRY\USER") as SftKeyEntity;
                if (entity != null)
                {
                    // %SFT_SID%
                    SftRegisterEntity UserSID = entity.RegisterEntities.Find(x => x.Name.IndexOf(@"\REGISTRY\USER\%SFT_SID%") != -1);
                    // %SFT_SID%_Classes
                    SftRegisterEntity UserSIDC = entity.RegisterEntities.Find(x => x.Name.IndexOf(@"\REGISTRY\USER\%SFT_SID%_Classes") != -1);
                    // Mutates the shared entity tree: the USER key keeps only the first children
                    // whose names contain the %SFT_SID% and %SFT_SID%_Classes paths, so later
                    // readers of SftEntities see the trimmed list.
                    entity.RegisterEntities.Clear();
                    if (UserSID != null)
                        entity.RegisterEntities.Add(UserSID);
                    if(UserSIDC != null)
                        entity.RegisterEntities.Add(UserSIDC);
                }

            }
       
                
            UInt32 size = GenerateVRDEntries(entity, vrd)+(uint)GenSize;
            if (sectionType == SPSectionType.VRDUser)
            {
                foreach(VRDEntry one in vrd)
                {
                    // Key entries here can be the same objects as in RegistryEntries; the VRD
                    // section was already serialized, so clearing Virtualize only changes the user
                    // section bytes.
                    if(one.EntryType == RegistryEntryType.RegistryKey)
                        one.Virtualize = 0;
                }
            }
            section.Data = new byte[size + 52]; // header size
            UInt32 sectionPos = 0;
            // The buffer is sized again from calcVRDEntriesSize over the final list, replacing the
            // estimate above, and can still grow below when a header and name would run past its
            // end.
            size = DebugHelper.calcVRDEntriesSize(vrd);
            section.Data = new byte[size + 52]; // header size
            for (int i = 0; i < vrd.Count; i++)
            {
                if (BgWorkersSft.ThreadCancel())
                    return;
                VRDEntry entry = vrd[i];
                byte[] byEntrySize = BitConverter.GetBytes(entry.EntrySize);
                byte[] byHeaderSize = BitConverter.GetBytes(entry.HeaderSize);
                byte[] bySubType = BitConverter.GetBytes((uint)(entry.EntryType));
                byte[] byByteOffset = BitConverter.GetBytes(entry.NameOffset);
                byte[] byByteSize = BitConverter.GetBytes(entry.NameSize);
                byte[] byDataOffset = BitConverter.GetBytes(entry.DataOffset);
                byte[] byDataLength = BitConverter.GetBytes(entry.DataLength);
                byte[] byAttribute = BitConverter.GetBytes((uint)(entry.Attributes));
                byte[] byLastWriteTime = BitConverter.GetBytes(entry.LastWriteTime.ToFileTime());
                byte[] byValueType = BitConverter.GetBytes((uint)(entry.ValueType));
                byte[] byVirtualize = BitConverter.GetBytes(entry.Virtualize);
                byte[] byFlags = BitConverter.GetBytes((uint)entry.Flags);
                byte[] name = Encoding.Unicode.GetBytes(entry.Name);
                if (section.Data.Length < sectionPos + 52 + name.Length)
                {
                    // The new length works out to sectionPos + 52 + name length, just enough for
                    // this header and name.
                    byte[] newBytes = new byte[section.Data.Length + sectionPos + 52 + name.Length - section.Data.Length];
                    section.Data.CopyTo(newBytes, 0);
                    section.Data = newBytes;
                }
                // Record layout: entry size 0, header size 4, entry type 8, name offset 12, name
                // size 16, data offset 20, data length 24, attributes 28, FILETIME 32..40, value
                // type 40, virtualize 44, flags 48, name at 52.
                Array.Copy(byEntrySize, 0, section.Data, sectionPos, byEntrySize.Length);
                Array.Copy(byHeaderSize, 0, section.Data, sectionPos + 4, byHeaderSize.Length);
                Array.Copy(bySubType, 0, section.Data, sectionPos + 8, bySubType.Length);
                Array.Copy(byByteOffset, 0, section.Data, sectionPos + 12, byByteOffset.Length);
                Array.Copy(byByteSize, 0, section.Data, sectionPos + 16, byByteSize.Length);
                Array.Copy(byDataOffset, 0, section.Data, sectionPos + 20, byDataOffset.Length);
                Array.Copy(byDataLength, 0, section.Data, sectionPos + 24, byDataLength.Length);
                Array.Copy(byAttribute, 0, section.Data, sectionPos + 28, byAttribute.Length);
                Array.Copy(byLastWriteTime, 0, section.Data, sectionPos + 32, byLastWriteTime.Length);
                Array.Copy(byValueType, 0, section.Data, sectionPos + 40, byValueType.Length);
                Array.Copy(byVirtualize, 0, section.Data, sectionPos + 44, byVirtualize.Length);
                Array.Copy(byFlags, 0, section.Data, sectionPos + 48, byFlags.Length);
                Array.Copy(name, 0, section.Data, sectionPos + 52, name.Length);
                if(entry.DataLength > 0)
                    Array.Copy(entry.Value, 0, section.Data, sectionPos + 52 + name.Length, entry.Value.Length);
                // Records are packed back to back by EntrySize, which GenerateVRDEntries set to 52
                // plus the name and data sizes.
                sectionPos += entry.EntrySize;
            }
            if(SftConfig.TestingMode)
            {
                if (sectionType == SPSectionType.VRDUser)
                    DebugHelper.DumpToXml<List<VRDEntry>>(SftFile.CpFile.UserRegistryEntries, "USER");
                if (sectionType == SPSectionType.VRD)
                    DebugHelper.DumpToXml<List<VRDEntry>>(SftFile.CpFile.RegistryEntries);
            }

            SftFile.CpFile.Sections.Add(section);
            Log.Debug("End VRD section generation");
        }


        private void GenerateUniqueIDCopySection()
        {
            if (BgWorkersSft.ThreadCancel())
                return;
            Log.Debug("Start UniqueIDCopy section generation");
            CPSection section = new CPSection();
            section.Identifier = SPSectionType.UniqueIDCopy;

            // A new GUID on every run; GenerateHeader writes the same value, so the header and
            // this section agree.
            UniqueID = Guid.NewGuid();
            section.Data = UniqueID.ToByteArray();
            SftFile.CpFile.Sections.Add(section);
            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml<CPSection>(section);
            Log.Debug("End UniqueIDCopy section generation");
        }

        /// <summary>
        /// Entry point for one run: resets the cursor, the stream and CpFile, builds and writes all
        /// sections, then the header. The file entity is created up front but added to the package
        /// file system only when the run was not cancelled, and the stream is rewound first so
        /// readers start at byte 0.
        /// </summary>
        public void Generate()
        {
            // Sections start after the 56-byte header, which GenerateHeader fills in at the end.
            Offset = 56;
            var entities = EntitiesContainer.Entities;

            OsguardStream = new MemoryStream();
            SftFile.CpFile = new CpFile();
            SftFile.CpFile.Sections = new System.Collections.Generic.List<CPSection>();
            var sftFileEntuty = new SftFileEntity
            {Name = "osguard.cp", ShortName = "OSGUARD.CP", FileStream = OsguardStream};
            this.GenerateSections();
            if (BgWorkersSft.ThreadCancel())
                return;
            this.GenerateHeader();

            OsguardStream.Seek(0, SeekOrigin.Begin);

            SftEntities.FileSystem.AddFile(0, sftFileEntuty, false);
        }


        #region Static method
        /// <summary>
        /// Walks key's children depth-first, appending one VRDEntry per key or non-default value
        /// before its descendants, and returns the summed EntrySize of what it counted. Full entity
        /// names are stored, and a key's (Default) value becomes the key's own data. Machine values
        /// mentioning per-user folders, or whose latest key name holds %SFT_SID% or %SFT_MNT%, are
        /// also added to UserRegistryEntries together with that key.
        /// </summary>
        private uint GenerateVRDEntries(SftKeyEntity key, List<VRDEntry> registerEntities)
        {
            if (BgWorkersSft.ThreadCancel())
                return 0;

            UInt32 returnSize = 0;
            if (key == null) return 0;

            for (int i = 0; i < key.RegisterEntities.Count; i++)
            {
                if (BgWorkersSft.ThreadCancel())
                    return 0;
                VRDEntry entry = new VRDEntry();

                SftRegisterEntity item = key.RegisterEntities[i];
                SftValueEntity defValue = null;
                if (item.entryType == RegistryEntryType.RegistryKey)
                    defValue = (item as SftKeyEntity).FindValueByName("(Default)");
                // (Default) values never become separate entries; their data is taken through
                // defValue on the owning key.
                if (item.Name.Equals("(Default)"))
                    continue;
                entry.HeaderSize = 52;
                entry.NameOffset = 52;
                entry.Name = item.Name;
                entry.NameSize = (uint)Encoding.Unicode.GetByteCount(entry.Name);
                entry.LastWriteTime = DateTime.Now;
                entry.Virtualize = (uint)(item.IsVirtualize ? 1 : 0);
                entry.Attributes = getVRDAttribs(item);

                registerEntities.Add(entry);

                if (item is SftKeyEntity)
                {
                    SftKeyEntity keyItem = (SftKeyEntity)item;
                    entry.EntryType = RegistryEntryType.RegistryKey;
                    entry.ValueType = RegistryDataType.REG_SZ;
                    // Key names containing a percent sign are flagged ParsedKey.
                    entry.Flags = keyItem.Name.Contains('%') ? VRDFlags.ParsedKey : VRDFlags.None;
                    if (defValue == null)
                    {
                        entry.EntrySize = entry.HeaderSize + entry.NameSize;
                        entry.DataOffset = 0x0;
                        entry.DataLength = 0x0;
                    }
                    else
                    {
                        entry.Value = getVRDValue(defValue);
                        entry.DataOffset = entry.HeaderSize + entry.NameSize;
                        entry.DataLength = 0x0;
                        // ParsedData marks data that starts with the 01 01 prefix from
                        // getVRDValueMask and is longer than 10 bytes, the size of a prefix with
                        // one position.
                        if (entry.Value != null && entry.Value.Length > 10 && entry.Value.Length > 10 && entry.Value[0] == 0x01 && entry.Value[1] == 0x01)
                        {
                            entry.Flags |= VRDFlags.ParsedData;
                        }
                        uint lenth = (uint)(entry.Value == null ? 0 : entry.Value.Length);
                        // A null raw default value records no data length, even if getVRDValue
                        // returned terminator bytes.
                        entry.DataLength = (uint)(defValue.Value == null ? 0 : lenth);
                        entry.EntrySize = entry.HeaderSize + entry.NameSize + entry.DataLength;
                    }
                    // temp follows every key entry except when it is the only entry in the list;
                    // the value branch below pairs values with it.
                    if (registerEntities.Count > 1)
                    {
                        temp = entry;
                        temp.Attributes = getVRDAttribs(item);
                    }

                    returnSize += GenerateVRDEntries(keyItem, registerEntities);
                }
                if (item is SftValueEntity && item.Name.IndexOf("(Default)") == -1)
                {
                    SftValueEntity valueItem = (SftValueEntity)item;
                    if (defValue != null) return 0;
                    entry.Value = getVRDValue(valueItem);
                    entry.EntryType = RegistryEntryType.RegistryValue;
                    
                    // A REG_MULTI_SZ value over 300000 encoded bytes skips the rest of this
                    // iteration, so it contributes nothing to returnSize.
                    if(entry.Value != null && valueItem.ValueType == RegistryDataType.REG_MULTI_SZ
                        && entry.Value.Length > 300000)
                        continue;
                    // Empty or null data gets DataOffset 0; otherwise the data follows the name at
                    // 52 + NameSize.
                    if (entry.Value == null || entry.Value.Length == 0)
                        entry.DataOffset = 0x0;
                    else
                        entry.DataOffset = entry.HeaderSize + entry.NameSize;
                    // A value named ImagePath is typed REG_SZ whatever its stored type.
                    entry.ValueType = entry.Name == "ImagePath" ? RegistryDataType.REG_SZ : valueItem.ValueType;
                    entry.DataLength = 0x0;
                    entry.Flags = VRDFlags.None;
                    if (entry.Value != null)
                    {
                        entry.DataLength = (uint)entry.Value.Length;
                        if ((entry.ValueType == RegistryDataType.REG_EXPAND_SZ 
                            || entry.ValueType == RegistryDataType.REG_SZ 
                            || entry.ValueType == RegistryDataType.REG_MULTI_SZ) 
                            && entry.Value.Length > 10
                            && entry.Value[0] == 0x01 && entry.Value[1] == 0x01)
                        {
                            entry.Flags = VRDFlags.ParsedData;
                        }
                    }
                    // Example: a 10-character name (20 bytes) and 12 data bytes give EntrySize 84.
                    entry.EntrySize = (uint)(52 + entry.NameSize + entry.DataLength);
                    // write additional value Machine\User
                    if (key.Name.IndexOf(@"\REGISTRY\MACHINE") != -1)
                    {
                        // Each per-user folder found in the value adds temp and the entry once
                        // more, so several matches add them several times.
                        foreach (string item1 in SpecialFolders.PerUserFolders)
                        {
                            if (valueItem.ValueStr.IndexOf(item1) != -1)
                            {
                                    this.SftFile.CpFile.UserRegistryEntries = this.SftFile.CpFile.UserRegistryEntries == null ? 
                                        new List<VRDEntry>() : SftFile.CpFile.UserRegistryEntries;
                                    this.SftFile.CpFile.UserRegistryEntries.Add(temp);
                                    this.SftFile.CpFile.UserRegistryEntries.Add(entry);
                            }
                        }
                            this.SftFile.CpFile.UserRegistryEntries = this.SftFile.CpFile.UserRegistryEntries == null ? 
                                new List<VRDEntry>() : SftFile.CpFile.UserRegistryEntries;
                            // This rule adds temp only when it is not already present but always
                            // adds the entry.
                            if (temp.Name.IndexOf("%SFT_SID%") != -1 || temp.Name.IndexOf("%SFT_MNT%") != -1)
                            {
                                if(!this.SftFile.CpFile.UserRegistryEntries.Contains(temp))
                                    this.SftFile.CpFile.UserRegistryEntries.Add(temp);
                                this.SftFile.CpFile.UserRegistryEntries.Add(entry);
                            }
                    }
                }
                returnSize += entry.EntrySize;
            }
            return returnSize;
        }

        /// <summary>
        /// Converts a value's raw object into registry bytes by type; a null Value returns null.
        /// Example for REG_BINARY given as a hex string: 0A1B becomes the bytes 0x0A and 0x1B, two
        /// characters per byte.
        /// </summary>
        private static byte[] GetValueData(SftValueEntity valueEntity)
        {
            byte[] result = null;
            byte[] data = null;
            if (valueEntity.Value == null)
                return null;
            switch (valueEntity.ValueType)
            {
                case RegistryDataType.REG_BINARY:
                    {
                        if (valueEntity.Value is string)
                        {
                            int length = valueEntity.Value.ToString().Length;
                            result = new byte[length / 2];
                            int k = 0;
                            for (int i = 0; i < length; i += 2)
                            {
                                result[k++] = Convert.ToByte(valueEntity.Value.ToString().Substring(i, 2), 16);
                            }
                        }
                        else
                            return (byte[])valueEntity.Value;
                    }
                    break;
                case RegistryDataType.REG_DWORD:
                    if (valueEntity.Value is string)
                    {
                        // A string DWORD is parsed with UInt32.Parse; a non-string is unboxed as
                        // UInt32.
                        return BitConverter.GetBytes(UInt32.Parse(((string)valueEntity.Value == "-1") ? "0xFFFFFFFF" : (string)valueEntity.Value));
                    }
                    return BitConverter.GetBytes((UInt32)valueEntity.Value);
                case RegistryDataType.REG_DWORD_BIG_ENDIAN:
                    // Big-endian DWORDs reverse the bytes BitConverter produced.
                    return BitConverter.GetBytes((UInt32)valueEntity.Value).Reverse().ToArray(); ;
                case RegistryDataType.REG_QWORD:
                    {
                        // The hex digits are padded to an even count and their byte pairs reversed
                        // before converting back. Example on a little-endian machine: 0x0102
                        // becomes 0102, then 0201, giving the bytes 01 02 followed by six zeros.
                        string str = ((UInt64)valueEntity.Value).ToString("X");
                        if (str.Length % 2 > 0)
                            str = "0" + str;
                        StringBuilder sb = new StringBuilder();
                        for (int i = str.Length - 2; i >= 0; i -= 2)
                            sb.Append(str.Substring(i, 2));

                        return BitConverter.GetBytes(Convert.ToUInt64(sb.ToString(), 16));
                    }
                case RegistryDataType.REG_SZ:
                case RegistryDataType.REG_EXPAND_SZ:
                    {
                        // Strings get the folder mark prefix when one applies, and 2 trailing zero
                        // bytes only in that case.
                        byte[] SG = AddSystemGuardMark((string)(valueEntity.Value));
                        int sgLength = SG == null ? 0 : SG.Length;
                        int sgEnd = SG == null ? 0 : 2;
                        data = Encoding.Unicode.GetBytes((string)(valueEntity.Value));
                        result = new byte[data.Length + sgLength + sgEnd];
                        if (SG != null)
                            Array.Copy(SG, 0, result, 0, sgLength);
                        Array.Copy(data, 0, result, sgLength, data.Length);
                    }
                    break;
                case RegistryDataType.REG_MULTI_SZ:
                    {
                        string value;
                        byte[] SG;
                        int sgLength;
                        switch (valueEntity.Value.GetType().Name)
                        {
                            case "String":
                                value = UnescapeMultiSZ((string)valueEntity.Value);
                                SG = AddSystemGuardMark(value);
                                sgLength = SG == null ? 0 : SG.Length;
                                int sgEnd = SG == null ? 0 : 2;
                                data = Encoding.Unicode.GetBytes(value);
                                result = new byte[data.Length + sgLength + sgEnd];
                                if (SG != null)
                                    Array.Copy(SG, 0, result, 0, sgLength);
                                Array.Copy(data, 0, result, sgLength, data.Length);
                                break;
                            case "String[]":
                                // Array items are joined with two NUL characters before
                                // unescaping, so each separator is 4 bytes once encoded.
                                value = UnescapeMultiSZ(string.Join(new string(new char[2]), (string[])valueEntity.Value));
                                SG = AddSystemGuardMark(value);
                                sgLength = SG == null ? 0 : SG.Length;
                                sgEnd = SG == null ? 0 : 2;
                                data = Encoding.Unicode.GetBytes(value);
                                result = new byte[data.Length + sgLength + sgEnd];
                                if (SG != null)
                                    Array.Copy(SG, 0, result, 0, sgLength);
                                Array.Copy(data, 0, result, sgLength, data.Length);
                                break;
                            default:
                                throw new Exception("Unsupported format");
                        }
                    }
                    break;
                case RegistryDataType.REG_NONE:
                case RegistryDataType.REG_LINK:
                case RegistryDataType.REG_RESOURCE_LIST:
                case RegistryDataType.REG_FULL_RESOURCE_DESCRIPTOR:
                case RegistryDataType.REG_RESOURCE_REQUIREMENTS_LIST:
                    // These types are stored with no data; any type not listed throws.
                    return new byte[0];
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return result;
        }

        /// <summary>
        /// Add unknown data for system path (need to automatic install)
        /// </summary>
        private static byte[] AddSystemGuardMark(string value)
        {
            // Output layout: bytes 01 01 from the short 0x0101, a 4-byte count, then one 4-byte
            // UTF-16 byte offset per folder key found. Each key contributes only its first %key%
            // occurrence, in the enumeration order of SpecialFolders.Folders rather than text
            // order. Example: x%K% with K a known key gives 01 01, 01 00 00 00, 02 00 00 00.
            // Returns null when nothing matches.
            byte[] result = null;
            int signature = 2;
            byte[] x0101 = BitConverter.GetBytes((short)0x0101);
            int x02 = 4;
            UInt32 count = 0;
            int size = sizeof(Int32);
            byte[] array = new byte[0];

            foreach (KeyValuePair<string, string> item in SpecialFolders.Folders)
            {

                int pos = value.IndexOf("%" + item.Key.ToString() + "%");
                if (pos != -1)
                {
                    count++;
                    Array.Resize(ref array, (int)count * size);
                    Array.Copy(BitConverter.GetBytes(pos * 2), 0, array, (count - 1) * size, size);
                }
            }

            if (count > 0)
            {
                long length = signature + x02 + (count) * size;
                result = new byte[length];
                Array.Copy(x0101, result, signature);
                Array.Copy(BitConverter.GetBytes(count), 0, result, signature, x02);
                Array.Copy(array, 0, result, signature + x02, array.Length);
            }

            return result;
        }

        /// <summary>
        /// Convert node to SftRegisterEntity
        /// </summary>
        public static SftKeyEntity WriteRegEntitiesFromInterface(SftKeyEntity RootItem)
        {
            // Creates a fresh root whose Name is a backslash plus the upper-cased ShortName of
            // RootItem, with entryType None, and attaches the rebuilt subtree of RootItem.Keys
            // through AddKey or AddValue with the flag true.
            var p = new SftKeyEntity
            {
                attributes = RootItem.attributes,
                entryType = RegistryEntryType.None,
                Name = @"\" + RootItem.ShortName.ToUpper()
            };
            var regEnties = WriteRegSubEntitiesFromInterface(p.ShortName, RootItem.Keys);
            foreach (var item in regEnties)
            {
                if (item is SftKeyEntity)
                    p.AddKey((SftKeyEntity)item, true);
                else
                    p.AddValue((SftValueEntity)item, true);
            }
            return p;
        }

        /// <summary>
        /// Recursively rebuilds keys from a ListCollectionView: each item must be an SftKeyEntity,
        /// since the foreach cast throws otherwise, and gets a new key named path plus a backslash
        /// plus its ShortName. The existing value objects are passed to AddValue, its Keys view is
        /// processed the same way when not null, and only keys are returned.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<SftRegisterEntity> WriteRegSubEntitiesFromInterface(string path, System.Windows.Data.ListCollectionView Source)
        {
            var result = new System.Collections.ObjectModel.ObservableCollection<SftRegisterEntity>();
            foreach (SftKeyEntity entity in Source)
            {
                var newEnt = new SftKeyEntity
                {
                    attributes = entity.attributes,
                    entryType = RegistryEntryType.RegistryKey,
                    Name = path + @"\" + entity.ShortName
                };
                if (entity.Values.Count > 0)
                {
                    foreach (SftValueEntity one in entity.Values)
                    {
                        newEnt.AddValue(one, true);
                    }
                }
                if (entity.Keys != null)
                {
                    var chields = WriteRegSubEntitiesFromInterface(newEnt.Name, entity.Keys);
                    foreach (SftKeyEntity one in chields)
                    {
                        newEnt.AddKey(one, true);
                    }
                }
                result.Add(newEnt);

            }
            return result;
        }

        /// <summary>
        /// Remove Escagpe characretes from REG_MULTI_SZ values
        /// </summary>
        private static string UnescapeMultiSZ(string escapeSZ)
        {
            // Replaces [\]] with ] and [\[] with [ repeatedly until neither remains, so nested
            // forms collapse. Example: [\[\]]] becomes [\]] after one pass and ] after the second.
            string newSZ = escapeSZ;
            while (newSZ.Contains("[\\]]") || newSZ.Contains("[\\[]"))
                newSZ = newSZ.Replace("[\\]]", "]").Replace("[\\[]", "[");
            return newSZ;
        }
        #endregion Static method

    }
}
