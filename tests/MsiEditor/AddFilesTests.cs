using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tordadex.MsiEditor;
using Tordadex.MsiEditor.FileOperations;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles;
using Xunit;

namespace Tests.MsiEditor
{
    public class AddFilesTests
    {
        [Fact]
        public void FilesOfAFolderGoIntoThePackageAsOneUndoableOperation()
        {
            // Two long names sharing their start test the ~1 and ~2 short names. There is also a
            // subfolder, and a file that gets a component of its own.
            var folder = Folder("a.txt", "Long File Name.txt", "Long File Name 2.txt", @"sub\b.dat", "core.dll");
            using (var msi = Package())
            {
                var import = new Import(msi);
                import.Add(import.Root, folder, "a.txt", "Long File Name.txt", "Long File Name 2.txt");
                import.Add(import.NewDirectory("sub"), Path.Combine(folder, "sub"), "b.dat");
                // core.dll gets its own component Core; the other files of TARGETDIR share the
                // component TARGETDIR.
                var core = import.Add(import.Root, folder, "core.dll").Single();
                core.ComponentName = "Core";
                core.UpdateComponents();
                // All three additions go into one operation, undone by a single step below.
                var operation = import.Run(new InfoContainer());

                // Rows come back in ordinal order, so expectations are listed in that order.
                Assert.Equal(new[] { "Core|TARGETDIR", "TARGETDIR|TARGETDIR", "sub|sub" }, Rows(msi, "Component", "Component", "Directory_"));
                Assert.Equal("a.txt", msi.Tables["Component"].Rows.GetByKeys("TARGETDIR")["KeyPath"]);
                Assert.Equal(new[] { "Main|Core", "Main|TARGETDIR", "Main|sub" }, Rows(msi, "FeatureComponents", "Feature_", "Component_"));
                // TARGETDIR is the root with an empty parent, and the new directory sub hangs
                // under it.
                Assert.Equal(new[] { "ProgramMenuFolder|TARGETDIR", "TARGETDIR|", "sub|TARGETDIR" }, Rows(msi, "Directory", "Directory", "Directory_Parent"));
                // Sequence follows the order of adding, 1 to 5. A long name goes into FileName as
                // short|long.
                Assert.Equal(
                    new[] { "Long_File_Name.txt|TARGETDIR|LONGFI~1.TXT|Long File Name.txt|2", "Long_File_Name_2.txt|TARGETDIR|LONGFI~2.TXT|Long File Name 2.txt|3", "a.txt|TARGETDIR|a.txt|1", "b.dat|sub|b.dat|4", "core.dll|Core|core.dll|5" },
                    Rows(msi, "File", "File", "Component_", "FileName", "Sequence"));
                // One disk covers all five files; without compression it has no cabinet.
                Assert.Equal(new[] { "1|5|" }, Rows(msi, "Media", "DiskId", "LastSequence", "Cabinet"));

                // Undo removes the File table and the directory sub. It keeps Core and its link to
                // Main, so these were added outside the operation.
                msi.UndoRedoHistory.UndoHistory();
                Assert.Null(msi.Tables["File"]);
                Assert.Equal(new[] { "ProgramMenuFolder|TARGETDIR", "TARGETDIR|" }, Rows(msi, "Directory", "Directory", "Directory_Parent"));
                Assert.Equal(new[] { "Core|TARGETDIR" }, Rows(msi, "Component", "Component", "Directory_"));
                Assert.Equal(new[] { "Main|Core" }, Rows(msi, "FeatureComponents", "Feature_", "Component_"));

                // Replaying up to and including the operation brings all five files back.
                msi.UndoRedoHistory.ReloadTill(operation);
                Assert.Equal(5, msi.Tables["File"].Rows.Count);
            }
        }

