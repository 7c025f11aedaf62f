using System.IO;
using System.Linq;
using System.Xml.Linq;
using BusinessLayer.Snapshots.Snapshots;
using Xunit;

namespace Tests.Snapshots
{
    public class IniFileParserTests
    {
        private static string Write(string text)
        {
            // GetTempFileName creates the file; WriteAllText then replaces its contents.
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        private static string Row(XElement v)
        {
            // fileType is left out, so a row lists the other attributes in the order they were
            // written.
            return string.Join("|", v.Attributes().Where(a => a.Name != "fileType").Select(a => a.Value));
        }

        [Fact]
        public void WritesAddedDeletedAndChangedKeysAndSections()
        {
            // Keys before the first section count under "Root". A "; old name" tail is dropped, so
            // Name compares as "Old".
            var before = Write("Root=1\r\nGone=0\r\n[General]\r\nName=Old ; old name\r\nPath=a,b\r\nDropped=x\r\n[Removed]\r\nK=V\r\n");
            var after = Write("Root=1\r\n[General]\r\n; a comment\r\nName=New\r\nPath=c,a,b\r\nFresh=1\r\n[Added]\r\nA=B\r\n");
            var diff = new XElement("inifile");

            Assert.True(IniFileParser.CompareIniFiles(before, after, diff, "ini", Path.GetTempPath()));

            // Rows are ordered added, then changed, then deleted. Path is reported as appended,
            // with "c" as the new part.
            Assert.Equal(new[]
            {
                "Added|A|B|added",
                "General|Fresh|1|added",
                "General|Name|Old|New|changed||",
                "General|Path|a,b|c,a,b|changed|appended|c",
                "Root|Gone|0|deleted",
                "Removed|K|V|deleted",
                "General|Dropped|x|deleted",
            }, diff.Elements("values").Select(Row));
            Assert.All(diff.Elements("values"), v => Assert.Equal("ini", (string)v.Attribute("fileType")));
        }

        [Fact]
        public void BinaryFileIsNotComparedAndKeepsItsAttributes()
        {
            var before = Write("[General]\r\nName=Old\r\n");
            // The NUL makes the file count as binary. Nothing is compared or written, and its
            // ReadOnly flag stays set.
            var after = Write("[General]\r\nName=\0New\r\n");
            File.SetAttributes(after, FileAttributes.ReadOnly);
            var diff = new XElement("inifile");

            Assert.False(IniFileParser.CompareIniFiles(before, after, diff, "ini", Path.GetTempPath()));

            Assert.Empty(diff.Elements());
            Assert.True(File.GetAttributes(after).HasFlag(FileAttributes.ReadOnly));
        }
    }
}
