using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests.MsiLayer
{
    /// <summary>
    /// A small .msi made by msitools' msibuild in a new temporary folder.
    /// </summary>
    static class TestPackage
    {
        /// <summary>
        /// Other tests rely on these rows. Media holds DiskId 1, the Directory rows come in this
        /// order, the only InstallExecuteSequence row has no Sequence, and Binary starts empty.
        /// </summary>
        static readonly string[] Sql =
        {
            "CREATE TABLE `Property` (`Property` CHAR(72) NOT NULL, `Value` LONGCHAR NOT NULL LOCALIZABLE PRIMARY KEY `Property`)",
            "INSERT INTO `Property` (`Property`, `Value`) VALUES ('ProductName', 'Demo')",
            "INSERT INTO `Property` (`Property`, `Value`) VALUES ('Manufacturer', 'Tordadex')",
            "CREATE TABLE `Media` (`DiskId` SHORT NOT NULL, `LastSequence` SHORT NOT NULL, `DiskPrompt` CHAR(64) LOCALIZABLE, `Cabinet` CHAR(255), `VolumeLabel` CHAR(32), `Source` CHAR(72) PRIMARY KEY `DiskId`)",
            "INSERT INTO `Media` (`DiskId`, `LastSequence`, `Cabinet`) VALUES (1, 2, 'a.cab')",
            "CREATE TABLE `Directory` (`Directory` CHAR(72) NOT NULL, `Directory_Parent` CHAR(72), `DefaultDir` CHAR(255) NOT NULL LOCALIZABLE PRIMARY KEY `Directory`)",
            "INSERT INTO `Directory` (`Directory`, `DefaultDir`) VALUES ('TARGETDIR', 'SourceDir')",
            "INSERT INTO `Directory` (`Directory`, `Directory_Parent`, `DefaultDir`) VALUES ('INSTALLDIR', 'TARGETDIR', 'App')",
            "CREATE TABLE `InstallExecuteSequence` (`Action` CHAR(72) NOT NULL, `Condition` CHAR(255), `Sequence` SHORT PRIMARY KEY `Action`)",
            "INSERT INTO `InstallExecuteSequence` (`Action`) VALUES ('CostInitialize')",
            "CREATE TABLE `Binary` (`Name` CHAR(72) NOT NULL, `Data` OBJECT NOT NULL PRIMARY KEY `Name`)",
        };

        public static string Create()
        {
            // Each call gets its own random folder, so files written beside the package never meet
            // those of another test.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, "test.msi");
            // Each statement becomes a -q option of msibuild, with its backquotes escaped by a
            // backslash.
            Run("msibuild", "\"" + path + "\"" + string.Concat(Sql.Select(q => " -q \"" + q.Replace("`", "\\`") + "\"")));
            return path;
        }

        public static string Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                // Standard output is read to the end before waiting, so a full pipe cannot block
                // the child before it exits.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A non-zero exit throws. Standard error is not captured.
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(program + " " + arguments + " failed");
                }
                return output;
            }
        }
    }
}
