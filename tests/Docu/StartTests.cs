using Docu_Generator.Common;
using Docu_Generator.Common.Configuration;
using Docu_Generator.Common.Exceptions;
using TranslationByMarkupExtension;
using Xunit;

namespace Tests.Docu
{
    public class StartTests
    {
        [Fact]
        public void ParseFillsTheSessionFromTheSwitches()
        {
            // /autoclose and /convert each take the next argument as their value.
            CommandLineParser.Parse(new[] { "/record", "/NoneKey", "/quietdelete", "/autoclose", "done.flag", "/convert", "scenario.dscn" });

            var session = SessionConfiguration.Instance;
            Assert.True(session.RecordNewScenarion);
            Assert.True(session.NoneKey);
            Assert.True(session.IsDeleteScreenshotQuite);
            Assert.Equal("done.flag", session.AutoCloseFilePath);
            Assert.Equal("scenario.dscn", session.FileToConvert);
        }

        [Theory]
        [InlineData("/print")]
        [InlineData("/convert")]
        public void AWrongCommandLineThrowsWithTheUsage(string argument)
        {
            // Both a /convert with no file after it and /print throw. The message names the
            // argument and carries the usage text.
            var ex = Assert.Throws<CommnadLineArgumentsException>(() => CommandLineParser.Parse(new[] { argument }));
            Assert.Contains(argument, ex.Message);
            Assert.Contains("Usage:", ex.Message);
        }

        [Fact]
        public void TheTextsTheCodeReadsShipInTheResources()
        {
            // Reads the resources embedded in the application's assembly.
            var provider = new ResxTranslationProvider("Docu_Generator.Localization.Resources", typeof(GeneralConfiguration).Assembly);

            Assert.Equal("None", provider.Translate("HotKeysView.NoneKeyText"));
            // FirstTimeInfo takes six placeholders; the last two appear joined by " + ".
            var info = string.Format((string)provider.Translate("RecordScenarioView.FirstTimeInfo"), "a", "b", "c", "d", "e", "f");
            Assert.Contains("e + f", info);
        }
    }
}
