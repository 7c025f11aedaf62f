/*
 * Builds an SFT package file from a tree of file system entities. It walks the tree into
 * directory-map records and lays out fixed-size blocks for each file. It then fills the header
 * sections SMFF, PROP, CIDX, BMAP, CONT and INDX as byte images, writes them in list order, and
 * streams the file contents as DATA sections. Generate drives the run, and the private steps share
 * state through SftFile and the running counters Offset, DataOffset, TotalFileDataSize, DirMapSize
 * and BlockMapSize. Call order matters: CIDX must walk the tree before BMAP and DATA can use its
 * records, and INDX is built last because it records sizes and offsets produced by the others.
 * Each Generate step polls BgWorkersSft.ThreadCancel and returns early when cancelled, leaving
 * later fields unfilled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Tordadex.Sft.Helpers;
using Ionic.Zlib;
using Tordadex.Sft.WpfHelpers;
using Tordadex.Sft.Configuration;
using Tordadex.Sft.Threading;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// One instance holds the state of one package build. The counters below are set as side
    /// effects of the generator steps and read by later steps, so these methods are not independent
    /// of each other.
    /// </summary>
    public class SftGenerator
    {
        /// <summary>
        /// Logger used for the locked-file warning in the tree walk and the debug message when CIDX
        /// generation fails.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Размер блока область размещения данных.
        /// </summary>
        private const UInt32 BlockSize = 32768;

        /// <summary>
        /// Поток файла сервисного пакета.
        /// </summary>
        private Stream SftStream { get; set; }

        /// <summary>
        /// Base name used for the output file when Generate receives no name; the constructor
        /// rejects null or empty values.
        /// </summary>
        public string SftName { get; protected set; }

        /// <summary>
        /// Null is treated as false. When true, PROP, CIDX and BMAP record ZLib, and the CIDX and
        /// BMAP payloads are passed through CompressedData.
        /// </summary>
        public bool? IsCompressed { get; set; }

        /// <summary>
        /// Source tree; Entities.FileSystem is the root handed to the directory-map walk.
        /// </summary>
        SftEntities Entities { get; set; }

        /// <summary>
        /// Histories from an earlier package; Generate copies them into the new CONT section ahead
        /// of the entry for this run.
        /// </summary>
        CONT History { get; set; }


        /// <summary>
        /// Запись о пакете
        /// </summary>
        SMFF Smff { get; set; }

        /// <summary> Генератор объектов OSGuard</summary>
        CpGenerator CpGenerator { get; set; }

        #region Offset

        /// <summary>
        /// Текущее смещение от начала потока
        /// </summary>
        private long Offset { get; set; }

        /// <summary>
        /// Текущее смещение данных внутри файлового объекта.
        /// </summary>
        private UInt32 DataOffset { get; set; }

        /// <summary>
        /// Суммарный размер всех файлов.
        /// </summary>
        private UInt32 TotalFileDataSize { get; set; }


        /// <summary>
        /// Размер всех элеменов карты пака.
        /// </summary>
        private UInt32 DirMapSize { get; set; }

        /// <summary>
        /// Суммарный размер секций карты блоков.
        /// </summary>
        private UInt32 BlockMapSize { get; set; }

        #endregion Offset

        /// <summary>
        /// Model of the package being built. A fresh instance is created at the start of each
        /// Generate call, and it collects the sections, dirmap records, block map entries and final
        /// packet size.
        /// </summary>
        public SftFile SftFile { get; set; }

        /// <summary>
        /// Название генерируемого файла.
        /// </summary>
        public string SftFileName { get; set; }

        /// <summary>
        /// Дата создания SFT пакета.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Validates the name and entity tree and falls back to an empty CONT when no history is
        /// given, so History is non-null after construction.
        /// </summary>
        public SftGenerator(string sftName, SftEntities entities, CONT History)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");
            if (string.IsNullOrEmpty(sftName))
                throw new ArgumentNullException("sftName");

            SftName = sftName;
            Entities = entities;
            this.History = new CONT();
            if (History != null)
                this.History = History;
        }

        /// <summary>
        /// Produces "&lt;name&gt;.sft", where name is sftName if non-empty, otherwise SftName.
        /// assetDir is handed to CpGenerator, and packageId becomes the INDX package ID unless it
        /// is Guid.Empty. The stream is flushed and closed even if a step throws.
        /// </summary>
        public void Generate(string sftName, string assetDir, Guid packageId)
        {
            if (!string.IsNullOrEmpty(sftName))
                SftFileName = string.Format("{0}.sft", sftName); 
            else
                SftFileName = string.Format("{0}.sft", SftName);

            // Removes a previous output of the same name from the configured output folder, if one
            // is set.
            if (!string.IsNullOrEmpty(BindingHelper.Instance.OutputFolder))
            {
                var sftFilePath = Path.Combine(BindingHelper.Instance.OutputFolder, SftFileName);
                if (File.Exists(sftFilePath))
                    File.Delete(sftFilePath);
            }

            // The name is relative to the current working directory; an existing file there is
            // replaced.
            SftStream = File.Create(SftFileName);

            try
            {
                // One timestamp feeds the SMFF creation date (when no earlier record exists), the
                // INDX dirmap dates, every dirmap record's dates and the CONT modification fields,
                // so they all agree.
                CreationDate = DateTime.Now;
                SftFile = new SftFile();
                // DataOffset is the running position inside the DATA area used for block pointers;
                // it starts at zero for each build.
                DataOffset = 0; 

                // CpGenerator runs before the section list exists and before the tree walk, so any
                // change it makes to Entities or SftFile is in place when CIDX walks the tree.
                CpGenerator = new CpGenerator(assetDir, SftFile, Entities);
                CpGenerator.Generate();
                // This list order is the on-disk order used by WriteSections. INDX computes
                // BlockmapOffset from the sizes of the first four, so reordering the list changes
                // the layout INDX describes.
                SftFile.Sections = new List<Section>() { 
                    new SMFF(), new PROP(), new INDX(), new CIDX(), 
                    new BMAP(), new CONT() 
                };
                if (History != null)
                {
                    // The earlier histories go in first, so the entry GenerateCONT appends for
                    // this run ends up last.
                    var cont = (CONT)SftFile.Sections.Find(items => items.Type == SectionType.CONT);
                    cont.Histories.AddRange(History.Histories);
                }


                
                // Generation order differs from write order. CIDX fills DirmapEntryData,
                // DirMapSize and TotalFileDataSize, and BMAP needs those records to place blocks.
                // INDX runs after the other five, so its GenerateSection call leaves Offset at the
                // end of all header sections, which becomes FB1Offset.
                GenerateSMFF();
                GeneratePROP();
                GenerateCIDX();
                GenerateBMAP();
                GenerateCONT();
                GenerateINDX(packageId);
                // Header sections are written before any DATA. GenerateDATA writes DATA sections
                // straight to the stream and appends them to SftFile.Sections only after this loop
                // has run.
                WriteSections();
                GenerateDATA();

                // Total length of everything written, headers plus DATA.
                SftFile.PacketSize = SftStream.Length;
            }
            finally
            {
                // Runs on success, on exception and after cancellation; a partly written file
                // stays on disk.
                SftStream.Flush();
                SftStream.Dispose();
            }
        }

        /// <summary>
        /// Allocates a section's byte image and writes its common 9-byte header: the ASCII type
        /// name at 0, the size at 4 and the revision byte at 8. Callers fill the body afterwards at
        /// offsets from 9 upward. Size must be final before this call, because the buffer is
        /// allocated from it and it is added to Offset.
        /// </summary>
        private void GenerateSection(Section section)
        {
            if (BgWorkersSft.ThreadCancel())
                return;

            // DATA images hold only the 45-byte block header. The payload is written to the stream
            // separately, while Size still counts both.
            section.Data = new Byte[section.Type == SectionType.DATA ? 45 : section.Size];
            var sourceArray = Encoding.ASCII.GetBytes(section.Type.ToString());
            var currentArray = BitConverter.GetBytes(section.Size);
            Array.Copy(sourceArray, 0, section.Data, 0, sourceArray.Length);
            Array.Copy(currentArray, 0, section.Data, 0 + 4, currentArray.Length);
            section.Data[8] = section.Revision;
            // Offset is the running end of the file image as sections are sized; INDX reads it to
            // locate the first DATA section.
            Offset += section.Size;
        }

        /// <summary>
        /// Fills the package record: version at 9, creation FILETIME at 13 and modification
        /// FILETIME at 21.
        /// </summary>
        private void GenerateSMFF()
        {
            if (BgWorkersSft.ThreadCancel())
                return;

            SMFF smff = 
                (SMFF)SftFile.Sections.Find(section => section.Type == SectionType.SMFF);
            GenerateSection(smff);

            // With no earlier record the package starts at version 1 with this build's
            // CreationDate. Otherwise the version is incremented and the original creation date is
            // kept.
            smff.PackageVersion = Smff == null ? 1 : Smff.PackageVersion + 1;
            smff.PackageCreateDate = Smff == null ? CreationDate : Smff.PackageCreateDate;
            smff.PackageModifyDate = DateTime.Now;

            byte[] packageVersion = BitConverter.GetBytes(smff.PackageVersion);
            byte[] packageCreateDate = BitConverter.GetBytes(smff.PackageCreateDate.ToFileTime());
            byte[] packageModifyDate = BitConverter.GetBytes(smff.PackageModifyDate.ToFileTime());

            Array.Copy(packageVersion, 0, smff.Data, 0+9, packageVersion.Length);
            Array.Copy(packageCreateDate, 0, smff.Data, 13, packageCreateDate.Length);
            Array.Copy(packageModifyDate, 0, smff.Data, 21, packageModifyDate.Length);

            // In testing mode the section model is dumped for inspection, as in the other steps.
            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml(smff);
        }

        /// <summary>
        /// Writes the stream properties: bitrate at 9, stream ID at 17, compression code at 21 and
        /// block size at 25. Bitrate and stream ID are fixed constants.
        /// </summary>
        private void GeneratePROP()
        {
            if (BgWorkersSft.ThreadCancel())
                return;

            PROP prop = (PROP)SftFile.Sections.Find(section => section.Type == SectionType.PROP);
            GenerateSection(prop);
            prop.BlockSize = BlockSize;
            prop.Compression = IsCompressed.HasValue && IsCompressed.Value ? 
                Compression.ZLib : Compression.None;
            prop.Bitrate = 0xe000;
            prop.StreamID = 1;

            byte[] blockSize = BitConverter.GetBytes(prop.BlockSize);
            byte[] compression = BitConverter.GetBytes((uint)prop.Compression);
            byte[] bitrate = BitConverter.GetBytes(prop.Bitrate);
            byte[] streamID = BitConverter.GetBytes(prop.StreamID);
            Array.Copy(bitrate, 0, prop.Data, 9, bitrate.Length);
            Array.Copy(streamID, 0, prop.Data, 17, streamID.Length);
            Array.Copy(compression, 0, prop.Data, 0 + 21, compression.Length);
            Array.Copy(blockSize, 0, prop.Data, 0 + 25, blockSize.Length);

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml(prop);
        }

        /// <summary>
        /// Builds the index section from values produced by the other steps: DirMapSize from CIDX,
        /// BlockMapSize from BMAP, TotalFileDataSize from the tree walk, and Offset after every
        /// header section has been sized.
        /// </summary>
        private void GenerateINDX(Guid packageId)
        {
            if (BgWorkersSft.ThreadCancel())
                return;

            SMFF smff = (SMFF)SftFile.Sections.Find(section => section.Type == SectionType.SMFF);
            INDX indx= (INDX)SftFile.Sections.Find(section => section.Type == SectionType.INDX);
            PROP prop = (PROP)SftFile.Sections.Find(section => section.Type == SectionType.PROP);
            CIDX cidx = (CIDX)SftFile.Sections.Find(section => section.Type == SectionType.CIDX);
            BMAP bmap = (BMAP)SftFile.Sections.Find(section => section.Type == SectionType.BMAP);

            // Guid.Empty means no ID was supplied, so a fresh one is generated.
            indx.PackageID = packageId == Guid.Empty ? Guid.NewGuid() : packageId;

            indx.DirectoryMapSize = DirMapSize;

            // BMAP is written right after SMFF, PROP, INDX and CIDX in the section list, so the
            // sum of their sizes is its file offset. indx.Size is not set in this method, so it
            // must already hold its final value here.
            indx.BlockmapOffset = smff.Size + prop.Size + indx.Size + cidx.Size;
            indx.DirectoryMapOffset = 62;
            indx.DirectoryMapVersion = 1;
            indx.BlockmapSize = BlockMapSize;
            indx.DirmapCreateDate = CreationDate;
            indx.DirmapModifyDate = CreationDate;
            indx.TotalFileDataSize = TotalFileDataSize;
            // A single feature block is used, so its data size equals the total of all file sizes.
            indx.FB1DataSize = TotalFileDataSize;

            // Called after the fields above are set and before their bytes are copied, because
            // GenerateSection replaces Data. The Offset it leaves behind is the end of all header
            // sections.
            GenerateSection(indx);

            // FB1Offset is the file position where the first DATA section begins.
            indx.FB1Offset = (ulong)Offset;

            byte[] packageID = indx.PackageID.ToByteArray();
            byte[] directoryMapSize = BitConverter.GetBytes(indx.DirectoryMapSize);
            byte[] directoryMapOffset = BitConverter.GetBytes(indx.DirectoryMapOffset);
            byte[] directoryMapVersion = BitConverter.GetBytes(indx.DirectoryMapVersion);
            byte[] totalFileDataSize = BitConverter.GetBytes(indx.TotalFileDataSize);
            byte[] bitmapSize = BitConverter.GetBytes(indx.BlockmapSize);
            byte[] bitmapOffset = BitConverter.GetBytes(indx.BlockmapOffset);
            byte[] dirmapCreateDate = BitConverter.GetBytes(indx.DirmapCreateDate.ToFileTime());
            byte[] dirmapModifyDate = BitConverter.GetBytes(indx.DirmapModifyDate.ToFileTime());
            byte[] fb1DataSizeDate = BitConverter.GetBytes(indx.FB1DataSize);
            byte[] fb1OffsetDate = BitConverter.GetBytes(indx.FB1Offset);

            // No security descriptor map is written, so its size field is zero.
            indx.SECDMapSize = 0;
            byte[] secdMapSize = BitConverter.GetBytes(indx.SECDMapSize);

            Array.Copy(secdMapSize, 0, indx.Data, 33, secdMapSize.Length);
            Array.Copy(packageID, 0, indx.Data, 13, packageID.Length);
            Array.Copy(directoryMapVersion, 0, indx.Data, 29, directoryMapVersion.Length);
            Array.Copy(directoryMapSize, 0, indx.Data, 37, directoryMapSize.Length);
            Array.Copy(totalFileDataSize, 0, indx.Data, 41, totalFileDataSize.Length);
            Array.Copy(bitmapSize, 0, indx.Data, 45, bitmapSize.Length);
            Array.Copy(fb1DataSizeDate, 0, indx.Data, 49, fb1DataSizeDate.Length);
            Array.Copy(directoryMapOffset, 0, indx.Data, 65, directoryMapOffset.Length);
            Array.Copy(fb1OffsetDate, 0, indx.Data, 73, fb1OffsetDate.Length);
            Array.Copy(bitmapOffset, 0, indx.Data, 81, bitmapOffset.Length);
            Array.Copy(dirmapCreateDate, 0, indx.Data, 89, dirmapCreateDate.Length);
            Array.Copy(dirmapModifyDate, 0, indx.Data, 97, dirmapModifyDate.Length);

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml(indx);
        }

        /// <summary>
        /// Walks the entity tree into dirmap records, serializes them into one buffer, optionally
        /// compresses it and wraps it in the CIDX image. The image holds the compression type at 9,
        /// the security-descriptors-enforced byte at 0x0E, the security subsection size at 0x11,
        /// the payload length at 0x15 and the payload from 0x19. Any exception is logged at debug
        /// level and swallowed; Data may then stay null, and WriteSections skips sections without
        /// Data.
        /// </summary>
        private void GenerateCIDX()
        {
            if (BgWorkersSft.ThreadCancel())
                return;

            try
            {
                CIDX cidx = (CIDX)SftFile.Sections.Find(section => section.Type == SectionType.CIDX);


                var isCompressed = IsCompressed.HasValue && IsCompressed.Value ? true : false;

                cidx.CompressionType = isCompressed ? Compression.ZLib : Compression.None;

                // The root entity is wrapped in a list so the recursive walk treats it like any
                // child; it gets ParentID RootGuid and version 0.
                var list = new List<SftFileSystemEntity>() { Entities.FileSystem };
                // The walk fills SftFile.DirmapEntryData and TotalFileDataSize as side effects and
                // returns the uncompressed record bytes.
                cidx.DirectoryMapSubsectionSize = GenerateDirmapEntryData(list, null);

                // DirMapSize keeps the uncompressed size for INDX, even after
                // DirectoryMapSubsectionSize is replaced with the compressed length below.
                DirMapSize = cidx.DirectoryMapSubsectionSize;

                cidx.SecurityDescriptorsEnforced = 0x00;
                cidx.SecurityDescriptorSubsectionSize = 0x00;

                UInt32 dataOffset = 0;
                // Sized to the walk's total, which uses the same 92-plus-names formula as the loop
                // below.
                byte[] data = new byte[cidx.DirectoryMapSubsectionSize];

                for (int i = 0; i < SftFile.DirmapEntryData.Count; i++)
                {

                    if (BgWorkersSft.ThreadCancel())
                        return;

                    var dirmap = SftFile.DirmapEntryData[i];

                    #region Generate data for cidx section

                    // Each record is 92 fixed bytes followed by the long name and the short name
                    // in UTF-16. Example: a long name "setup.exe" and a short name "SETUP.EXE"
                    // take 18 bytes each, so the record is 128 bytes and dataOffset advances by
                    // 128.
                    byte[] version = BitConverter.GetBytes(dirmap.Version);
                    byte[] id = dirmap.ID.ToByteArray();
                    byte[] parentId = dirmap.ParentID.ToByteArray();

                    // These expressions yield int, so each name size is 4 bytes. Copying
                    // longNameSize at 36 spills into 38, which shortNameSize then overwrites, and
                    // its own spill into 40 is overwritten by type. The copies must stay in this
                    // order for both 16-bit sizes to come out right.
                    byte[] longNameSize = BitConverter.GetBytes((Int16)dirmap.LongName.Length * 2);
                    byte[] shortNameSize = BitConverter.GetBytes((Int16)dirmap.ShortName.Length * 2);
                    byte[] type = BitConverter.GetBytes((uint)dirmap.Type);
                    byte[] size = BitConverter.GetBytes(dirmap.Size);
                    byte[] fsAttribs = BitConverter.GetBytes((int)dirmap.FsAttribs);
                    byte[] attribs = BitConverter.GetBytes((Int16)dirmap.Attribs);
                    byte[] createDate = BitConverter.GetBytes(dirmap.CreateDate.ToFileTime());
                    byte[] modifyDate = BitConverter.GetBytes(dirmap.ModifyDate.ToFileTime());
                    byte[] accessDate = BitConverter.GetBytes(dirmap.AccessDate.ToFileTime());
                    // The security subsection offset is zero because no descriptors are written.
                    byte[] secSubsectionOffset = BitConverter.GetBytes((Int16)0x0000);
                    byte[] shortName = Encoding.Unicode.GetBytes(dirmap.ShortName);
                    byte[] longName = Encoding.Unicode.GetBytes(dirmap.LongName);

                    Array.Copy(version, 0, data, dataOffset + 0, version.Length);
                    Array.Copy(id, 0, data, dataOffset + 4, id.Length);
                    Array.Copy(parentId, 0, data, dataOffset + 20, parentId.Length);
                    Array.Copy(longNameSize, 0, data, dataOffset + 36, longNameSize.Length);
                    Array.Copy(shortNameSize, 0, data, dataOffset + 38, shortNameSize.Length);
                    Array.Copy(type, 0, data, dataOffset + 40, type.Length);
                    Array.Copy(size, 0, data, dataOffset + 44, size.Length);
                    Array.Copy(fsAttribs, 0, data, dataOffset + 52, fsAttribs.Length);
                    Array.Copy(attribs, 0, data, dataOffset + 56, attribs.Length);
                    // Bytes 58 to 65 of each record are not written and stay zero.
                    Array.Copy(createDate, 0, data, dataOffset + 66, createDate.Length);
                    Array.Copy(modifyDate, 0, data, dataOffset + 74, modifyDate.Length);
                    Array.Copy(accessDate, 0, data, dataOffset + 82, accessDate.Length);
                    Array.Copy(secSubsectionOffset, 0, data, dataOffset + 90, secSubsectionOffset.Length);
                    Array.Copy(longName, 0, data, dataOffset + 92, longName.Length);
                    Array.Copy(shortName, 0, data, dataOffset + 92 + longName.Length, shortName.Length);
                    dataOffset += (uint)(92 + shortName.Length + longName.Length);

                    #endregion Generate data for cidx section
                }

                // Compression, if any, applies to the whole serialized dirmap as one stream.
                data = CompressedData(cidx.CompressionType, data);
                // 0x19 is the 25-byte header, the 9 common bytes plus the CIDX fields, before the
                // payload. Size has to be set before GenerateSection, which allocates Data from
                // it.
                cidx.Size = (uint)(0x19 + data.Length);
                GenerateSection(cidx);

                byte[] compressType = BitConverter.GetBytes((uint)cidx.CompressionType);
                byte[] dataSize = BitConverter.GetBytes(data.Length);
                byte[] secSize = BitConverter.GetBytes(cidx.SecurityDescriptorSubsectionSize);

                cidx.DirectoryMapSubsectionSize = (uint)data.Length;

                Array.Copy(compressType, 0, cidx.Data, 0 + 0 + +9, compressType.Length);
                cidx.Data[0x0E] = cidx.SecurityDescriptorsEnforced;
                Array.Copy(secSize, 0, cidx.Data, 0x11, secSize.Length);
                Array.Copy(dataSize, 0, cidx.Data, 0x15, dataSize.Length);
                Array.Copy(data, 0, cidx.Data, 0 + 0x19, data.Length);
            }
            catch (Exception ex)
            {
                // A cancelled run swallows the exception without logging it.
                if (BgWorkersSft.ThreadCancel())
                    return;

                Log.Debug("File access is danied: " + ex.StackTrace);
            }
        }



        /// <summary>
        /// Returns the bytes to store for a payload. None returns the same array. ZLib deflates
        /// with Ionic's ZlibStream at BestSpeed and falls back to the input bytes if compression
        /// throws. BZip2 and any other value return an uncompressed copy read back through a
        /// MemoryStream.
        /// </summary>
        byte[] CompressedData(Compression compression, byte[] data)
        {
            if (compression == Compression.None)
                return data;

            Stream dataMs = new MemoryStream();
            MemoryStream dataSource = new MemoryStream(data);
            byte[] compressedData = null;

            switch (compression)
            {
                case Compression.BZip2:
                    dataMs = dataSource;
                    break;
                case Compression.ZLib:
                    try
                    {
                        using (var ms = new MemoryStream())
                        {
                            // Disposing the ZlibStream flushes its final block into ms, so ToArray
                            // must come after the inner using ends.
                            using (Stream compressor =
                                new ZlibStream(ms, CompressionMode.Compress,
                                                CompressionLevel.BestSpeed))
                            {
                                compressor.Write(data, 0, data.Length);
                            }

                            compressedData = ms.ToArray();
                        }
                    }
                    catch (Exception)
                    {
                        compressedData = data;
                    }
                    break;
                default:
                    dataMs = dataSource;
                    break;
            }

            if (compressedData != null)
                return compressedData;

            // size is only used for its length. The read copies the whole source stream, which is
            // still at position 0.
            byte[] size = new byte[dataMs.Length];
            byte[] buffer = new byte[size.Length];
            dataMs.Read(buffer, 0, (int)dataMs.Length);
            return buffer;
        }

        /// <summary>
        /// Recursively turns entities into DirmapEntry records appended to SftFile.DirmapEntryData
        /// in pre-order, so each directory comes before its children. CIDX, BMAP and DATA all
        /// iterate this list in that same order. Returns the serialized byte size of every record
        /// in the subtree; a cancellation returns 0 from the level where it is noticed.
        /// </summary>
        uint GenerateDirmapEntryData(List<SftFileSystemEntity> fileSystemEntities, DirmapEntry parentDirmapEntry)
        {
            uint dirMapSize = 0;
            for (int i = 0; i < fileSystemEntities.Count; i++)
            {
                if (BgWorkersSft.ThreadCancel())
                    return 0;

                SftFileSystemEntity entity = fileSystemEntities[i];

                DirmapEntry dirmapEntry = new DirmapEntry();
                // IDs are new on every build; block map entries and DATA sections link back to
                // files through them.
                dirmapEntry.ID = Guid.NewGuid();
                // Top-level entities hang off RootGuid and get version 0; nested ones use their
                // parent's fresh ID and version 1.
                dirmapEntry.ParentID = parentDirmapEntry == null ? Tordadex.Sft.Process.SftFile.RootGuid : parentDirmapEntry.ID;
                dirmapEntry.LongName = entity.Name;
                dirmapEntry.ShortName =entity.ShortName;
                dirmapEntry.Version = parentDirmapEntry == null ? (uint)0 : (uint)1;
                dirmapEntry.CreateDate = CreationDate;
                dirmapEntry.AccessDate = CreationDate;
                dirmapEntry.ModifyDate = CreationDate;
                // An entry named exactly osguard.cp gets the Archive attribute instead of the
                // entity's own.
                dirmapEntry.FsAttribs = dirmapEntry.LongName != "osguard.cp" ? 
                    entity.FsAttributes : FileAttributes.Archive;
                dirmapEntry.Attribs = entity.ScAttributes;
                // Added before recursing, so parents precede children in the list.
                SftFile.DirmapEntryData.Add(dirmapEntry);

                if (entity is SftDirEntity)
                {
                    SftDirEntity dirEntity = (SftDirEntity)entity;
                    dirmapEntry.Type = DirmapEntryTypes.Directory;
                    dirmapEntry.Size = 0;                    
                    // Child record sizes are added to this level's total, while the directory's
                    // own record is counted below like any other.
                    dirMapSize +=GenerateDirmapEntryData( dirEntity.FileSystemEntity, dirmapEntry);
                }

                if (entity is SftFileEntity)
                {
                    SftFileEntity fileEntity = (SftFileEntity)entity;

                    try
                    {
                        // Paths of 260 characters or more go through LongPathFileReader, shorter
                        // ones through File.OpenRead.
                        if (fileEntity.FileStream == null)
                        {
                            if (fileEntity.FullName.Length < 260)
                                fileEntity.FileStream = File.OpenRead(fileEntity.FullName);
                            else
                                fileEntity.FileStream = Tordadex.Sft.Helpers.LongPathFileReader.OpenRead(fileEntity.FullName);
                        }

                        // A stream that can no longer read, such as a disposed FileStream from an
                        // earlier run, is reopened the same way.
                        if (!fileEntity.FileStream.CanRead)
                        {
                            if (fileEntity.FullName.Length < 260)
                                fileEntity.FileStream = File.OpenRead(fileEntity.FullName);
                            else
                                fileEntity.FileStream = Tordadex.Sft.Helpers.LongPathFileReader.OpenRead(fileEntity.FullName);
                        }
                    }
                    catch (Exception)
                    {
                        // A file that cannot be opened is logged as a warning and kept in the
                        // directory map with size 0 and no source, so it gets no blocks and no
                        // DATA.
                        Log.Warn($"{BusinessLayer.Common.Messaging.Messages.GetText("FIL_IS_LOCK_C_SAVE")}\n{fileEntity.FullName}");
                        fileEntity.FileStream = null;
                    }

                    dirmapEntry.Size = (uint)(fileEntity.FileStream != null ?
                                    fileEntity.FileStream.Length : 0);

                    dirmapEntry.Type = DirmapEntryTypes.File;
                    dirmapEntry.Source = fileEntity.FileStream;
                    // Running total for INDX, summing the length of every file that was opened.
                    TotalFileDataSize += dirmapEntry.Size;

                    if (dirmapEntry.LongName == "osguard.cp")
                    {
                        dirmapEntry.Attribs = SoftricityAttribs.None;
                        dirmapEntry.FsAttribs = FileAttributes.Archive;
                    }
                }
                // Every record, file or directory, costs 92 bytes plus both names at 2 bytes per
                // character, matching the layout GenerateCIDX writes.
                dirMapSize += (uint)(92 + dirmapEntry.LongName.Length *2 + dirmapEntry.ShortName.Length *2);
            }
            return dirMapSize;
        }


        /// <summary>
        /// Builds the block map, with one entry per non-empty file: a 4-byte directory key, a block
        /// count and one 4-byte pointer per block into the DATA area. The entries are serialized,
        /// optionally compressed and placed after a header of 0x23 bytes, or 0x27 when compressed.
        /// The header holds the map ID at 9, version at 25, bits per block at 0x1D and the
        /// compression byte at 0x1E.
        /// </summary>
        void GenerateBMAP()
        {
            bool compression = IsCompressed.HasValue && IsCompressed.Value ?
                true : false;

            if (BgWorkersSft.ThreadCancel())
                return;

            BMAP bmapModel = (BMAP)SftFile.Sections.Find(section => section.Type == SectionType.BMAP);
            bmapModel.ID = Guid.NewGuid();
            bmapModel.BitsPerBlock = 32;
            bmapModel.Compression = compression ? Compression.ZLib : Compression.None;

            // Also advances DataOffset, and must run after CIDX has filled DirmapEntryData.
            BlockMapSize = GenerateBlockMapEntries();
            UInt32 dataOffset = 0;
            byte[] data = new byte[BlockMapSize];

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml(SftFile.BlockMapEntries);


            for (int i = 0; i < SftFile.BlockMapEntries.Count; i++)
            {

                BlockMapEntry blockMapEntry = SftFile.BlockMapEntries[i];

                byte[] directoryEntry = BitConverter.GetBytes(blockMapEntry.DirectoryEntry);
                byte[] blockCount = BitConverter.GetBytes(blockMapEntry.BlockCount);

                Array.Copy(directoryEntry, 0, data, dataOffset, directoryEntry.Length);
                Array.Copy(blockCount, 0, data, dataOffset + 4, blockCount.Length);

                for (int j = 0; j < blockMapEntry.BlockPointers.Count; j++)
                {
                    byte[] blockPointer = BitConverter.GetBytes(blockMapEntry.BlockPointers[j]);

                    Array.Copy(blockPointer, 0, data, dataOffset + 8 + (j * 4), blockPointer.Length);
                }

                // Example: a 70000-byte file has 3 blocks, so its entry takes 8 + 3 * 4 = 20
                // bytes.
                dataOffset += 8 + (blockMapEntry.BlockCount * 4);
            }


            data = CompressedData(bmapModel.Compression, data);

            int lenSrtInt = 0x000023;

            if (bmapModel.Compression != Compression.None)
            {
                lenSrtInt = 0x000027;
            }

            // Size is set before GenerateSection, which allocates the image from it.
            bmapModel.Size = (uint)(lenSrtInt + data.Length);
            GenerateSection(bmapModel);

            byte[] dataSize = BitConverter.GetBytes(data.Length);
            byte[] id = bmapModel.ID.ToByteArray();
            byte[] version = BitConverter.GetBytes(bmapModel.Version);

            Array.Copy(id, 0, bmapModel.Data, 0x0000 + 9 + 0, id.Length);
            Array.Copy(version, 0, bmapModel.Data, 0x0000 + 9 + 16, version.Length);
            bmapModel.Data[0x001D] = bmapModel.BitsPerBlock;
            bmapModel.Data[0x001E] = (byte)bmapModel.Compression;

            // Uncompressed, the length sits at 0x1F and the payload follows at 0x23. Compressed,
            // bytes 0x1F to 0x22 stay zero, the length moves to 0x23 and the payload starts at
            // 0x27.
            int startCopy = lenSrtInt == 0x000023 ? 0x001F : 0x0023;
            Array.Copy(BitConverter.GetBytes(data.Length), 0, bmapModel.Data, startCopy, BitConverter.GetBytes(data.Length).Length);
            Array.Copy(data, 0, bmapModel.Data, lenSrtInt, data.Length);

            if (SftConfig.TestingMode)
                DebugHelper.DumpToXml(bmapModel);
        }

        /// <summary>
        /// Splits each non-empty file into BlockSize chunks and records where each chunk's DATA
        /// section will start, counted from the first DATA section. Each block costs its 45-byte
        /// DATA header plus the chunk, the same sizes GenerateDATA writes in the same order, so the
        /// pointers line up only while both walk DirmapEntryData identically. Example: a 70000-byte
        /// first file gives chunks 32768, 32768 and 4464 with pointers 0, 32813 and 65626, and
        /// leaves DataOffset at 70135.
        /// </summary>
        UInt32 GenerateBlockMapEntries()
        {
            UInt32 bmapSize = 0;
            for (int i = 0; i < SftFile.DirmapEntryData.Count; i++)
            {
                if (BgWorkersSft.ThreadCancel())
                    return 0;

                DirmapEntry dirmap = SftFile.DirmapEntryData[i];
                if (dirmap.Type == DirmapEntryTypes.File
                    && dirmap.Size != 0)
                {
                    BlockMapEntry bmap = new BlockMapEntry();
                    // The directory key is the first four bytes of the record's GUID read as a
                    // UInt32.
                    bmap.DirectoryEntry = BitConverter.ToUInt32(dirmap.ID.ToByteArray(), 0);
                    bmap.BlockPointers = new List<uint>();
                    UInt32 blockPointer;
                    for (UInt32 offset = 0; offset < dirmap.Size; offset += BlockSize)
                    {

                        if (BgWorkersSft.ThreadCancel())
                            return 0;

                        blockPointer = ((dirmap.Size - offset) >= BlockSize) ?
                                        BlockSize : (dirmap.Size - offset);
                        bmap.BlockPointers.Add(DataOffset);

                        DataOffset += (45 + blockPointer);
                    }

                    bmap.BlockCount = (uint)bmap.BlockPointers.Count;
                    // The returned total is the uncompressed map size, by the same formula as
                    // GetSizeBlockMapEntries.
                    bmapSize += 8 + (bmap.BlockCount * 4);
                    SftFile.BlockMapEntries.Add(bmap);
                }
            }
            return bmapSize;
        }

        /// <summary>
        /// Appends a history entry describing this build's machine and tool to the CONT section,
        /// then serializes all histories. Layout: the history count at 0x15 and again at 0x19, the
        /// history GUIDs from 0x1D at 16 bytes each, then the entries back to back. Each entry has
        /// a 157-byte (0x9D) fixed part followed by eight UTF-16 strings.
        /// </summary>
        void GenerateCONT()
        {
            if (BgWorkersSft.ThreadCancel())
                return;

            CONT contModel = (CONT)SftFile.Sections.Find(section => section.Type == SectionType.CONT);
            // The new CONT version GUID also serves as the GUID of this build's history entry.
            contModel.Version = Guid.NewGuid();

            CONT.History item = new CONT.History();

            item.Guid = contModel.Version;
            item.AccountName = getUnicode(string.Format(@"{0}\{1}",
                Environment.UserDomainName, Environment.UserName));
            item.Hostname = getUnicode(Environment.MachineName);
            item.SystemDirectoryPath = getUnicode(Environment.SystemDirectory);
            item.WindowsDirectoryPath = getUnicode(Environment.GetEnvironmentVariable("windir"));
            item.UserDirectoryPath = getUnicode(Environment.GetEnvironmentVariable("windir"));
            item.dotNetVersion = getUnicode(Environment.Version.ToString());
            // These version strings and the sequencer version numbers below are fixed values, not
            // read from the machine.
            item.IEVersion = "7.0.5730.13";
            item.MediaPlayerVersion = "9.0.04507";
            item.SequencerVersionMajor = 4;
            item.SequencerVersionMinor = 6;
            item.SequencerVersionRevision = 0;
            item.SequencerVersionBuild = 15123;
            item.AccountNameSize = (uint)Encoding.Unicode.GetByteCount(item.AccountName);
            item.WindowsVersionMajor = (uint)Environment.OSVersion.Version.Major;
            item.WindowsVersionMinor = (uint)Environment.OSVersion.Version.Minor;
            item.WindowsVersionBuild = (uint)Environment.OSVersion.Version.Build;
            item.PlatformId = 2;
            item.ServicePackVersionMajor = 3;
            item.ServicePackVersionMinor = 0;
            item.SuiteMask = 0x0100;
            item.SystemType = 0x0001;
            item.Processor = 0;
            // Chosen by the SftConfig.Is64BitOS flag rather than detected here.
            item.ProcessorFamily = (uint)(SftConfig.Is64BitOS ? 8664 : 586);
            item.PageSize = 0x1000;
            item.MinimumAddress = 0x00010000;
            item.MaximumAddress = 0x7FFEFFFF;
            item.ProcessorMask = 0x00000001;
            item.NumberOfProcessors = (uint)Environment.ProcessorCount;
            item.ProcessorLevel = 0x0006;
            item.ProcessorRevision = 0x0F02;
            item.ModificationTimestampYear = (UInt16)CreationDate.Year;
            item.ModificationTimestampMonth = (UInt16)CreationDate.Month;
            item.ModificationTimestampWeekday = (UInt16)CreationDate.DayOfWeek;
            item.ModificationTimestampDay = (UInt16)CreationDate.Day;
            item.ModificationTimestampHour = (UInt16)CreationDate.Hour;
            item.ModificationTimestampMinute = (UInt16)CreationDate.Minute;
            item.ModificationTimestampSecond = (UInt16)CreationDate.Second;
            item.ModificationTimestampMillisecond = (UInt16)CreationDate.Millisecond;
            item.HostnameSize = (uint)Encoding.Unicode.GetByteCount(item.Hostname);
            item.SystemDirectoryPathSize = (uint)Encoding.Unicode.GetByteCount(item.SystemDirectoryPath);
            item.WindowsDirectoryPathSize = (uint)Encoding.Unicode.GetByteCount(item.WindowsDirectoryPath);
            item.UserDirectoryPathSize = (uint)Encoding.Unicode.GetByteCount(item.UserDirectoryPath);
            item.LastBoot = 0x00000000;
            item.RemoteDesktop = 0x00000000;
            item.TerminalServices = 0x00000000;
            item.UpgradeMode = 0;
            item.SaveMode = 1;
            item.dotNetVersionSize = (uint)Encoding.Unicode.GetByteCount(item.dotNetVersion);
            item.IEVersionSize = (uint)Encoding.Unicode.GetByteCount(item.IEVersion);
            item.MediaPlayerVersionSize = (uint)Encoding.Unicode.GetByteCount(item.MediaPlayerVersion);
            // 157 fixed bytes plus the string lengths plus 16 trailing bytes. The serialization
            // below never writes those last 16, so they stay zero. Example: if the eight strings
            // total 200 bytes, EntrySize is 373.
            item.EntrySize = 157 +
                             item.AccountNameSize +
                             item.HostnameSize +
                             item.SystemDirectoryPathSize +
                             item.WindowsDirectoryPathSize +
                             item.UserDirectoryPathSize +
                             item.dotNetVersionSize +
                             item.IEVersionSize +
                             item.MediaPlayerVersionSize + 16;

            contModel.Histories.Add(item);

            // Each history adds its entry plus 16 bytes for its slot in the GUID array, on top of
            // the Size the CONT object already holds.
            for (int i = 0; i < contModel.Histories.Count; i++)
            {
                contModel.Size += contModel.Histories[i].EntrySize + 16;
            }

            GenerateSection(contModel);

            StringBuilder guids = new StringBuilder();
            byte[] arrayOfGuids = BitConverter.GetBytes(contModel.Histories.Count);
            byte[] itemsCount = BitConverter.GetBytes(contModel.Histories.Count);

            Guid cont = contModel.Version;

            // Both count fields hold the same value.
            Array.Copy(arrayOfGuids, 0, contModel.Data, 0x0000 + 0x0C + 9, arrayOfGuids.Length);
            Array.Copy(itemsCount, 0, contModel.Data, 0x0000 + 0x10 + 9, itemsCount.Length);

            for (int i = 0; i < contModel.Histories.Count; i++)
            {
                Array.Copy(contModel.Histories[i].Guid.ToByteArray(), 0, contModel.Data, 0x0014 + 9 + i * 16, 16);
            }

            // The first entry starts right after the GUID array.
            int inow = 0x0014 + 9 + (contModel.Histories.Count) * 16;

            for (int i = 0; i < contModel.Histories.Count; i++)
            {
                if (BgWorkersSft.ThreadCancel())
                    return;

                // Histories carried over from an earlier package are re-serialized from their
                // stored fields and EntrySize.
                item = contModel.Histories[i];

                byte[] dataSize = BitConverter.GetBytes(item.EntrySize);
                byte[] sequencerVersionMajor = BitConverter.GetBytes(item.SequencerVersionMajor);
                byte[] sequencerVersionMinor = BitConverter.GetBytes(item.SequencerVersionMinor);
                byte[] sequencerVersionRevision = BitConverter.GetBytes(item.SequencerVersionRevision);
                byte[] sequencerVersionBuild = BitConverter.GetBytes(item.SequencerVersionBuild);
                byte[] accountNameSize = BitConverter.GetBytes(item.AccountNameSize);
                byte[] windowsVersionMajor = BitConverter.GetBytes(item.WindowsVersionMajor);
                byte[] windowsVersionMinor = BitConverter.GetBytes(item.WindowsVersionMinor);
                byte[] windowsVersionBuild = BitConverter.GetBytes(item.WindowsVersionBuild);
                byte[] platformId = BitConverter.GetBytes(item.PlatformId);
                byte[] servicePackVersionMajor = BitConverter.GetBytes(item.ServicePackVersionMajor);
                byte[] servicePackVersionMinor = BitConverter.GetBytes(item.ServicePackVersionMinor);
                byte[] suiteMask = BitConverter.GetBytes(item.SuiteMask);
                byte[] systemType = BitConverter.GetBytes(item.SystemType);
                byte[] processor = BitConverter.GetBytes(item.Processor);
                byte[] processorFamily = BitConverter.GetBytes(item.ProcessorFamily);
                byte[] pageSize = BitConverter.GetBytes(item.PageSize);
                byte[] minimumAddress = BitConverter.GetBytes(item.MinimumAddress);
                byte[] maximumAddress = BitConverter.GetBytes(item.MaximumAddress);
                byte[] processorMask = BitConverter.GetBytes(item.ProcessorMask);
                byte[] numberOfProcessors = BitConverter.GetBytes(item.NumberOfProcessors);
                byte[] processorLevel = BitConverter.GetBytes(item.ProcessorLevel);
                byte[] processorRevision = BitConverter.GetBytes(item.ProcessorRevision);
                byte[] modificationTimestampYear = BitConverter.GetBytes(item.ModificationTimestampYear);
                byte[] modificationTimestampMonth = BitConverter.GetBytes(item.ModificationTimestampMonth);
                byte[] modificationTimestampWeekday = BitConverter.GetBytes(item.ModificationTimestampWeekday);
                byte[] modificationTimestampDay = BitConverter.GetBytes(item.ModificationTimestampDay);
                byte[] modificationTimestampHour = BitConverter.GetBytes(item.ModificationTimestampHour);
                byte[] modificationTimestampMinute = BitConverter.GetBytes(item.ModificationTimestampMinute);
                byte[] modificationTimestampSecond = BitConverter.GetBytes(item.ModificationTimestampSecond);
                byte[] modificationTimestampMillisecond = BitConverter.GetBytes(item.ModificationTimestampMillisecond);
                byte[] hostnameSize = BitConverter.GetBytes(item.HostnameSize);
                byte[] systemDirectoryPathSize = BitConverter.GetBytes(item.SystemDirectoryPathSize);
                byte[] windowsDirectoryPathSize = BitConverter.GetBytes(item.WindowsDirectoryPathSize);
                byte[] userDirectoryPathSize = BitConverter.GetBytes(item.UserDirectoryPathSize);
                byte[] lastBoot = BitConverter.GetBytes(item.LastBoot);
                byte[] remoteDesktop = BitConverter.GetBytes(item.RemoteDesktop);
                byte[] terminalServices = BitConverter.GetBytes(item.TerminalServices);
                byte[] saveMode = BitConverter.GetBytes(item.SaveMode);
                byte[] dotNetVersionSize = BitConverter.GetBytes(item.dotNetVersionSize);
                byte[] IEVersionSize = BitConverter.GetBytes(item.IEVersionSize);
                byte[] mediaPlayerVersionSize = BitConverter.GetBytes(item.MediaPlayerVersionSize);

                byte[] accountName = Encoding.Unicode.GetBytes(item.AccountName);
                byte[] hostname = Encoding.Unicode.GetBytes(item.Hostname);
                byte[] systemDirectoryPath = Encoding.Unicode.GetBytes(item.SystemDirectoryPath);
                byte[] windowsDirectoryPath = Encoding.Unicode.GetBytes(item.WindowsDirectoryPath);
                byte[] userDirectoryPath = Encoding.Unicode.GetBytes(item.UserDirectoryPath);
                byte[] dotNetVersion = Encoding.Unicode.GetBytes(item.dotNetVersion);
                byte[] IEVersion = Encoding.Unicode.GetBytes(item.IEVersion);
                byte[] mediaPlayerVersion = Encoding.Unicode.GetBytes(item.MediaPlayerVersion);

                Array.Copy(dataSize, 0, contModel.Data, inow, dataSize.Length);
                Array.Copy(sequencerVersionMajor, 0, contModel.Data, inow + 0x0004, sequencerVersionMajor.Length);
                Array.Copy(sequencerVersionMinor, 0, contModel.Data, inow + 0x0008, sequencerVersionMinor.Length);
                Array.Copy(sequencerVersionRevision, 0, contModel.Data, inow + 0x0C, sequencerVersionRevision.Length);
                Array.Copy(sequencerVersionBuild, 0, contModel.Data, inow + 0x0010, sequencerVersionBuild.Length);
                Array.Copy(accountNameSize, 0, contModel.Data, inow + 0x0014, accountNameSize.Length);
                Array.Copy(windowsVersionMajor, 0, contModel.Data, inow + 0x18, windowsVersionMajor.Length);
                Array.Copy(windowsVersionMinor, 0, contModel.Data, inow + 0x1C, windowsVersionMinor.Length);
                Array.Copy(windowsVersionBuild, 0, contModel.Data, inow + 0x20, windowsVersionBuild.Length);
                Array.Copy(platformId, 0, contModel.Data, inow + 0x24, platformId.Length);
                Array.Copy(servicePackVersionMajor, 0, contModel.Data, inow + 0x28, servicePackVersionMajor.Length);
                Array.Copy(servicePackVersionMinor, 0, contModel.Data, inow + 0x2a, servicePackVersionMinor.Length);
                Array.Copy(suiteMask, 0, contModel.Data, inow + 0x2C, suiteMask.Length);
                Array.Copy(systemType, 0, contModel.Data, inow + 0x2E, systemType.Length);
                Array.Copy(processor, 0, contModel.Data, inow + 0x30, processor.Length);
                Array.Copy(processorFamily, 0, contModel.Data, inow + 0x34, processorFamily.Length);
                Array.Copy(pageSize, 0, contModel.Data, inow + 0x38, pageSize.Length);
                Array.Copy(minimumAddress, 0, contModel.Data, inow + 0x3C, minimumAddress.Length);
                Array.Copy(maximumAddress, 0, contModel.Data, inow + 0x40, maximumAddress.Length);
                Array.Copy(processorMask, 0, contModel.Data, inow + 0x44, processorMask.Length);
                Array.Copy(numberOfProcessors, 0, contModel.Data, inow + 0x48, numberOfProcessors.Length);
                Array.Copy(processorLevel, 0, contModel.Data, inow + 0x4C, processorLevel.Length);
                Array.Copy(processorRevision, 0, contModel.Data, inow + 0x50, processorRevision.Length);
                Array.Copy(modificationTimestampYear, 0, contModel.Data, inow + 0x54, modificationTimestampYear.Length);
                Array.Copy(modificationTimestampMonth, 0, contModel.Data, inow + 0x56, modificationTimestampMonth.Length);
                Array.Copy(modificationTimestampWeekday, 0, contModel.Data, inow + 0x58, modificationTimestampWeekday.Length);
                Array.Copy(modificationTimestampDay, 0, contModel.Data, inow + 0x5A, modificationTimestampDay.Length);
                Array.Copy(modificationTimestampHour, 0, contModel.Data, inow + 0x5C, modificationTimestampHour.Length);
                Array.Copy(modificationTimestampMinute, 0, contModel.Data, inow + 0x5E, modificationTimestampMinute.Length);
                Array.Copy(modificationTimestampSecond, 0, contModel.Data, inow + 0x60, modificationTimestampSecond.Length);
                Array.Copy(modificationTimestampMillisecond, 0, contModel.Data, inow + 0x62, modificationTimestampMillisecond.Length);
                Array.Copy(hostnameSize, 0, contModel.Data, inow + 0x64, hostnameSize.Length);
                Array.Copy(systemDirectoryPathSize, 0, contModel.Data, inow + 0x68, systemDirectoryPathSize.Length);
                Array.Copy(windowsDirectoryPathSize, 0, contModel.Data, inow + 0x6C, windowsDirectoryPathSize.Length);
                Array.Copy(userDirectoryPathSize, 0, contModel.Data, inow + 0x70, userDirectoryPathSize.Length);
                Array.Copy(lastBoot, 0, contModel.Data, inow + 0x74, lastBoot.Length);
                Array.Copy(remoteDesktop, 0, contModel.Data, inow + 0x80, remoteDesktop.Length);
                Array.Copy(terminalServices, 0, contModel.Data, inow + 0x84, terminalServices.Length);
                contModel.Data[inow + 0x8C] = item.UpgradeMode;
                Array.Copy(saveMode, 0, contModel.Data, inow + 0x8D, saveMode.Length);
                Array.Copy(dotNetVersionSize, 0, contModel.Data, inow + 0x91, dotNetVersionSize.Length);
                Array.Copy(IEVersionSize, 0, contModel.Data, inow + 0x95, IEVersionSize.Length);
                Array.Copy(mediaPlayerVersionSize, 0, contModel.Data, inow + 0x99, mediaPlayerVersionSize.Length);
                // The strings follow the fixed part back to back in the order account, host,
                // system directory, Windows directory, user directory, .NET, IE and media player
                // versions; their byte lengths are the size fields written above.
                Array.Copy(accountName, 0, contModel.Data, inow + 0x9D, accountName.Length);
                Array.Copy(hostname, 0, contModel.Data, inow + 0x9D + accountName.Length, hostname.Length);
                Array.Copy(systemDirectoryPath, 0, contModel.Data, inow + 0x9D + accountName.Length + hostname.Length, systemDirectoryPath.Length);
                Array.Copy(windowsDirectoryPath, 0, contModel.Data, inow + 0x9D + accountName.Length + hostname.Length + systemDirectoryPath.Length, windowsDirectoryPath.Length);
                Array.Copy(userDirectoryPath, 0, contModel.Data, inow + 0x9D + accountName.Length + hostname.Length + systemDirectoryPath.Length + windowsDirectoryPath.Length, userDirectoryPath.Length);
                Array.Copy(dotNetVersion, 0, contModel.Data, inow + 0x9D + accountName.Length + hostname.Length + systemDirectoryPath.Length + windowsDirectoryPath.Length + userDirectoryPath.Length, dotNetVersion.Length);
                Array.Copy(IEVersion, 0, contModel.Data, inow + 0x9D + accountName.Length + hostname.Length + systemDirectoryPath.Length + windowsDirectoryPath.Length + userDirectoryPath.Length + dotNetVersion.Length, IEVersion.Length);
                Array.Copy(mediaPlayerVersion, 0, contModel.Data, inow + 0x9D + accountName.Length + hostname.Length + systemDirectoryPath.Length + windowsDirectoryPath.Length + userDirectoryPath.Length + dotNetVersion.Length + IEVersion.Length, mediaPlayerVersion.Length);

                inow += (int)item.EntrySize;
            }
        }

        /// <summary>
        /// Streams every non-empty file into consecutive DATA sections of up to BlockSize bytes,
        /// each a 45-byte header followed by the raw chunk, in the order GenerateBlockMapEntries
        /// used for the block pointers. Header fields: record ID at 0x13, feature block number at
        /// 0x23, chunk offset within the file at 0x25, and data and physical size at 0x29 and 0x2B.
        /// Each source stream is disposed once processed, including skipped ones.
        /// </summary>
        void GenerateDATA()
        {
            bool compression = IsCompressed.HasValue && IsCompressed.Value ?
                true : false;

            for (int i = 0; i < SftFile.DirmapEntryData.Count; i++)
            {

                if (BgWorkersSft.ThreadCancel())
                    return;

                DirmapEntry dirmap = SftFile.DirmapEntryData[i];
                
                // Directories, empty files and files that failed to open produce no DATA; any
                // source they hold is still disposed.
                if (dirmap.Type != DirmapEntryTypes.File || dirmap.Size == 0 || dirmap.Source==null)
                {
                    if (dirmap.Source != null)
                        dirmap.Source.Dispose();
                    continue;
                }

                // Rewinds so the first chunk starts at file offset 0 even if the stream was read
                // before.
                dirmap.Source.Seek(0, SeekOrigin.Begin);

                for (UInt32 offset = 0; offset < dirmap.Size; offset += BlockSize)
                {

                    if (BgWorkersSft.ThreadCancel())
                        return;

                    DATA data = new DATA();
                    data.DictionaryEntryID = dirmap.ID;
                    // The chunk size fits a UInt16 because BlockSize is 32768; the last chunk is
                    // the remainder, e.g. 4464 for a 70000-byte file.
                    data.DataSize = (UInt16)((dirmap.Size - offset) >= BlockSize ? BlockSize : (dirmap.Size - offset));
                    // Physical size equals logical size because chunks are stored as read.
                    data.PhysicalDataSize = data.DataSize;
                    data.FeatureBlockNumber = 1;
                    data.DataOffset = offset;

                    // Size counts header and payload, so Offset and the block pointers agree on 45
                    // + chunk per block.
                    data.Size = (UInt16)(45 + data.DataSize);
                    byte[] dataArr = new byte[data.DataSize];
                    dirmap.Source.Read(dataArr, 0, dataArr.Length);

                    GenerateSection(data);

                    byte[] dictionaryEntryID = data.DictionaryEntryID.ToByteArray();
                    byte[] dataSize = BitConverter.GetBytes(data.DataSize);
                    byte[] physicalDataSize = BitConverter.GetBytes(data.PhysicalDataSize);
                    byte[] featureBlockNumber = BitConverter.GetBytes(data.FeatureBlockNumber);
                    byte[] dataOffset = BitConverter.GetBytes(data.DataOffset);

                    Array.Copy(dictionaryEntryID, 0, data.Data, 0x0013, dictionaryEntryID.Length);
                    Array.Copy(featureBlockNumber, 0, data.Data, 0x0023, featureBlockNumber.Length);
                    Array.Copy(dataOffset, 0, data.Data, 0x0025, dataOffset.Length);
                    Array.Copy(dataSize, 0, data.Data, 0x0029, dataSize.Length);
                    Array.Copy(physicalDataSize, 0, data.Data, 0x002B, physicalDataSize.Length);

                    // Header and payload are written separately because the DATA image holds only
                    // the header.
                    SftStream.Write(data.Data, 0, data.Data.Length);
                    SftStream.Write(dataArr, 0, dataArr.Length);

                    // Added after WriteSections has already run, so the section is not written a
                    // second time.
                    SftFile.Sections.Add(data);
                }
                dirmap.Source.Dispose();
            }
        }

        /// <summary>
        /// Computes the block map size from SftFile.BlockMapEntries at 8 bytes per entry plus 4 per
        /// block; for example, entries of 3 and 1 blocks give 20 + 12 = 32.
        /// </summary>
        UInt32 GetSizeBlockMapEntries()
        {
            uint sectionSize = 0;
            foreach (var blockMapEntry in SftFile.BlockMapEntries)
            {
                sectionSize += 8 + blockMapEntry.BlockCount * 4;
            }
            return sectionSize;
        }

        /// <summary>
        /// Writes each section image in list order; sections whose Data was never allocated, such
        /// as after a cancelled step, are skipped.
        /// </summary>
        void WriteSections()
        {
            foreach (var section in SftFile.Sections)
            {
                if (section.Data != null)
                    SftStream.Write(section.Data, 0, section.Data.Length);
            }
        }

        /// <summary>
        /// Round-trips the string through UTF-16. For well-formed text the result equals the input,
        /// while unpaired surrogates come back as replacement characters.
        /// </summary>
        public string getUnicode(string src)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(src);//unicode encoding
            src = Encoding.Unicode.GetString(bytes);
            return src;
        }
    }
}
