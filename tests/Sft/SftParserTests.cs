using System;
using System.IO;
using System.Linq;
using System.Text;
using Tordadex.Sft.Process;
using Tordadex.Sft.Threading;
using Xunit;

namespace Tests.Sft
{
    public class SftParserTests
    {
        /// <summary>
        /// Every test also checks that the package id reads back from INDX.
        /// </summary>
        internal static SftParser Parse(byte[] package)
        {
            // The App-V Generator's worker sets the cancel hook before any parse.
            BgWorkersSft.ThreadCancel = () => false;
            var parser = new SftParser(new MemoryStream(package));
            Guid packageGuid;
            parser.Process(out packageGuid);
            Assert.Equal(SftPackage.PackageId, packageGuid);
            return parser;
        }

        [Theory]
        [InlineData(Compression.None)]
        [InlineData(Compression.ZLib)]
        [InlineData(Compression.BZip2)]
        public void ProcessReadsTheSectionsTheFileTreeTheBlockMapAndOsguardCp(Compression compression)
        {
            // All three compressions go through the same layout, so each decompression path is
            // read.
            var sft = Parse(SftPackage.Build(compression)).SftFile;

            // There are two DATA sections, one for each file.
            Assert.Equal(new[] { SectionType.PROP, SectionType.INDX, SectionType.CIDX, SectionType.BMAP, SectionType.DATA, SectionType.DATA },
                sft.Sections.Select(s => s.Type).ToArray());
            Assert.Equal(new[] { "pkg", "a.txt", "osguard.cp" }, sft.DirmapEntryData.Select(e => e.LongName));
            Assert.Equal("A.TXT", sft.DirmapEntryData[1].ShortName);
            Assert.Equal(DirmapEntryTypes.Directory, sft.DirmapEntryData[0].Type);
            Assert.Equal(SftPackage.RootId, sft.DirmapEntryData[1].ParentID);
            // The package name is the name of the root folder.
            Assert.Equal("pkg", sft.SftPacketName);
            Assert.Equal(2, sft.BlockMapEntries.Count);
            // The file's DATA section comes first, so its block pointer is 0.
            Assert.Equal(0u, sft.BlockMapEntries[0].BlockPointers.Single());

            var cp = sft.CpFile;
            Assert.Equal("pkg\\VFS\\App", cp.MappingDataEntries.Single().PackagePath);
            Assert.Equal("C:\\App", cp.MappingDataEntries[0].VirtualizedPath);
            Assert.Equal(3u, cp.MappingDataEntries[0].PathFlags);
            Assert.Equal("Version", cp.RegistryEntries.Single().Name);
            Assert.Equal(RegistryDataType.REG_SZ, cp.RegistryEntries[0].ValueType);
            Assert.Equal("1.0", Encoding.Unicode.GetString(cp.RegistryEntries[0].Value));
            Assert.Equal("%CSIDL_FONTS%\\f.ttf", cp.FontEntries.Single().Path);
            Assert.Equal("Program Files", cp.ListOfVFSEntries.Single().Name);
            Assert.Equal("PROGRA~1", cp.ListOfVFSEntries[0].Shortname);
            Assert.Equal("MyMutex", cp.NTObjectsEntries.Single().ObjectName);
            Assert.Equal("MACHINE", cp.MachineVRD.Entries.Single().Name);
            Assert.Equal(uint.MaxValue, cp.MachineVRD.Entries[0].PointerToChildKey);
            Assert.Equal(SftPackage.UniqueId, cp.UniqueIdentifier);
        }

        [Fact]
        public void LoadFileAndSaveFileGiveTheBytesOfAPackageFile()
        {
            // ZLib is used so that LoadFile has to decompress the block.
            var parser = Parse(SftPackage.Build(Compression.ZLib));

            var stream = new MemoryStream();
            Assert.True(parser.LoadFile(SftPackage.FileId, stream));
            Assert.Equal(SftPackage.FileBytes, stream.ToArray());

            // The "out" folder is not created here; SaveFile creates it and names the file by its
            // long name.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "out");
            Assert.True(parser.SaveFile(folder, SftPackage.FileId));
            Assert.Equal(SftPackage.FileBytes, File.ReadAllBytes(Path.Combine(folder, "a.txt")));
        }

        [Fact]
        public void ProcessWithoutOsguardCpThrows()
        {
            // The only cp file is named other.cp, so Process throws with this exact message.
            var error = Assert.Throws<ApplicationException>(() => Parse(SftPackage.Build(Compression.None, "other.cp")));
            Assert.Equal("File osguard.cp not found", error.Message);
        }
    }
}
