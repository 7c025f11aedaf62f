using System.IO;
using System.Linq;
using Tordadex.MsiEditor.Wpf.Configuration;
using Xunit;

namespace Tests.MsiEditor
{
    public class ShellTests
    {
        [Fact]
        public void SettingsSavedByTheOptionsAreReadAtTheNextStart()
        {
            string path = GeneralConfig.SettingsFilePath;
            string before = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                // A setting the user wrote by hand stays through a save.
                Directory.CreateDirectory(GeneralConfig.UserFolder);
                // An unknown language falls back to English. A setting absent from the file keeps
                // its default.
                File.WriteAllText(path, "<Settings><Setting Name=\"EnableHighlighting\" Value=\"False\"/><Setting Name=\"Language\" Value=\"Klingon\"/></Settings>");
                GeneralConfig.Load();
                Assert.Equal(LanguageType.English, GeneralConfig.Language);
                Assert.False(GeneralConfig.EnableHighlighting);
                Assert.True(GeneralConfig.IsProcessLinkedRows);

                GeneralConfig.Language = LanguageType.German;
                GeneralConfig.IsAutoSaveHistory = true;
                GeneralConfig.SerialKey = "ABC";
                GeneralConfig.Save();
                // Reset in memory first, so the assertions below prove the values came from the
                // file.
                GeneralConfig.Language = LanguageType.English;
                GeneralConfig.Load();

                Assert.Equal(LanguageType.German, GeneralConfig.Language);
                Assert.True(GeneralConfig.IsAutoSaveHistory);
                Assert.Equal("ABC", GeneralConfig.SerialKey);
                Assert.False(GeneralConfig.EnableHighlighting);
            }
            finally
            {
                // Puts the user's own settings file back, or removes the test's file, then reloads
                // so later tests start from it.
                if (before == null)
                    File.Delete(path);
                else
                    File.WriteAllText(path, before);
                GeneralConfig.Load();
            }
        }

        [Fact]
        public void RecentFilesKeepTenNewestFirstWithTheirTransforms()
        {
            // A fresh random folder keeps this list apart from the user's recent files.
            string list = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "RecentFiles.xml");
            var manager = new RecentFilesManager(list);
            // Eleven entries against a cap of ten, so package0 drops out.
            for (int i = 0; i < 11; i++)
                manager.SaveRecentFile("/p/package" + i + ".msi");
            // Paths match case-insensitively. This moves package5 to the front and keeps its first
            // spelling.
            manager.SaveRecentFile("/P/PACKAGE5.MSI");
            manager.SaveRecentFileMst("/p/package5.msi", "/p/change.mst");
            // Removal leaves nine entries, newest first: 5, 9, 8 and so on.
            manager.RemoveRecentFile("/p/package10.msi");

            var reread = new RecentFilesManager(list);
            Assert.Equal(new[] { "/p/package5.msi", "/p/package9.msi", "/p/package8.msi" }, reread.RecentFiles.Take(3).Select(f => f.FilePath));
            Assert.Equal(9, reread.RecentFiles.Count);
            Assert.DoesNotContain(reread.RecentFiles, f => f.FilePath == "/p/package0.msi");
            var reopened = reread.GetByMenuName("/p/package5.msi");
            Assert.Equal("/p/change.mst", reopened.FileTransform);
            Assert.Equal(1, reopened.ExecutionCalculator);
        }
    }
}
