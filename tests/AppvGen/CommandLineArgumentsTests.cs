using System.IO;
using AppvGenWpf.Configurations;
using Tordadex.Sft.Configuration;
using Xunit;

namespace Tests.AppvGen
{
    public class CommandLineArgumentsTests
    {
        [Fact]
        public void FillTakesTheFileToOpenAndTheOptionsOfTheRun()
        {
            var package = Path.GetTempFileName();
            try
            {
                // Switches are matched regardless of case and take either a '/' or a '-' prefix.
                CommandLineArguments.Fill(new[] { package, "/SAVE", "-name", "My App", "/assetdir", @"Q:\MyApp.001", "/test" });
                // Read now, because the next Fill resets it.
                var testing = SftConfig.TestingMode;
                // "/s2" alone resumes a snapshot. It needs no input file and clears the file from
                // the earlier call.
                CommandLineArguments.Fill(new[] { "/s2" });

                Assert.True(testing);
                Assert.False(SftConfig.TestingMode);
                Assert.True(CommandLineArguments.ResumeSnapshot);
                Assert.Null(CommandLineArguments.InputFile);

                CommandLineArguments.Fill(new[] { package, "/save", "/name", "My App", "/assetdir", @"Q:\MyApp.001" });
                // The input file is stored as a full path.
                Assert.Equal(Path.GetFullPath(package), CommandLineArguments.InputFile);
                Assert.True(CommandLineArguments.SaveAfterLoad);
                Assert.Equal("My App", CommandLineArguments.PackageName);
                Assert.Equal(@"Q:\MyApp.001", CommandLineArguments.AssetDir);
                Assert.False(CommandLineArguments.TestingMode);
                Assert.False(CommandLineArguments.ResumeSnapshot);
            }
            finally
            {
                File.Delete(package);
            }
        }

        /// <summary>
        /// Each row is a command line that Fill must refuse. "{0}" is an existing file, and "{1}"
        /// is an existing .osd file.
        /// </summary>
        [Theory]
        [InlineData("/unknown")]
        [InlineData("/name")]
        [InlineData("{0}", "/assetdir", "/save")]
        [InlineData("missing.sft")]
        [InlineData("{0}", "{0}")]
        [InlineData("/save")]
        [InlineData("/s2", "{0}")]
        [InlineData("{1}", "/save")]
        public void FillRefusesAWrongCommandLineWithAMessage(params string[] args)
        {
            var package = Path.GetTempFileName();
            // This leaves two existing files side by side: the temp file and an .osd copy with the
            // same name.
            var osd = Path.ChangeExtension(package, ".osd");
            File.Move(package, osd);
            File.WriteAllText(package, string.Empty);
            try
            {
                var line = System.Array.ConvertAll(args, a => string.Format(a, package, osd));
                var error = Assert.Throws<CommnadLineArgumentsException>(() => CommandLineArguments.Fill(line));
                Assert.False(string.IsNullOrEmpty(error.Message));
            }
            finally
            {
                File.Delete(package);
                File.Delete(osd);
            }
        }
    }
}
