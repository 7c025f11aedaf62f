using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests.MsmApply
{
    public class ProgramTests
    {
        /// <summary>
        /// Console.Out is swapped for a writer and restored in finally, so a throwing Main still
        /// leaves the console as it was.
        /// </summary>
        private static int Run(out string output, params string[] args)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                return global::MsmApply.Program.Main(args);
            }
            finally
            {
                Console.SetOut(previous);
                output = writer.ToString();
            }
        }

        private static string Xml(string text)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        // No XML here sets extractpath or feature: the program keeps them in static fields.
        [Fact]
        public void IncompleteXmlAndUnknownModeGiveTheirExitCodes()
        {
            string output;
            // One module list lacks extractpath and feature, and the other list has no modules at
            // all.
            var withModule = Xml("<list><msms><msm>a.msm</msm></msms></list>");
            var withoutModules = Xml("<list/>");

            // Incomplete XML gives exit code 3, with a message for each mode.
            Assert.Equal(3, Run(out output, "-extract", withModule));
            Assert.Equal("Extract path is missing in XML", output.Trim());

            // The upper-case mode still reaches the XML check instead of failing as a wrong
            // argument.
            Assert.Equal(3, Run(out output, "-SOURCE", withoutModules));
            Assert.Equal("Wrong XML file format", output.Trim());

            Assert.Equal(3, Run(out output, "-apply", withModule));
            Assert.Equal("Feature name is missing in XML file", output.Trim());

            // An unknown mode gives exit code 1 and no usage text.
            Assert.Equal(1, Run(out output, "-merge", withModule));
            Assert.Equal("Wrong Arguments", output.Trim());
        }

        // The usage text waits for a key, so it runs in its own process with stdin closed.
        [Fact]
        public void ModeWithoutXmlPathPrintsTheUsage()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MsmApply.exe");
            // The program runs under mono in its own process.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" -apply")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                // Closing stdin lets the wait for a key return at once.
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // A mode without an XML path gives exit code 2 and the usage text.
                Assert.Equal(2, process.ExitCode);
                Assert.StartsWith("Wrong Arguments", output);
                Assert.Contains("-extract <path_to_xml_msm_list>", output);
            }
        }
    }
}