        [Fact]
        public void LaterFilesGoOnANewCabinetOrRaiseTheLastSequenceOfTheChosenDisk()
        {
            var folder = Folder("a.txt", "b.txt", "c.txt");
            using (var msi = Package())
            {
                // No compression, so a.txt goes on disk 1.
                new Import(msi).Run(new InfoContainer(), folder, "a.txt");
                // IsNewCabRequired opens disk 2 with the cabinet Data2.cab.
                var newCabinet = new Import(msi).Run(new InfoContainer { IsCompressed = true, IsNewCabRequired = true }, folder, "b.txt");
                // SelectedDiskId puts c.txt on disk 2. Its LastSequence rises from 2 to 3, and no
                // disk is added.
                new Import(msi).Run(new InfoContainer { IsCompressed = true, SelectedDiskId = "2" }, folder, "c.txt");

                Assert.Equal(new[] { "1|1|", "2|3|Data2.cab" }, Rows(msi, "Media", "DiskId", "LastSequence", "Cabinet"));
                Assert.Equal(new[] { "a.txt|1", "b.txt|2", "c.txt|3" }, Rows(msi, "File", "File", "Sequence"));
                // Replaying only up to the new cabinet shows disk 2 at LastSequence 2, before
                // c.txt.
                msi.UndoRedoHistory.ReloadTill(newCabinet);
                Assert.Equal(new[] { "1|1|", "2|2|Data2.cab" }, Rows(msi, "Media", "DiskId", "LastSequence", "Cabinet"));
            }
        }

        [Fact]
        public void ACompressedPackageWhoseDiskHasNoCabinetGetsANewCabinet()
        {
            // A Media table whose only disk has no cabinet.
            using (var msi = new Msi(EditorPackage.Create(
                "CREATE TABLE `Media` (`DiskId` SHORT NOT NULL, `LastSequence` LONG NOT NULL, `DiskPrompt` CHAR(64), `Cabinet` CHAR(255), `VolumeLabel` CHAR(32), `Source` CHAR(72) PRIMARY KEY `DiskId`)",
                "INSERT INTO `Media` (`DiskId`, `LastSequence`) VALUES (1, 1)")))
            {
                Tordadex.MsiEditor.Helpers.Helper.CheckAndCreateStandartFolders(msi);
                // Once the package is marked compressed, the context must choose a new cabinet,
                // and that choice must be one of the states it accepts.
                msi.SummaryInformation.Info.Compressed = true;
                var context = new Import(msi).Context;

                Assert.Equal(CompressionType.NewCabFile, context.Compression);
                Assert.Contains(context.SelectedCompression, context.AcceptedCompressionStates);
            }
        }

        [Fact]
        public void AnIniFileGoesToTheIniFileTableUnderItsOwnComponent()
        {
            var folder = Folder("app.ini", "notes.ini");
            // app.ini gets two sections, a comment and a blank line. notes.ini keeps its own path
            // as text, which does not parse as INI.
            File.WriteAllText(Path.Combine(folder, "app.ini"), "; settings\r\n[Main]\r\nPath = C:\\App\r\nMode=2\r\n\r\n[Extra]\r\nOn=1\r\n");
            using (var msi = Package())
            {
                var import = new Import(msi);
                var files = import.Add(import.Root, folder, "app.ini", "notes.ini");
                Assert.True(files[0].CanBeParsedAsIni);
                Assert.False(files[1].CanBeParsedAsIni);
                import.Context.IniManager.Add(new IniFile(files[0].SourcePath, "INSTALLDIR"));
                import.Context.UpdateIniTreatment(import.Context.IniTreatement);
                // Taken as INI, app.ini leaves the file list for the IniFile table; notes.ini
                // stays a file.
                Assert.True(files[0].IsIgnored);
                Assert.False(files[1].IsIgnored);
                import.Run(new InfoContainer { IniFiles = import.Context.IniManager });

                // Keys are named after the file and numbered from the second key on: Path is app,
                // Mode app1, On app2. Spaces around = are trimmed, and the comment and blank line
                // give no rows.
                Assert.Equal(new[] { "app1|app.ini|TARGETDIR|Main|Mode|2|IniFile", "app2|app.ini|TARGETDIR|Extra|On|1|IniFile", "app|app.ini|TARGETDIR|Main|Path|C:\\App|IniFile" },
                             Rows(msi, "IniFile", "IniFile", "FileName", "DirProperty", "Section", "Key", "Value", "Component_"));
                Assert.Equal(new[] { "notes.ini" }, Rows(msi, "File", "File"));
                Assert.Contains("Main|IniFile", Rows(msi, "FeatureComponents", "Feature_", "Component_"));
            }
        }

