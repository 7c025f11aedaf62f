using System;
using System.IO;
using Docu_Generator.Common;
using Docu_Generator.Common.Configuration;
using Docu_Generator.ViewModel;
using Xunit;

namespace Tests.Docu
{
    /// <summary>
    /// The user's settings and lists, in a folder of the test's own (Mono takes the application data
    /// folder from XDG_CONFIG_HOME).
    /// </summary>
    [Collection("Docu")]
    public class SettingsTests
    {
        public SettingsTests()
        {
            // A folder of this process's own, so a run does not share saved settings with another.
            var folder = Path.Combine(Path.GetTempPath(), "DocuGeneratorTests" + System.Diagnostics.Process.GetCurrentProcess().Id);
            // DataFolder is checked after the variable is set, so the removed folder is the test's
            // own and each test starts with nothing saved.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            if (Directory.Exists(StorageManager.DataFolder))
            {
                Directory.Delete(StorageManager.DataFolder, true);
            }
        }

        [Fact]
        public void SavedSettingsAreReadBackAndTheOthersKeepTheirDefaults()
        {
            GeneralConfiguration.Load();
            GeneralConfiguration.HotKeysBkStartRecord = "Ctrl + Shift";
            GeneralConfiguration.IsRecordFirstStart = false;
            GeneralConfiguration.Save();
            // Changed after saving, so the Load below must bring back the saved value.
            GeneralConfiguration.HotKeysBkStartRecord = "Alt";

            GeneralConfiguration.Load();

            Assert.Equal("Ctrl + Shift", GeneralConfiguration.HotKeysBkStartRecord);
            Assert.False(GeneralConfiguration.IsRecordFirstStart);
            // Never saved, so it keeps its default.
            Assert.Equal("F9", GeneralConfiguration.HotKeysEkStartRecord);
            Assert.True(GeneralConfiguration.IsShowMousePosition);
        }

        [Fact]
        public void TheNoneKeyIsOnOnlyWhileItIsTheSavedChoice()
        {
            GeneralConfiguration.Load();
            var dialog = new HotKeysConfigurationViewModel();
            dialog.FreeBegin = dialog.NoneKeyText;
            // Cancel keeps the choice out of the configuration.
            dialog.CancelCommand.Execute(null);
            Assert.False(GeneralConfiguration.IsNoneKeySnapshotOn);

            dialog.SaveCommand.Execute(null);
            Assert.True(GeneralConfiguration.IsNoneKeySnapshotOn);

            dialog.FreeBegin = "Shift";
            dialog.SaveCommand.Execute(null);
            // Reloaded to check that choosing another key turned the none key off in the saved
            // settings.
            GeneralConfiguration.Load();
            Assert.False(GeneralConfiguration.IsNoneKeySnapshotOn);
            Assert.Equal("Shift", GeneralConfiguration.HotKeysMakeFreeSnapshot);
        }

        [Fact]
        public void RecentFilesKeepTheTenLastOpenedNewestFirstAndOnce()
        {
            for (int i = 0; i < 12; i++)
            {
                RecentFilesManager.Add("scenario" + i + ".dscn");
            }

            // The same name in other case moves to the front and replaces the older entry, so
            // names compare without regard to case.
            RecentFilesManager.Add("SCENARIO5.dscn");

            var files = RecentFilesManager.GetRecentFiles();
            // 12 names plus a repeat leave the 10 newest, so scenario0 and scenario1 drop out.
            Assert.Equal(10, files.Count);
            Assert.Equal(new[] { "SCENARIO5.dscn", "scenario11.dscn", "scenario10.dscn" }, files.GetRange(0, 3));
            Assert.DoesNotContain("scenario5.dscn", files);
            Assert.DoesNotContain("scenario1.dscn", files);
        }
    }
}
