using System.IO;
using System.Linq;
using MSILayer;
using MSILayer.ColumnDataTypes;
using Xunit;

namespace Tests.MsiLayer
{
    public class FacadeTests
    {
        [Fact]
        public void OpensReadOnlyOrForUpdateAndCommits()
        {
            var path = TestPackage.Create();
            // A path with no file gives null rather than an exception.
            Assert.Null(Facade.CreateFacade(path + ".missing"));
            // Passing true opens the package read-only.
            using (var facade = Facade.CreateFacade(path, true))
            {
                Assert.Equal(MSIDBSTATE.MSIDBSTATE_READ, MSIAPI.MsiGetDatabaseState(facade.Handle));
            }
            using (var facade = Facade.CreateFacade(path))
            {
                Assert.Equal(MSIDBSTATE.MSIDBSTATE_WRITE, MSIAPI.MsiGetDatabaseState(facade.Handle));
                Assert.Equal(MSIERROR.ERROR_SUCCESS, facade.Commit());
            }
        }

        [Fact]
        public void ReadsPropertiesMediaDirectoriesKeysFieldsAndRecords()
        {
            using (var facade = Facade.CreateFacade(TestPackage.Create(), true))
            {
                Assert.Equal("Demo", facade.GetProperty("ProductName"));
                Assert.Equal("Tordadex", facade.GetAllProperties()["Manufacturer"]);
                Assert.Equal(new[] { "a.cab" }, facade.GetMediaCabinets());
                // The order follows the insert order of the Directory rows in the test package.
                Assert.Equal(new[] { "TARGETDIR", "INSTALLDIR" }, facade.GetAllDirectoriesId());
                Assert.True(facade.TablePersistent("Media"));
                Assert.Equal(new[] { "DiskId" }, facade.GetPrimaryKeys("Media"));
                var fields = facade.GetTableFields("Media");
                Assert.True(fields["DiskId"].IsKey);
                Assert.Equal(MSIColumnInfo.ColumnType.Integer, fields["DiskId"].Type);
                // The second argument is a raw WHERE condition, with column names in backquotes.
                var record = facade.Select("Directory", "`Directory_Parent`='TARGETDIR'").Single();
                Assert.Equal("App", record["DefaultDir"].StringData);
            }
        }

        [Fact]
        public void SelectShowsANullIntegerAsEmpty()
        {
            using (var facade = Facade.CreateFacade(TestPackage.Create(), true))
            {
                // The only sequence row is inserted without a Sequence value, so the integer is
                // null and its text is empty.
                var record = facade.Select("InstallExecuteSequence").Single();
                Assert.Null(record["Sequence"].IntegerData);
                Assert.Equal("", record["Sequence"].StringData);
            }
        }

        [Fact]
        public void UpdateWritesTheRowOfTheRecordsKeys()
        {
            var path = TestPackage.Create();
            using (var facade = Facade.CreateFacade(path))
            {
                var record = facade.Select("Property", "`Property`='ProductName'").Single();
                record["Value"].StringData = "Renamed";
                Assert.Equal(MSIERROR.ERROR_SUCCESS, facade.Update("Property", record));
            }
            // A fresh read-only open checks that the new value reached the file.
            using (var facade = Facade.CreateFacade(path, true))
            {
                Assert.Equal("Renamed", facade.GetProperty("ProductName"));
            }
        }

        [Fact]
        public void UpdateFindsARowByAnIntegerKey()
        {
            using (var facade = Facade.CreateFacade(TestPackage.Create()))
            {
                var record = facade.Select("Media").Single();
                // Media is keyed by the integer DiskId, so the row must be found through an
                // integer key.
                record["LastSequence"].IntegerData = 5;
                Assert.Equal(MSIERROR.ERROR_SUCCESS, facade.Update("Media", record));
                Assert.Equal(5, facade.Select("Media").Single()["LastSequence"].IntegerData);
            }
        }

        [Fact]
        public void UpdateReportsAStringFieldItCannotWrite()
        {
            using (var facade = Facade.CreateFacade(TestPackage.Create()))
            {
                var record = facade.Select("Property", "`Property`='ProductName'").Single();
                // Property has no Note column, so naming it in the field list must make Update
                // fail.
                record["Note"] = new NoteValue();
                Assert.NotEqual(MSIERROR.ERROR_SUCCESS, facade.Update("Property", record, new[] { "Value", "Note" }));
            }
        }

        /// <summary>
        /// A string value of a column that the table does not have.
        /// </summary>
        class NoteValue : IMSIValue
        {
            public MSIColumnInfo ColumnInfo { get; } = new MSIColumnInfo("S72", false);
            public int? IntegerData { get; set; }
            public string StringData { get; set; } = "note";
        }

        [Fact]
        public void SummaryInformationIsReadAndWritten()
        {
            var path = TestPackage.Create();
            SummaryInfo info;
            using (var facade = Facade.CreateFacade(path))
            {
                // The msibuild package carries the single language 1033.
                Assert.Equal(MSIERROR.ERROR_SUCCESS, facade.GetSummaryInfo(out info));
                Assert.Equal(new[] { 1033 }, info.Languages);
                info.Title = "Demo";
                info.Platform = "x64";
                info.Compressed = true;
                Assert.Equal(MSIERROR.ERROR_SUCCESS, facade.SetSummaryInfo(info));
            }
            using (var facade = Facade.CreateFacade(path, true))
            {
                // The values are read in a second, read-only open. The asserts below run on them
                // after it closes.
                facade.GetSummaryInfo(out info);
            }
            Assert.Equal("Demo", info.Title);
            // Platform and languages join as "x64;1033", the form of the Template summary
            // property.
            Assert.Equal("x64;1033", info.Platform + ";" + info.LanguagesString);
            Assert.True(info.Compressed);
            // msiinfo reads the summary independently of the Facade.
            Assert.Contains("Title: Demo", TestPackage.Run("msiinfo", "suminfo \"" + path + "\""));
        }

        [Fact]
        public void ColumnValueHelpersNormaliseAndParse()
        {
            Assert.True(Identifier.IsValidID("INSTALLDIR"));
            // Worked example: "1 a" is not a valid identifier and becomes "_1_a".
            Assert.Equal("_1_a", new Identifier("1 a").ToString());
            // DefaultDir text holds the short and long names, split at "|".
            var name = new DefaultDir("APPLIC~1|Application").Dir;
            Assert.Equal("APPLIC~1", name.Short);
            Assert.Equal("Application", name.Long);
            // A GUID comes out in upper case, inside braces.
            Assert.Equal("{0F1E2D3C-4B5A-6978-8796-A5B4C3D2E1F0}", new Guid("0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0").ToString());
            // The .msi has no version information, so the file version is empty.
            Assert.Equal("", FileInfoWinAPI.GetFileVersion(TestPackage.Create()));
        }
    }
}
