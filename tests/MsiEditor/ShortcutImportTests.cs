using System;
using System.IO;
using System.Linq;
using IWshRuntimeLibrary;
using Tordadex.MsiEditor;
using Xunit;
using ShortcutImport = Tordadex.MsiEditor.ImportShortcut.ImportShortcut;

namespace Tests.MsiEditor
{
    public class ShortcutImportTests
    {
        [Fact]
        public void ALnkListFrom006AndAUrlFileBecomeShortcutAndIniFileRowsAndUndoRemovesThem()
        {
            var folder = Path.GetDirectoryName(EditorPackage.Create());
            var icon = Path.Combine(folder, "app.ico");
            File.WriteAllBytes(icon, new byte[] { 0, 0, 1, 0 });
            // Uses the Windows Script Host COM object to write a real .lnk file.
            var link = (IWshShortcut)new WshShellClass().CreateShortcut(Path.Combine(folder, "My App.lnk"));
            link.TargetPath = @"C:\Program Files\App\app.exe";
            // The ",2" suffix becomes IconIndex 2, and the file becomes the Icon row.
            link.IconLocation = icon + ",2";
            link.Save();
            using (var stream = File.OpenWrite(link.FullName))
            {
                // 0x40 is the link header's hotkey field: 'K' (0x4B) as the low byte and 6 as the
                // high byte read back as 0x064B.
                stream.Position = 0x40;
                stream.Write(new byte[] { (byte)'K', 6 }, 0, 2);
            }

            var url = Path.Combine(folder, "Site.url");
            File.WriteAllText(url, "[InternetShortcut]\r\nURL=https://example.com/\r\n");

            // Opens the package that EditorPackage.Create wrote into this folder.
            using (var msi = new Msi(Path.Combine(folder, "editor.msi")))
            {
                var import = new ShortcutImport(msi);
                Assert.True(import.CreateNames(new[] { link.FullName, url }));
                Assert.Equal(2, import.ShortcutsCount);

                var shortcut = msi.Tables["Shortcut"].Rows.Single();
                // The space in the file name becomes an underscore in the key.
                Assert.Equal("My_App", shortcut["Shortcut"]);
                Assert.Equal("ProgramMenuFolder", shortcut["Directory_"]);
                Assert.Equal(@"C:\Program Files\App\app.exe", shortcut["Target"]);
                Assert.Equal((short)0x64B, shortcut["Hotkey"]);
                Assert.Equal("app.ico", shortcut["Icon_"]);
                Assert.Equal((short)2, shortcut["IconIndex"]);
                Assert.NotNull(msi.Tables["Icon"].Rows.GetByKeys("app.ico"));
                // The .url file becomes an IniFile row holding its URL, not a Shortcut row.
                var iniFile = msi.Tables["IniFile"].Rows.Single();
                Assert.Equal("https://example.com/", iniFile["Value"]);
                Assert.Equal("Site.url", iniFile["FileName"]);
                foreach (var component in new[] { shortcut["Component_"], iniFile["Component_"] })
                {
                    // Each new component's key path is a Registry row of that component, and the
                    // component joins feature Main.
                    var keyPath = msi.Tables["Component"].Rows.GetByKeys(component)["KeyPath"];
                    Assert.Equal(component, msi.Tables["Registry"].Rows.GetByKeys(keyPath)["Component_"]);
                    Assert.NotNull(msi.Tables["FeatureComponents"].Rows.GetByKeys("Main", component));
                }

                msi.UndoRedoHistory.UndoHistory();
                // Undo removes the Shortcut table the import added and every new component.
                Assert.Null(msi.Tables["Shortcut"]);
                Assert.Equal("Core", msi.Tables["Component"].Rows.Single()["Component"]);
            }
        }
    }
}
