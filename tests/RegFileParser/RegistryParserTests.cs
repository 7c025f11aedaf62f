using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALVINEX.Common.RegFileParser;
using VALVINEX.Common.RegFileParser.ParserHelpers;
using VALVINEX.Common.RegFileParser.RegistryNodes;
using Xunit;

namespace Tests.RegFileParser
{
    public class RegistryParserTests
    {
        [Fact]
        public void ParsesKeysAndTypedValuesOfAVersion5File()
        {
            var path = Path.GetTempFileName();
            // Version 5 files are UTF-16, as Encoding.Unicode writes them. The REGEDIT4 files
            // below are ASCII.
            File.WriteAllText(path,
                "Windows Registry Editor Version 5.00\r\n\r\n" +
                "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Acme\\Tool]\r\n" +
                "@=\"default\"\r\n" +
                "\"Count\"=dword:0000002a\r\n" +
                "\"Data\"=hex:01,02,ff\r\n", System.Text.Encoding.Unicode);

            var parser = new RegistryParser();
            parser.ParseRegFile(path);

            var key = parser.GetAllKeys(k => k.Name == "Tool").Single();
            Assert.Equal("HKEY_LOCAL_MACHINE\\SOFTWARE\\Acme\\Tool", key.FullPath);
            var count = key.Values.Single(v => v.Name == "Count");
            Assert.Equal(RegistryDataType.REG_DWORD, count.RegType);
            Assert.Equal(RegistryDataType.REG_BINARY, key.Values.Single(v => v.Name == "Data").RegType);
            Assert.Equal("01,02,ff", key.Values.Single(v => v.Name == "Data").HexData);
            // The default value "@" has an empty name and, being a string, no hex data.
            Assert.Null(key.Values.Single(v => v.Name == string.Empty).HexData);
            // There are three values: the default, Count and Data.
            Assert.Equal(3, parser.RegistryEntriesList.Count(e => e.RegistryType == NodeType.RegValue));
            Assert.Empty(parser.ErrorList);
        }

        [Fact]
        public void ReadsEscapedNamesAndValuesEmptyHexAndBigEndianDwordsAsRegeditWritesThem()
        {
            var path = Path.GetTempFileName();
            // Quotes are escaped inside names and values, and an "=" inside quotes is not a
            // separator.
            File.WriteAllText(path,
                "Windows Registry Editor Version 5.00\r\n\r\n" +
                "[HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\SharedDLLs]\r\n" +
                "\"Quote\"=\"say \\\"hi\\\"\"\r\n" +
                "\"Eq\"=\"a\\\"=\\\"b\"\r\n" +
                "\"C:\\\\Program Files\\\\a.dll\"=dword:00000001\r\n" +
                "\"txtfile\"=hex(0):\r\n" +
                "\"Big\"=hex(5):00,00,01,02\r\n", System.Text.Encoding.Unicode);

            var parser = new RegistryParser();
            parser.ParseRegFile(path);

            var values = parser.GetValues().ToDictionary(v => v.Name);
            Assert.Equal("say \"hi\"", values["Quote"].Text);
            Assert.Equal("a\"=\"b", values["Eq"].Text);
            // Doubled backslashes in a name come back single. A dword is given as decimal text.
            Assert.Equal("1", values["C:\\Program Files\\a.dll"].Text);
            // hex(0) with no bytes is a REG_NONE value.
            Assert.Equal(RegistryDataType.REG_NONE, values["txtfile"].RegType);
            // hex(5) is a big-endian dword, so bytes 00,00,01,02 give 0x102, which is 258.
            Assert.Equal("258", values["Big"].Text);
            Assert.Empty(parser.ErrorList);
        }

        [Fact]
        public void AReusedParserGivesTheEntriesOfEachFileOnceAndNamesTheFileInErrors()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var first = Path.Combine(dir, "first.reg");
            var second = Path.Combine(dir, "second.reg");
            File.WriteAllText(first,
                "REGEDIT4\r\n\r\n[HKEY_CURRENT_USER\\Software\\A]\r\n\"One\"=hex:01,\\\r\n  02\r\ngarbage\r\n" +
                "[hkey_current_user\\software\\a]\r\n\"Two\"=dword:00000002\r\n", System.Text.Encoding.ASCII);
            File.WriteAllText(second, "REGEDIT4\r\n\r\n[-HKEY_CURRENT_USER\\Software\\B]\r\n", System.Text.Encoding.ASCII);

            var parser = new RegistryParser();
            parser.ParseRegFile(first);
            Assert.Equal(new[] { "One", "Two" }, parser.GetAllKeys(k => k.Name == "A").Single().Values.Select(v => v.Name));
            // Errors give the file name and the line.
            Assert.Equal(new[] { "first.reg - Error on line: 6" }, parser.ErrorList);

            // The second parse replaces the entries of the first, so only its removal entry
            // remains.
            parser.ParseRegFile(second);
            var entry = parser.RegistryEntriesList.Single();
            // A [-key] line gives a removal entry with the value name "-".
            Assert.Equal("HKEY_CURRENT_USER\\Software\\B", entry.Key);
            Assert.Equal("-", entry.ValueName);
            Assert.True(entry.IsRemove);
        }

        [Fact]
        public void SavesAndLoadsEntriesAsXml()
        {
            var path = Path.GetTempFileName();
            var entries = new List<RegistryEntry> { new RegistryEntry("HKEY_CURRENT_USER\\A", false, NodeType.RegValue, "N", "v") };

            // Entries round-trip through an XML file.
            SerializerDeserializerHelper.Serialize(entries, path);
            var loaded = ((List<RegistryEntry>)SerializerDeserializerHelper.Deserialize(path)).Single();

            Assert.Equal(new[] { "HKEY_CURRENT_USER\\A", "N", "v" }, new[] { loaded.Key, loaded.ValueName, loaded.Value });
        }
    }
}