        /// <summary>
        /// The test package with the standard folders (TARGETDIR), and a history that starts after them.
        /// </summary>
        static Msi Package()
        {
            var msi = new Msi(EditorPackage.Create());
            Tordadex.MsiEditor.Helpers.Helper.CheckAndCreateStandartFolders(msi);
            // Cleared so the first undo in a test reverts only that test's operation.
            msi.UndoRedoHistory.ClearStack();
            return msi;
        }

        static string Folder(params string[] files)
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Names use \ for subfolders. It is turned into the platform's separator so the tests
            // also run where that is /.
            foreach (var file in files.Select(name => Path.Combine(folder, name.Replace('\\', Path.DirectorySeparatorChar))))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Each file holds its own path as text, so the contents differ.
                File.WriteAllText(file, file);
            }

            return folder;
        }

        static string[] Rows(Msi msi, string table, params string[] columns)
        {
            // Cells are joined by |, and rows are sorted ordinal so the order depends neither on
            // the table nor on the culture.
            return msi.Tables[table].Rows.Select(row => string.Join("|", columns.Select(column => row[column]))).OrderBy(text => text, System.StringComparer.Ordinal).ToArray();
        }

        /// <summary>
        /// An import into TARGETDIR for the feature Main as the wizard's steps make it through its
        /// context: the destination and new directories under it, the files of a directory; then
        /// the rows through BuildOperations and AddFilesOperation, as the wizard's finish does.
        /// </summary>
        class Import
        {
            public Import(Msi msi)
            {
                Context = new ImportFilesWizardContext(msi, "TARGETDIR", "Main", string.Empty);
                Root = Context.GetCurrentFolderObject();
                // The root is registered so new directories can be placed under it; Run leaves it
                // out of the directories to create.
                Context.DirectoriesManager.Add(Root);
            }

            public ImportFilesWizardContext Context { get; private set; }

            public DirectoryInfoContainer Root { get; private set; }

            public DirectoryInfoContainer NewDirectory(string name)
            {
                var directory = new DirectoryInfoContainer(name, Root.KeyName, Context.CurrentMsi, true, Context.DirectoriesManager);
                Context.DirectoriesManager.Add(directory);
                return directory;
            }

            public List<FileInfoContainer> Add(DirectoryInfoContainer directory, string folder, params string[] names)
            {
                var files = Context.MakeFileInfoContainers(names.Select(name => Path.Combine(folder, name)), directory);
                Context.Files.AddRange(files);
                return files;
            }

            public AddFilesOperation Run(InfoContainer info, string folder, params string[] names)
            {
                Add(Root, folder, names);
                return Run(info);
            }

            public AddFilesOperation Run(InfoContainer info)
            {
                // Each component is tied to the feature before the rows are built, which gives the
                // FeatureComponents rows.
                Context.ComponentInfoContainers.ForEach(component => component.Feature = Context.Feature);
                info.Components = Context.ComponentInfoContainers;
                info.Directories = Context.DirectoriesManager.Where(directory => directory != Root).ToList();
                // Ignored files, such as an INI file taken into the IniFile table, are left out.
                info.Files = Context.Files.Where(file => !file.IsIgnored && file.Component == null).ToList();
                info.Feature = Context.Feature;
                var operations = new BuildOperations(Context.CurrentMsi, info);
                var operation = new AddFilesOperation(operations.EditCellOperations, operations.AddTablesOperations, operations.NewRows, Context.CurrentMsi);
                // Recorded in the history before it is applied; the undo and ReloadTill checks
                // work on that history.
                Context.CurrentMsi.UndoRedoHistory.Do(operation);
                operation.Do();
                // Reset so a later import numbers its short names afresh.
                ShortNamesHelper.ResetShortFileNamesCounter();
                return operation;
            }
        }
    }
}
