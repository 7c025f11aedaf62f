using BusinessLayer;
using BusinessLayer.MsiParser;
using Xunit;

namespace Tests.BusinessLayer
{
    public class BusinessLayerTests
    {
        [Fact]
        public void MsiNameSplitsAtTheFirstBarAndReadsAsItsLongPart()
        {
            // Only the first bar splits the name; the rest, bar included, is the long part.
            MsiName name = "PROGRA~1|Program Files|x";
            Assert.Equal("PROGRA~1", name.Short);
            Assert.Equal("Program Files|x", name.Long);
            // Converting to string gives the long part.
            string text = name;
            Assert.Equal("Program Files|x", text);

            MsiName single = "Data";
            Assert.Equal("Data", single.Short);
            Assert.Equal("Data", single.Long);
        }

        [Fact]
        public void DecryptGivesEmptyTextForInputThatIsNoCipherText()
        {
            // Input that is not base64 gives an empty string, not an exception.
            Assert.Equal(string.Empty, Decrypt.DESDecrypt("not base64!"));
        }
    }
}
