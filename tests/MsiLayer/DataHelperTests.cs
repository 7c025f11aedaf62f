/*
 * Tests DataHelper against a fresh package from TestPackage.Create, opened through Facade. The
 * package already holds Property rows, including ProductName "Demo", a Media row with DiskId 1 and
 * a Binary table. The tests insert, replace, update and delete Property rows, replace a Media row
 * found by its integer key, and check that failing statements return a code other than
 * ERROR_SUCCESS. The last test stores a file as a Binary stream and reads it back with msiinfo
 * once the facade is closed.
 */
using System.IO;
using DataLayer;
using MSILayer;
using Xunit;
using Column = DataLayer.DataHelper.SqlConstructor;

namespace Tests.MsiLayer
{
    public class DataHelperTests
    {
        /// <summary>
        /// Key marks its column as part of the row's key and Value does not; text columns default
        /// to "Str", and numeric columns such as DiskId pass "Num".
        /// </summary>
        static Column Key(string field, string value, string type = "Str") => new Column { Field = field, Type = type, IsKey = true, Value = value };
        static Column Value(string field, string value, string type = "Str") => new Column { Field = field, Type = type, Value = value };

        [Fact]
        public void InsertsUpdatesAndDeletesRows()
        {
            using (var facade = Facade.CreateFacade(TestPackage.Create()))
            {
                var h = facade.Handle;
                // The apostrophe in "it's" shows that a value holding a single quote is stored
                // exactly as given.
                Assert.Equal(MSIERROR.ERROR_SUCCESS, DataHelper.SetData(h, "Property", new[] { Key("Property", "Note"), Value("Value", "it's") }));
                Assert.Equal("it's", facade.GetProperty("Note"));
                // With true, SetData replaces the existing Note row instead of failing on the
                // duplicate key, so the value becomes "b".
                Assert.Equal(MSIERROR.ERROR_SUCCESS, DataHelper.SetData(h, "Property", new[] { Key("Property", "Note"), Value("Value", "b") }, true));
                Assert.Equal("b", facade.GetProperty("Note"));
                Assert.Equal(MSIERROR.ERROR_SUCCESS, DataHelper.SetData(h, "Property", new[] { Key("Property", "Note"), Value("Value", "c") }, RecordAction.Update));
                Assert.Equal(MSIERROR.ERROR_SUCCESS, DataHelper.ExecuteQuery(h, "UPDATE `Property` SET `Value` = 'd' WHERE `Property` = 'ProductName'"));
                // By now there are three values: "c" from Note, "d" from ProductName and the
                // package's third value. The capitalized value sorts first, ahead of the lowercase
                // "c" and "d".
                Assert.Equal(new[] { "Tordadex", "c", "d" }, DataHelper.FillStringList(h, "SELECT `Value` FROM `Property` ORDER BY `Value`"));
                Assert.Equal(MSIERROR.ERROR_SUCCESS, DataHelper.SetData(h, "Property", new[] { Key("Property", "Note") }, RecordAction.Delete));
                Assert.Null(facade.GetProperty("Note"));
            }
        }

        [Fact]
        public void UpdateExistingFindsARowByAnIntegerKey()
        {
            using (var facade = Facade.CreateFacade(TestPackage.Create()))
            {
                // Media already has a row with DiskId 1, so this row can only succeed through the
                // replace flag.
                var row = new[] { Key("DiskId", "1", "Num"), Value("LastSequence", "7", "Num") };
                Assert.Equal(MSIERROR.ERROR_SUCCESS, DataHelper.SetData(facade.Handle, "Media", row, true));
                // A single result row of "7" shows that the existing Media row was replaced and no
                // second row was added.
                Assert.Equal(new[] { "7" }, DataHelper.FillStringList(facade.Handle, "SELECT `LastSequence` FROM `Media`"));
            }
        }

        [Fact]
        public void FailedStatementsReportTheirError()
        {
            using (var facade = Facade.CreateFacade(TestPackage.Create()))
            {
                Assert.NotEqual(MSIERROR.ERROR_SUCCESS, DataHelper.ExecuteQuery(facade.Handle, "SELEC nonsense"));
                // Without the replace flag, inserting DiskId 1 fails because the package already
                // has that Media row.
                Assert.NotEqual(MSIERROR.ERROR_SUCCESS, DataHelper.SetData(facade.Handle, "Media", new[] { Key("DiskId", "1", "Num"), Value("LastSequence", "3", "Num") }));
                // ProductName already exists, so this plain insert fails; the next check shows the
                // stored "Demo" is left unchanged.
                Assert.NotEqual(MSIERROR.ERROR_SUCCESS, DataHelper.SetData(facade.Handle, "Property", new[] { Key("Property", "ProductName"), Value("Value", "it's") }));
                Assert.Equal("Demo", facade.GetProperty("ProductName"));
            }
        }

        [Fact]
        public void ExecuteBinaryStoresTheFileAsAStreamAndCommits()
        {
            var path = TestPackage.Create();
            var file = Path.Combine(Path.GetDirectoryName(path), "icon.bin");
            File.WriteAllText(file, "binary data");
            using (var facade = Facade.CreateFacade(path))
            {
                Assert.Equal(MSIERROR.ERROR_SUCCESS, DataHelper.ExecuteBinary(facade.Handle, "SELECT `Name`, `Data` FROM `Binary`", "icon", file));
                // A second insert under the same Name "icon" fails because the row from the first
                // call already exists.
                Assert.NotEqual(MSIERROR.ERROR_SUCCESS, DataHelper.ExecuteBinary(facade.Handle, "SELECT `Name`, `Data` FROM `Binary`", "icon", file));
            }
            // The facade is closed before this check, so reading the stream from the package file
            // on disk shows that the first ExecuteBinary committed it.
            Assert.Equal("binary data", TestPackage.Run("msiinfo", "extract \"" + path + "\" Binary.icon"));
        }
    }
}
