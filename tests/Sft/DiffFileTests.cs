using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Tordadex.Sft.DiffSettings;
using Xunit;

namespace Tests.Sft
{
    public class DiffFileTests
    {
        [Fact]
        public void DiffFileSerializeWritesUtf16XmlThatTheDiffReaderLoads()
        {
            // Serialize writes the short hive name "hklm" out in full, so the key reads back as
            // HKEY_LOCAL_MACHINE.
            var key = new RegKey { Path = "hklm" };
            key.Keys.Add(new RegKey { Path = "Software", Values = new List<RegValue> { new RegValue { Name = "Dir", Type = 1, Value = "c:\\app" } } });
            var shortcut = new Shortcut { Target = "c:\\app\\a.exe", ArgList = new List<Argument> { new Argument { Pos = 1, Quotes = 1, Value = "x y" } } };
            var diff = new DiffFile
            {
                LocalDrivers = new LocalDrivers { Dirs = new List<Dir> { new Dir { Path = "c:\\app", Files = new List<Tordadex.Sft.DiffSettings.File> { new Tordadex.Sft.DiffSettings.File { Name = "a.lnk", shortcut = shortcut } } } } },
                Services = new Services { Service = { new Service { Name = "svc", StartMode = "Auto", Incl = true } } },
                Registry = new Registry { Keys = new List<RegKey> { key } },
                Product = new Product { Name = "App" }
            };
            var path = OsdAndActionsPoolTests.TempFile("diffFile.xml");

            diff.Serialize(path);
            DiffFile read;
            // StreamReader detects the byte order mark, so the UTF-16 file reads back without
            // naming an encoding.
            using (var reader = new StreamReader(path))
                read = (DiffFile)new XmlSerializer(typeof(DiffFile)).Deserialize(reader);

            // FF FE is the UTF-16 little-endian byte order mark, and it must open the file.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, System.IO.File.ReadAllBytes(path).Take(2));
            Assert.Equal("HKEY_LOCAL_MACHINE", read.Registry.Keys.Single().Path);
            Assert.Equal("c:\\app", read.Registry.Keys[0].Keys.Single().Values.Single().Value);
            var argument = read.LocalDrivers.Dirs.Single().Files.Single().shortcut.ArgList.Single();
            Assert.Equal((byte?)1, argument.Quotes);
            Assert.Equal("x y", argument.Value);
            Assert.True(read.Services.Service.Single().Incl);
            Assert.Equal("Auto", read.Services.Service[0].StartMode);
            Assert.Equal("App", read.Product.Name);
        }
    }
}
