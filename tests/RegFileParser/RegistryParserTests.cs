using System.IO;
using System.Linq;
using VALVINEX.Common.RegFileParser;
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
            Assert.Equal(3, parser.RegistryEntriesList.Count(e => e.RegistryType == NodeType.RegValue));
            Assert.Empty(parser.ErrorList);
        }
    }
}
