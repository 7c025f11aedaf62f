using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ionic.Zlib;
using ICSharpCode.SharpZipLib.BZip2;
using Tordadex.Sft.Process;

namespace Tests.Sft
{
    /// <summary>
    /// Writes a small .sft byte by byte in the layout SftParser reads: a root folder "pkg" that
    /// holds a.txt and osguard.cp, each file in one DATA block.
    /// </summary>
    static class SftPackage
    {
        /// <summary>
        /// Fixed ids let the tests compare the parser's output with the exact values written.
        /// </summary>
        public static readonly Guid PackageId = new Guid("11111111-2222-3333-4444-555555555555");
        public static readonly Guid RootId = new Guid("a0000000-0000-0000-0000-000000000001");
        public static readonly Guid FileId = new Guid("b0000000-0000-0000-0000-000000000002");
        public static readonly Guid CpId = new Guid("c0000000-0000-0000-0000-000000000003");
        public static readonly Guid UniqueId = new Guid("d0000000-0000-0000-0000-000000000004");
        public static readonly byte[] FileBytes = Encoding.ASCII.GetBytes("hello from the package");

        public static byte[] Build(Compression compression, string cpName = "osguard.cp")
        {
            var cp = OsguardCp();
            var dirmap = new MemoryStream();
            // The root folder's parent is SftFile.RootGuid. Entries are written folder first, then
            // a.txt, then the cp file, and the parser keeps that order.
            DirmapEntry(dirmap, RootId, SftFile.RootGuid, DirmapEntryTypes.Directory, "pkg", 0);
            DirmapEntry(dirmap, FileId, RootId, DirmapEntryTypes.File, "a.txt", FileBytes.Length);
            // cpName lets a test name the cp file otherwise, so that Process finds no osguard.cp.
            DirmapEntry(dirmap, CpId, RootId, DirmapEntryTypes.File, cpName, cp.Length);

            // Each DATA section holds 36 zero bytes ahead of the file's compressed bytes.
            var fileBlock = Section("DATA", Concat(new byte[36], Compress(compression, FileBytes)));
            var cpBlock = Section("DATA", Concat(new byte[36], Compress(compression, cp)));
            // Block pointers count from the first DATA section. a.txt's block is at 0, and the cp
            // block sits one file block further on.
            var blockMap = Concat(BlockMapEntry(FileId, 0), BlockMapEntry(CpId, (uint)fileBlock.Length));

            var prop = new byte[24];
            // The compression kind is written into PROP, CIDX and BMAP alike.
            Put(prop, 12, (uint)compression);
            var indx = new byte[96];
            // Parse asserts this id, so it must sit at offset 4 of INDX.
            PackageId.ToByteArray().CopyTo(indx, 4);
            var dirmapData = Compress(compression, dirmap.ToArray());
            var cidx = new byte[16];
            Put(cidx, 0, (uint)compression);
            Put(cidx, 12, (uint)dirmapData.Length);
            // The BMAP header is 4 bytes longer when compressed. The data length always takes its
            // last 4 bytes: at 22 for None, at 26 otherwise.
            var bmap = new byte[compression == Compression.None ? 26 : 30];
            bmap[21] = (byte)compression;
            var bmapData = Compress(compression, blockMap);
            Put(bmap, bmap.Length - 4, (uint)bmapData.Length);

            return Concat(Section("PROP", prop), Section("INDX", indx), Section("CIDX", Concat(cidx, dirmapData)),
                Section("BMAP", Concat(bmap, bmapData)), fileBlock, cpBlock);
        }

        /// <summary>
        /// osguard.cp: a 0x38-byte header, then sections of a 40-byte header and one page (12-byte
        /// page header and the data).
        /// </summary>
        static byte[] OsguardCp()
        {
            // Each entry gets its texts before Sized, so that EntrySize counts the appended text.
            var mapping = Header(32);
            Put(mapping, 0x18, 3);
            var vrd = Header(0x34);
            Put(vrd, 8, (uint)RegistryEntryType.RegistryValue);
            Put(vrd, 0x28, (uint)RegistryDataType.REG_SZ);
            var font = Header(20);
            Put(font, 8, 1);
            var sections = new List<KeyValuePair<SPSectionType, byte[]>>
            {
                Pair(SPSectionType.MappingData, Sized(AddText(AddText(mapping, 0x14, 0x10, "pkg\\VFS\\App"), 0x0C, 0x08, "C:\\App"))),
                Pair(SPSectionType.VRD, Concat(Sized(AddText(AddText(vrd, 0x0C, 0x10, "Version"), 0x14, 0x18, "1.0")), new byte[4])),
                Pair(SPSectionType.Fonts, Sized(AddText(font, 0x0C, 0x10, "%CSIDL_FONTS%\\f.ttf"))),
                Pair(SPSectionType.ListOfVFS, Sized(AddText(AddText(Header(32), 0x18, 0x1C, "PROGRA~1"), 0x10, 0x14, "Program Files"))),
                Pair(SPSectionType.NTObjects, Sized(AddText(Header(20), 0x0C, 0x08, "MyMutex"))),
                Pair(SPSectionType.VRDMachine, MachineVrd()),
                Pair(SPSectionType.UniqueIDCopy, UniqueId.ToByteArray()),
            };
            var result = new byte[0x38];
            Put(result, 0, 0x10000);
            Put(result, 4, 0x38);
            Put(result, 0x20, (uint)sections.Count);
            for (int i = 0; i < sections.Count; i++)
            {
                var data = sections[i].Value;
                // 52 bytes hold the 40-byte section header followed by the 12-byte page header.
                var header = new byte[52];
                header[0] = (byte)sections[i].Key;
                Put(header, 0x1C, (uint)data.Length);
                // The data offset points past the 40-byte header. The first section starts at
                // 0x38, so its page starts at 96.
                Put(header, 0x20, (uint)result.Length + 40);
                // This points at the next section's header. The last section has uint.MaxValue
                // instead, which ends the list.
                Put(header, 0x24, i == sections.Count - 1 ? uint.MaxValue : (uint)(result.Length + 52 + data.Length));
                Put(header, 48, uint.MaxValue);
                result = Concat(result, header, data);
            }
            return result;
        }

