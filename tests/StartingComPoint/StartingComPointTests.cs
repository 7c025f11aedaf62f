using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IWshRuntimeLibrary;
using Xunit;

namespace Tests.StartingComPoint
{
    public class StartingComPointTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "StartingComPoint_" + Guid.NewGuid().ToString("N"));

        public StartingComPointTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Runs the built program under mono with its temporary folder set to the test's folder.
        /// </summary>
        private int Run(string argument)
        {
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tordadex.StartingComPoint.exe");
            var start = new ProcessStartInfo("mono", "\"" + program + "\" \"" + argument + "\"") { UseShellExecute = false };
            // Mono takes the temporary path from TMPDIR, so the program writes its XML into this
            // test's folder, where the assertions read it.
            start.EnvironmentVariables["TMPDIR"] = folder;
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        private string MakeLink(string name, string target, string icon)
        {
            var link = (IWshShortcut)new WshShellClass().CreateShortcut(Path.Combine(folder, name));
            link.TargetPath = target;
            link.WorkingDirectory = folder;
            link.IconLocation = icon;
            link.Save();
            return link.FullName;
        }

        [Fact]
        public void TwoShortcutFilesGiveAListWithBothAndTheirTargets()
        {
            string a = MakeLink("a.lnk", @"C:\Program Files\App\app.exe", @"C:\Program Files\App\app.ico,2");
            string b = MakeLink("b.lnk", "/opt/tool/tool", "/opt/tool/tool.ico");

            // Both shortcut paths travel in one argument, separated by a semicolon.
            Assert.Equal(0, Run(a + ";" + b));

            var shortcuts = XDocument.Load(Path.Combine(folder, "Tordadex.StartingComPoint.xml")).Root.Elements("Shortcut").ToList();
            // The list is expected to keep the order the paths were given in.
            Assert.Equal(new[] { a, b }, shortcuts.Select(s => (string)s.Element("FileName")));
            Assert.Equal(new[] { @"C:\Program Files\App\app.exe", "/opt/tool/tool" }, shortcuts.Select(s => (string)s.Element("Target")));
            Assert.Equal(new[] { @"C:\Program Files\App\app.ico", "/opt/tool/tool.ico" }, shortcuts.Select(s => (string)s.Element("IconFile")));
            // The icon location is split at the comma: "app.ico,2" gives file app.ico with index
            // 2, and a location without a comma gives index 0.
            Assert.Equal(new[] { 2, 0 }, shortcuts.Select(s => (int)s.Element("IconIndex")));
            Assert.Equal(folder, (string)shortcuts[0].Element("WorkingDirectory"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("missing.lnk")]
        public void AnEmptyArgumentOrAMissingFileExitsWithCode1(string argument)
        {
            Assert.Equal(1, Run(argument));
        }
    }
}
