using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.FileOperations;
using Tordadex.MsiEditor.FileOperations.Shortcuts;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using Tordadex.MsiEditor.Wpf.Views;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles
{
    /// <summary>
    /// Wizard step that gathers the files to import into the context: files, or a folder with
    /// its subfolders (each a new directory), into the target folder, which is the destination or
    /// a new folder below it. A parsable INI file also goes to the INI files and a shortcut
    /// (.lnk) to the shortcuts instead of being added as a file.
    /// </summary>
    public class SelectFilesStep : WizardStepViewModelBase
    {
        private readonly ImportFilesWizardContext context;
        private DirectoryInfoContainer targetFolder;
        private Command addFilesCommand;
        private Command addFolderCommand;
        private Command newFolderCommand;
        private Command removeFileCommand;

        public SelectFilesStep(ImportFilesWizardContext context)
        {
            this.context = context;
        }

        public override string DisplayName
        {
            get { return "Files"; }
        }

        public override string StepHeader
        {
            get { return "Choose the files to import"; }
        }

        public override bool IsValid
        {
            get { return context.CanImportFiles; }
        }

        public ObservableCollection<FileInfoContainer> Files
        {
            // A new copy on each read, so raising "Files" makes the view show the current list.
            get { return new ObservableCollection<FileInfoContainer>(context.Files); }
        }

        public FileInfoContainer SelectedFile { get; set; }

        /// <summary>
        /// The destination and the new folders of the import.
        /// </summary>
        public List<DirectoryInfoContainer> Folders
        {
            get
            {
                var root = Root;
                // The destination comes first, then the other folders. The list is empty while no
                // destination is chosen.
                return root == null ? new List<DirectoryInfoContainer>() : new[] { root }.Concat(context.DirectoriesManager.Where(folder => folder != root)).ToList();
            }
        }

        public DirectoryInfoContainer TargetFolder
        {
            get
            {
                // Falls back to the destination when no folder is chosen or the chosen one is no
                // longer among the import's folders.
                return targetFolder != null && context.DirectoriesManager.Contains(targetFolder) ? targetFolder : Root;
            }

            set
            {
                targetFolder = value;
                OnPropertyChanged("TargetFolder");
            }
        }

        public Command AddFilesCommand
        {
            get { return addFilesCommand ?? (addFilesCommand = new Command(o => AddFiles(), o => TargetFolder != null)); }
        }

        public Command AddFolderCommand
        {
            get { return addFolderCommand ?? (addFolderCommand = new Command(o => AddFolder(), o => TargetFolder != null)); }
        }

        public Command NewFolderCommand
        {
            get { return newFolderCommand ?? (newFolderCommand = new Command(o => NewFolder(), o => TargetFolder != null)); }
        }

        public Command RemoveFileCommand
        {
            get { return removeFileCommand ?? (removeFileCommand = new Command(o => RemoveFile(), o => SelectedFile != null)); }
        }

        /// <summary>
        /// The destination directory, kept among the import's directories once made.
        /// </summary>
        private DirectoryInfoContainer Root
        {
            get
            {
                // With no destination chosen this is null, which disables adding files and
                // folders.
                if (string.IsNullOrEmpty(context.Directory))
                {
                    return null;
                }

                var root = context.GetCurrentFolderObject();
                // The destination is added once, so Folders lists it and new folders can go below
                // it.
                if (root != null && !context.DirectoriesManager.Contains(root))
                {
                    context.DirectoriesManager.Add(root);
                }

                return root;
            }
        }

        private void AddFiles()
        {
            var dialog = new OpenFileDialog { Multiselect = true };
            if (dialog.ShowDialog(GeneralConfig.MainWindow) == true)
            {
                Add(dialog.FileNames, TargetFolder);
            }
        }

        private void AddFolder()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    AddFolder(dialog.SelectedPath, TargetFolder);
                }
            }
        }

        private void AddFolder(string path, DirectoryInfoContainer parent)
        {
            // The chosen folder becomes a new directory under the parent, named after the folder
            // itself.
            var folder = NewDirectory(Path.GetFileName(path), parent);
            // GetFiles reads only this folder. Subfolders are handled by the recursion below, each
            // under its parent's new directory.
            Add(Directory.GetFiles(path), folder);
            foreach (var subfolder in Directory.GetDirectories(path))
            {
                AddFolder(subfolder, folder);
            }
        }

        private void NewFolder()
        {
            var model = new NewCustomFolderViewModel(TargetFolder.Name);
            var window = new NewCustomFolderWindow { Owner = GeneralConfig.MainWindow, DataContext = model };
            window.ShowDialog();
            if (window.DialogResult == true)
            {
                // The name is trimmed, and the new folder becomes the target, so the next files go
                // into it.
                TargetFolder = NewDirectory(model.CurrentFolderName.Trim(), TargetFolder);
            }
        }

        private DirectoryInfoContainer NewDirectory(string name, DirectoryInfoContainer parent)
        {
            // The new folder hangs under the parent's key. Its target path is the parent's path
            // plus its name, e.g. "bin" and "x86" give "bin\x86", or just "x86" when the parent
            // has no path.
            var folder = new DirectoryInfoContainer(name, parent.KeyName, context.CurrentMsi, true, context.DirectoriesManager)
                {
                    RelativeTargetPath = Path.Combine(parent.RelativeTargetPath ?? string.Empty, name)
                };
            context.DirectoriesManager.Add(folder);
            context.Directories = null;
            // The folder list is raised again so the new folder shows in it.
            OnPropertyChanged("Folders");
            return folder;
        }

        private void Add(IEnumerable<string> paths, DirectoryInfoContainer folder)
        {
            var files = context.MakeFileInfoContainers(paths, folder);
            foreach (var file in files)
            {
                // With a default component, every added file goes into it.
                if (context.IsDefaultComponent)
                {
                    file.ComponentName = context.DefaultComponentName;
                    file.UpdateComponents();
                }

                // A parsable INI file is added both as an INI entry and as a file; it is not
                // ignored.
                if (file.CanBeParsedAsIni)
                {
                    context.IniManager.Add(new IniFile(file.SourcePath, file.DirectoryKey));
                }
                else if (string.Equals(Path.GetExtension(file.Name), ".lnk", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        context.LinkManager.Add(new ShellLink(file.SourcePath, file.DirectoryKey));
                        // Marked ignored only once the shortcut was read, so it is not imported as
                        // a file but stays listed for removal. If reading fails, it stays a plain
                        // file.
                        file.IsIgnored = true;
                    }
                    catch (Exception exception)
                    {
                        Logger.Log(LogLevel.Warning, exception, "The shortcut '" + file.SourcePath + "' cannot be read; it is added as a file.");
                    }
                }
            }

            // Every file, ignored shortcuts included, goes into the list.
            context.Files.AddRange(files);
            // Applies the current INI treatment again so the new INI files follow it.
            context.UpdateIniTreatment(context.IniTreatement);
            Changed();
        }

        private void RemoveFile()
        {
            context.Files.Remove(SelectedFile);
            if (SelectedFile.Component != null)
            {
                // The file also leaves its component.
                SelectedFile.Component.Files.Remove(SelectedFile);
            }

            // INI and shortcut entries are found by the file's source path.
            context.IniManager.RemoveAll(iniFile => iniFile.FullPath == SelectedFile.SourcePath);
            context.LinkManager.RemoveAll(link => link.LinkPath == SelectedFile.SourcePath);
            Changed();
        }

        private void Changed()
        {
            OnPropertyChanged("Files");
            // IsValid depends on the files, so the wizard refreshes Next and Finish.
            OnUpdateWizardParams();
        }
    }
}
