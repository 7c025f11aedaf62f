using System.Windows.Forms;
using Xunit;

namespace Tests.Docu
{
    public class RecorderTests
    {
        [Theory]
        [InlineData("Alt + Ctrl", "F9", Keys.Alt | Keys.Control | Keys.F9)]
        [InlineData("Ctrl + Shift", "5", Keys.Control | Keys.Shift | Keys.D5)]
        [InlineData("Shift", null, Keys.Shift)]
        public void AHotKeyIsItsBeginKeysWithItsEndKey(string beginKeys, string endKey, Keys keys)
        {
            // A digit end key maps to its D key, and a null end key leaves only the begin keys.
            Assert.Equal(keys, Docu_Generator.Hook.Hook.ParseHotKey(beginKeys, endKey));
        }
    }
}
