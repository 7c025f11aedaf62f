using System.IO;
using System.Linq;
using System.Text;
using Tordadex.Sft.Helpers;
using Tordadex.Sft.Process;
using VALVINEX.Common.RegFileParser;
using Xunit;

namespace Tests.AppvGen
{
    /// <summary>
    /// The value export of the virtual registry tab (main.xaml.cs ContextMenu_ExportVrgValues_Click)
    /// over RegistryHelper; the key export and the import work on SftKeyEntity, which holds WPF
    /// views and loads on Windows only.
    /// </summary>
    public class RegistryHelperTests
    {
        /// <summary>
        /// Every case is a plain registry value; only its name, type and data change.
        /// </summary>
        private static SftValueEntity Value(string name, RegistryDataType type, object data)
        {
            return new SftValueEntity { Name = name, ValueType = type, Value = data, entryType = RegistryEntryType.RegistryValue };
        }

        [Fact]
        public void ExportedValuesAreReadBackByTheRegFileParser()
        {
            // One value of each exported type. Quotes in both the name and the data must be
            // escaped for the parser to read them back unchanged.
            var values = new[]
            {
                Value("(Default)", RegistryDataType.REG_SZ, "default"),
                Value("Path \"q\"", RegistryDataType.REG_SZ, "C:\\App \"x\""),
                Value("Count", RegistryDataType.REG_DWORD, 513u),
                Value("Big", RegistryDataType.REG_QWORD, 5ul),
                Value("Expand", RegistryDataType.REG_EXPAND_SZ, "%SFT_MNT%\\App"),
                Value("Multi", RegistryDataType.REG_MULTI_SZ, new[] { "a", "b" }),
                Value("Bytes", RegistryDataType.REG_BINARY, new byte[] { 1, 0xAB })
            };
            var text = new StringBuilder();
            // The header and blank line make this a version 5 .reg file, the format that
            // RegType.Reg50 writes values for.
            text.AppendLine("Windows Registry Editor Version 5.00");
            text.AppendLine(string.Empty);
            // \REGISTRY\USER\%SFT_SID% maps to HKEY_CURRENT_USER, as the assertion on the last key
            // checks.
            text.AppendLine(string.Format("[{0}]", RegistryHelper.GetRegistryPathFromVrg(@"\REGISTRY\USER\%SFT_SID%\Software\App")));
            foreach (var value in values)
            {
                text.AppendLine(RegistryHelper.ConvertSftToRegValue(value, RegType.Reg50));
            }
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".reg");
            File.WriteAllText(path, text.ToString());

            var parser = new RegistryParser();
            parser.ParseRegFile(path);

            Assert.Empty(parser.ErrorList);
            Assert.Equal(@"HKEY_CURRENT_USER\Software\App", parser.GetAllKeys().Last().FullPath);
            // The parser gives the default value an empty name, so "(Default)" is read back under
            // "".
            var read = parser.GetValues().ToDictionary(v => v.Name, v => v.Text);
            Assert.Equal("default", read[""]);
            Assert.Equal("C:\\App \"x\"", read["Path \"q\""]);
            Assert.Equal("513", read["Count"]);
            Assert.Equal("5", read["Big"]);
            Assert.Equal("%SFT_MNT%\\App", read["Expand"]);
            // The parser joins the parts of a multi-string with [~].
            Assert.Equal("a[~]b", read["Multi"]);
            // Binary data is checked on the written text. Each byte becomes two lowercase hex
            // digits, joined by commas, so 1 and 0xAB give 01,ab.
            Assert.Equal("\"Bytes\"=hex:01,ab", RegistryHelper.ConvertSftToRegValue(values[6], RegType.Reg50));
        }

        [Fact]
        public void VirtualPathsMapToTheirHivesAndDeletedValuesOnlyToVirtualFiles()
        {
            Assert.Equal(@"HKEY_LOCAL_MACHINE\SOFTWARE\App", RegistryHelper.GetRegistryPathFromVrg(@"\REGISTRY\MACHINE\SOFTWARE\App"));
            Assert.Equal(@"HKEY_USERS\S-1-5-18\Software", RegistryHelper.GetRegistryPathFromVrg(@"\REGISTRY\USER\S-1-5-18\Software"));
            // A path outside \REGISTRY only loses its leading backslash.
            Assert.Equal(@"HKLM\SOFTWARE", RegistryHelper.GetRegistryPathFromVrg(@"\HKLM\SOFTWARE"));

            var deleted = Value("Gone", RegistryDataType.REG_SZ, "x");
            deleted.IsDeleted = true;
            // A deleted value is written as a deletion only for virtual files. A Reg50 export
            // leaves it out as an empty string.
            Assert.Equal("\"Gone\"=-", RegistryHelper.ConvertSftToRegValue(deleted, RegType.Virtual));
            Assert.Equal(string.Empty, RegistryHelper.ConvertSftToRegValue(deleted, RegType.Reg50));
        }
    }
}
