using System;
using System.IO;
using Tordadex.Common.Logging;
using Xunit;

namespace Tests.Logging
{
    public class LoggerTests
    {
        [Fact]
        public void LogWritesTheMessageIntoTheLogFileUnderPathToLog()
        {
            var marker = Guid.NewGuid().ToString("N");

            Logger.Log(LogLevel.Warning, "plug-in {0} refused", marker);
            Logger.Log(LogLevel.Error, new InvalidOperationException("boom " + marker), "failed");

            // Shutting down log4net flushes and closes the appenders, so the whole file can be
            // read.
            log4net.LogManager.Shutdown();
            var text = File.ReadAllText(Path.Combine(LogConfig.PathToLog, "MsiEditor.log"));
            // WARN is padded to the width of ERROR.
            Assert.Contains("WARN  plug-in " + marker + " refused", text);
            Assert.Contains("ERROR failed", text);
            Assert.Contains("boom " + marker, text);
        }
    }
}