        /// <summary>
        /// One key record "MACHINE" with no links, then the string table.
        /// </summary>
        static byte[] MachineVrd()
        {
            var data = new byte[12 + 72];
            Put(data, 4, 1);
            // "MACHINE" is 7 UTF-16 characters, which is 14 bytes. The same length goes into the
            // header and the key record.
            Put(data, 8, 14);
            Put(data, 12 + 4, 14);
            // uint.MaxValue in the link fields means the key has no links; the test reads
            // PointerToChildKey as uint.MaxValue.
            Put(data, 12 + 8, uint.MaxValue);
            Put(data, 12 + 40, (uint)RegistryEntryType.RegistryKey);
            for (int offset = 56; offset < 72; offset += 4)
                Put(data, 12 + offset, uint.MaxValue);
            return Concat(data, Encoding.Unicode.GetBytes("MACHINE"));
        }

        static void DirmapEntry(Stream dirmap, Guid id, Guid parent, DirmapEntryTypes type, string name, int size)
        {
            // A 92-byte fixed part is followed by the long and short names in UTF-16. Their
            // lengths are byte counts stored as ushort.
            var header = new byte[92];
            id.ToByteArray().CopyTo(header, 4);
            parent.ToByteArray().CopyTo(header, 20);
            var longName = Encoding.Unicode.GetBytes(name);
            // The short name is just the upper-cased long name, so "a.txt" becomes "A.TXT".
            var shortName = Encoding.Unicode.GetBytes(name.ToUpperInvariant());
            BitConverter.GetBytes((ushort)longName.Length).CopyTo(header, 36);
            BitConverter.GetBytes((ushort)shortName.Length).CopyTo(header, 38);
            header[40] = (byte)type;
            Put(header, 44, (uint)size);
            var all = Concat(header, longName, shortName);
            dirmap.Write(all, 0, all.Length);
        }

        static byte[] BlockMapEntry(Guid id, uint pointer)
        {
            var entry = new byte[12];
            Array.Copy(id.ToByteArray(), entry, 4);
            Put(entry, 4, 1);
            Put(entry, 8, pointer);
            return entry;
        }

        /// <summary>
        /// A section: its 4-letter tag, its whole size, revision 1, then the data.
        /// </summary>
        internal static byte[] Section(string tag, byte[] data)
        {
            var header = new byte[9];
            Encoding.ASCII.GetBytes(tag).CopyTo(header, 0);
            // The size also counts the 9-byte header, so a 24-byte PROP section is 33.
            Put(header, 4, (uint)(data.Length + 9));
            header[8] = 1;
            return Concat(header, data);
        }

        static byte[] Compress(Compression compression, byte[] data)
        {
            var output = new MemoryStream();
            // With no compression the input array itself is returned, not a copy.
            if (compression == Compression.None)
                return data;
            // Disposing the stream flushes the compressed tail and closes output. ToArray still
            // works on a closed MemoryStream.
            using (Stream stream = compression == Compression.ZLib
                ? (Stream)new ZlibStream(output, CompressionMode.Compress) : new BZip2OutputStream(output))
                stream.Write(data, 0, data.Length);
            return output.ToArray();
        }

        /// <summary>
        /// A cp entry header: EntrySize at 0 (filled in by Sized), the header size at 4.
        /// </summary>
        static byte[] Header(int size)
        {
            var header = new byte[size];
            Put(header, 4, (uint)size);
            return header;
        }

        /// <summary>
        /// Appends the UTF-16 text; its offset from the entry start and its size in bytes go into
        /// the two header fields.
        /// </summary>
        static byte[] AddText(byte[] entry, int offsetField, int sizeField, string text)
        {
            var data = Encoding.Unicode.GetBytes(text);
            // The text's offset is the entry length before appending. On Header(32), "PROGRA~1"
            // lands at 32 (16 bytes) and "Program Files" at 48 (26 bytes).
            Put(entry, offsetField, (uint)entry.Length);
            Put(entry, sizeField, (uint)data.Length);
            return Concat(entry, data);
        }

        static byte[] Sized(byte[] entry)
        {
            Put(entry, 0, (uint)entry.Length);
            return entry;
        }

        static KeyValuePair<SPSectionType, byte[]> Pair(SPSectionType type, byte[] data)
        {
            return new KeyValuePair<SPSectionType, byte[]>(type, data);
        }

        internal static void Put(byte[] buffer, int offset, uint value)
        {
            // BitConverter uses machine byte order, which is little-endian on x86 and x64.
            BitConverter.GetBytes(value).CopyTo(buffer, offset);
        }

        internal static byte[] Concat(params byte[][] parts)
        {
            var result = new MemoryStream();
            foreach (var part in parts)
                result.Write(part, 0, part.Length);
            return result.ToArray();
        }
    }
}
