using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using BusinessLayer.Snapshots;
using BusinessLayer.Snapshots.Snapshots;
using IWshRuntimeLibrary;
using Tordadex.Sft.DiffSettings;
using Xunit;
using File = System.IO.File;

namespace Tests.Snapshots
{
    /// <summary>
    /// IniFileParser keeps its parse state in static fields: its users run alone.
    /// </summary>
    [CollectionDefinition("IniFileParser", DisableParallelization = true)]
    public class IniFileParserCollection
    {
    }

    /// <summary>
    /// The ini compare runs IniFileParser, so these tests join its non-parallel collection.
    /// </summary>
    [Collection("IniFileParser")]
    public class SnapshotCompareTests : INotifySnapshotProcess
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// Compare waits on this until the facade reports a diff, a cancel or an error.
        /// </summary>
        private readonly ManualResetEventSlim ended = new ManualResetEventSlim();
        private string diffPath;
        private Exception error;

        private SnapshotFile Write(string name, string text)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return new SnapshotFile { Path = path, Size = text.Length, Modified = 1 };
        }

        /// <summary>
        /// Saves the two snapshots where the wizard keeps them and compares them through the facade.
        /// </summary>
        private DiffFile Compare(SnapshotData before, SnapshotData after, ExclusionList exclusions)
        {
            // The facade reads snapshot1.xml and snapshot2.xml from the folder it is given.
            before.Save(Path.Combine(folder, "snapshot1.xml"));
            after.Save(Path.Combine(folder, "snapshot2.xml"));
            var facade = new SnapshotFacade(this);
            facade.SetExclusionList(exclusions);
            facade.CompareSnapshots(folder, Path.Combine(folder, "diffFile.xml"));
            // The 10-second limit makes a compare that never reports fail instead of hang.
            Assert.True(ended.Wait(10000));
            Assert.Null(error);
            // The diff is read from the path the facade reported.
            using (var reader = new StreamReader(diffPath))
            {
                return (DiffFile)new XmlSerializer(typeof(DiffFile)).Deserialize(reader);
            }
        }

        private static Dir Find(Dir dir, string path)
        {
            // Path parts are split on '/', and each part must match exactly one subfolder.
            foreach (var name in path.Split('/'))
            {
                dir = dir.Dirs.Single(d => d.Path == name);
            }
            return dir;
        }

        [Fact]
        public void ComparesTwoSnapshotsIntoTheDiffTheGeneratorOpens()
        {
            Directory.CreateDirectory(Path.Combine(folder, "App"));
            // The filter file has a ';' comment line, a folder and a registry key. The Logs folder
            // and the Noise key must not reach the diff.
            var filter = Write("Filter.txt", "; noise\r\n" + Path.Combine(folder, "Logs") + "\r\nHKEY_CURRENT_USER\\Software\\Noise\r\n");
            // The shortcut is written through Windows Script Host, so this test needs Windows.
            var link = (IWshShortcut)new WshShellClass().CreateShortcut(Path.Combine(folder, "App", "App.lnk"));
            link.TargetPath = Path.Combine(folder, "App", "app.exe");
            // The quoted part becomes one argument. That gives "-start" at Pos 1 with Quotes 0 and
            // "fast mode" at Pos 2 with Quotes 1.
            link.Arguments = "-start \"fast mode\"";
            link.Save();
            var before = new SnapshotData();
            var after = new SnapshotData();
            before.Dirs.Add(folder);
            after.Dirs.AddRange(new[] { folder, Path.Combine(folder, "App"), Path.Combine(folder, "Logs") });
            // kept.dll has the same size and time in both snapshots, so it stays out of the diff.
            // changed.dll differs in both.
            before.Files.Add(new SnapshotFile { Path = Path.Combine(folder, "kept.dll"), Size = 5, Modified = 1 });
            before.Files.Add(new SnapshotFile { Path = Path.Combine(folder, "changed.dll"), Size = 5, Modified = 1 });
            after.Files.Add(new SnapshotFile { Path = Path.Combine(folder, "kept.dll"), Size = 5, Modified = 1 });
            after.Files.Add(new SnapshotFile { Path = Path.Combine(folder, "changed.dll"), Size = 6, Modified = 2 });
            after.Files.Add(new SnapshotFile { Path = Path.Combine(folder, "App", "app.exe"), Size = 9, Modified = 2 });
            after.Files.Add(new SnapshotFile { Path = link.FullName, Size = 9, Modified = 2 });
            after.Files.Add(new SnapshotFile { Path = Path.Combine(folder, "Logs", "run.log"), Size = 9, Modified = 2 });
            var software = @"HKEY_LOCAL_MACHINE\SOFTWARE";
            before.Keys.AddRange(new[] { software, software + @"\Old", @"HKEY_CURRENT_USER\Software\Noise" });
            after.Keys.AddRange(new[] { software, software + @"\Vendor", @"HKEY_CURRENT_USER\Software\Noise" });
            before.Values.Add(new SnapshotValue { Key = software, Name = "Gone", Type = 4, Data = "1" });
            after.Values.Add(new SnapshotValue { Key = software + @"\Vendor", Name = "Path", Type = 1, Data = @"C:\App" });
            after.Values.Add(new SnapshotValue { Key = @"HKEY_CURRENT_USER\Software\Noise", Name = "Seed", Type = 4, Data = "7" });
            before.Services.Add(new SnapshotService { Name = "Old" });
            after.Services.Add(new SnapshotService { Name = "Old" });
            after.Services.Add(new SnapshotService { Name = "AppSvc", DisplayName = "App service", StartMode = "Auto" });
            var exclusions = new ExclusionList();
            exclusions.AddFile(filter.Path);

            var diff = Compare(before, after, exclusions);

            var root = diff.LocalDrivers.Dirs.Single();
            var top = Find(root, folder.Substring(root.Path.Length));
            // Si is 1 for deleted, 2 for added and 3 for changed, as the file, key and value rows
            // show.
            Assert.Equal(3, top.Si);
            Assert.Equal(new[] { "changed.dll|3" }, top.Files.Select(f => f.Name + "|" + f.Si));
            Assert.Equal(new[] { "App" }, top.Dirs.Select(d => d.Path));
            var app = Find(top, "App");
            Assert.Equal(2, app.Si);
            Assert.Equal(new[] { "app.exe", "App.lnk" }, app.Files.Select(f => f.Name));
            Assert.Equal(link.TargetPath, app.Files[1].shortcut.Target);
            // IconPath is the target followed by ",0".
            Assert.Equal(link.TargetPath + ",0", app.Files[1].shortcut.IconPath);
            Assert.Equal(new[] { "1|0|-start", "2|1|fast mode" }, app.Files[1].shortcut.ArgList.Select(a => a.Pos + "|" + a.Quotes + "|" + a.Value));

            var machine = diff.Registry.Keys.Single();
            Assert.Equal("HKEY_LOCAL_MACHINE", machine.Path);
            var softwareKey = machine.Keys.Single();
            // Added keys are listed before deleted ones.
            Assert.Equal(new[] { "Vendor|2", "Old|1" }, softwareKey.Keys.Select(k => k.Path + "|" + k.Si));
            Assert.Equal(new[] { "Gone|1|1" }, softwareKey.Values.Select(v => v.Name + "|" + v.Si + "|" + v.Value));
            var value = softwareKey.Keys[0].Values.Single();
            Assert.Equal(new object[] { "Path", (byte)1, (byte)2, @"C:\App" }, new object[] { value.Name, value.Type, value.Si, value.Value });

            // Old is in both snapshots, so only the new service AppSvc appears, marked as
            // included.
            Assert.Equal(new[] { "AppSvc|App service|Auto|True" }, diff.Services.Service.Select(s => s.Name + "|" + s.DisplayName + "|" + s.StartMode + "|" + s.Incl));
            // The saved snapshots are deleted once the compare ends.
            Assert.False(File.Exists(Path.Combine(folder, "snapshot1.xml")));
        }

        [Fact]
        public void ChangedIniFileIsKeptOnlyWhenItsKeysChanged()
        {
            // txt_files holds the ini copies named by each before-file's Copy. It is removed after
            // the compare.
            Directory.CreateDirectory(Path.Combine(folder, "txt_files"));
            File.WriteAllText(Path.Combine(folder, "txt_files", "0.ini"), "[Main]\r\nName=Old\r\n");
            File.WriteAllText(Path.Combine(folder, "txt_files", "1.ini"), "[Main]\r\nName=Same\r\n");
            var changed = Write("changed.ini", "[Main]\r\nName=New\r\n");
            // The before records carry no size or time, so both files look changed. Only the ini
            // compare drops same.ini, whose keys match.
            var same = Write("same.ini", "[Main]\r\n; a comment\r\nName=Same\r\n");
            var before = new SnapshotData();
            before.Files.Add(new SnapshotFile { Path = changed.Path, Copy = "0.ini" });
            before.Files.Add(new SnapshotFile { Path = same.Path, Copy = "1.ini" });
            var after = new SnapshotData();
            after.Files.AddRange(new[] { changed, same });

            var diff = Compare(before, after, null);

            var files = diff.LocalDrivers.Dirs.Single().Dirs.SelectMany(AllFiles).ToList();
            Assert.Equal(new[] { "changed.ini" }, files.Select(f => f.Name));
            // The key changes are read from the raw XML, under the inifile whose path is the
            // changed file.
            var values = System.Xml.Linq.XDocument.Load(diffPath).Root.Element("inifiles").Elements("inifile")
                .Single(e => (string)e.Attribute("path") == changed.Path).Elements("values").Single();
            Assert.Equal(new[] { "Main", "Name", "Old", "New", "changed" },
                         new[] { "section", "key", "oldValue", "newValue", "action" }.Select(a => (string)values.Attribute(a)));
            Assert.False(Directory.Exists(Path.Combine(folder, "txt_files")));
        }

        private static System.Collections.Generic.IEnumerable<Tordadex.Sft.DiffSettings.File> AllFiles(Dir dir)
        {
            return dir.Files.Concat(dir.Dirs.SelectMany(AllFiles));
        }

        void INotifySnapshotProcess.SnapshotStarted(int snapshotId) { }
        void INotifySnapshotProcess.SnapshotStarted(int snapshotId, BackgroundWorker snapshotWorker) { }
        void INotifySnapshotProcess.SnapshotCreated(int snapshotId) { }
        void INotifySnapshotProcess.CompareStarted() { }
        void INotifySnapshotProcess.CompareStarted(BackgroundWorker compareWorker) { }
        void INotifySnapshotProcess.CmeCreated() { }
        /// <summary>
        /// All three end callbacks set ended, so the wait in Compare returns on each. After a
        /// cancel or an error, diffPath stays null.
        /// </summary>
        void INotifySnapshotProcess.DiffFileCreated(string diffFilePath) { diffPath = diffFilePath; ended.Set(); }
        void INotifySnapshotProcess.ProcessCanceled() { ended.Set(); }
        void INotifySnapshotProcess.ProcessError(Exception exception) { error = exception; ended.Set(); }
    }
}
