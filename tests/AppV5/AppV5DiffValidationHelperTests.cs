using System.Collections.Generic;
using AppV5FormatConverter;
using Tordadex.Sft.DiffSettings;
using Xunit;

namespace Tests.AppV5
{
    public class AppV5DiffValidationHelperTests
    {
        [Fact]
        public void ValidateRegistryUpperCasesALowerCaseDriveLetterAtTheStartOfValues()
        {
            var nested = new RegKey { Path = "App", Values = new List<RegValue> { new RegValue { Value = "d:\\z" }, new RegValue { Value = "x c:\\y" }, new RegValue() } };
            var software = new RegKey { Path = "Software", Values = new List<RegValue> { new RegValue { Value = "c:\\temp" } }, Keys = new List<RegKey> { nested } };
            var root = new RegKey { Path = "HKEY_LOCAL_MACHINE", Values = new List<RegValue> { new RegValue { Value = "e:\\root" } }, Keys = new List<RegKey> { software } };
            var diff = new DiffFile { Registry = new Registry { Keys = new List<RegKey> { root } } };

            // The diff is rewritten in place, and the same instance comes back.
            Assert.Same(diff, AppV5DiffValidationHelper.ValidateRegistry(diff));

            Assert.Equal("C:\\temp", software.Values[0].Value);
            Assert.Equal("D:\\z", nested.Values[0].Value);
            // Only a drive letter at the very start of a value is upper-cased. A null value stays
            // null.
            Assert.Equal("x c:\\y", nested.Values[1].Value);
            Assert.Null(nested.Values[2].Value);
            // The root key's own values are left as they are; only the keys below it are
            // rewritten.
            Assert.Equal("e:\\root", root.Values[0].Value);
        }
    }
}
