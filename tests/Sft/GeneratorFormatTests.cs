using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.Manifest;
using ProgId = Tordadex.Sft.Process.OSD.ProgId;
using Xunit;

namespace Tests.Sft
{
    /// <summary>
    /// The generators' entity tree holds WPF types, which do not load here; what they write is
    /// checked where it runs without WPF.
    /// </summary>
    public class GeneratorFormatTests
    {
        /// <summary>
        /// Two history records laid out as SftGenerator.GenerateCONT writes them: EntrySize at 0
        /// counts the 157 fixed bytes, the UTF-16 strings and 16 trailing bytes.
        /// </summary>
        [Fact]
        public void ParserReadsEveryHistoryOfTheContSectionAsTheGeneratorWritesIt()
        {
            // The CONT part ahead of the records is 20 bytes plus 16 per history. The history
            // count 2 goes at offsets 12 and 16.
            var cont = new byte[20 + 2 * 16];
            SftPackage.Put(cont, 12, 2);
            SftPackage.Put(cont, 16, 2);
            foreach (var account in new[] { "first", "second" })
            {
                var name = Encoding.Unicode.GetBytes(account);
                // For "first", the name is 10 UTF-16 bytes, so the record is 157 + 10 + 16 = 183
                // bytes.
                var record = new byte[157 + name.Length + 16];
                SftPackage.Put(record, 0, (uint)record.Length);
                // The name's byte length goes at offset 20. The name itself follows the 157 fixed
                // bytes.
                SftPackage.Put(record, 20, (uint)name.Length);
                name.CopyTo(record, 157);
                cont = SftPackage.Concat(cont, record);
            }
            // The CONT section is appended to a whole package because Parse needs the other
            // sections and osguard.cp.
            var package = SftPackage.Concat(SftPackage.Build(Compression.None), SftPackage.Section("CONT", cont));

            var histories = SftParserTests.Parse(package).SftFile.GetSection<CONT>().Histories;

            Assert.Equal(new[] { "first", "second" }, histories.Select(h => h.AccountName));
        }

        [Fact]
        public void ManifestSerializeWritesAppsShortcutsAndFileTypes()
        {
            var app = new App { Name = "Editor", OSD = "%SFT_MIME_SOURCE%/Editor.osd", ShortcutList = new List<Shortcut>(), TypeListList = new TypeList() };
            app.ShortcutList.Add(new Shortcut { Location = "%CSIDL_PROGRAMS%", Display = "Editor" });
            app.TypeListList.FiletypeList.Add(new Filetype { Extension = "txt", ProgId = "Editor.Doc", ShellNewEnabled = "FALSE" });
            app.TypeListList.ProgIdList.Add(new ProgId { Id = "Editor.Doc" });
            var package = new Package { Guid = "{P}", Name = "Pkg", AppList = new List<App> { app } };
            var path = OsdAndActionsPoolTests.TempFile("Pkg_manifest.xml");

            package.Serialize(path);

            // The manifest uses upper-case element and attribute names, so the lookups must match
            // that case.
            var written = XDocument.Load(path).Root.Element("APPLIST").Element("APP");
            Assert.Equal("Editor", written.Attribute("NAME").Value);
            Assert.Equal("Editor", written.Element("SHORTCUTLIST").Element("SHORTCUT").Attribute("DISPLAY").Value);
            var fileType = written.Element("TYPELIST").Element("FILETYPE");
            Assert.Equal("txt", fileType.Attribute("EXT").Value);
            Assert.Equal("Editor.Doc", fileType.Attribute("PROGID").Value);
            Assert.Equal("Editor.Doc", written.Element("TYPELIST").Element("PROGIDLIST").Element("PROGID").Attribute("ID").Value);
        }
    }
}
