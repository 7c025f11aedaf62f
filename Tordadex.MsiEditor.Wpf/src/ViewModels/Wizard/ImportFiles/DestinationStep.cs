/*
 * Runs the import wizard step where the user picks the folder that imported files go into, keeping
 * its state in the shared ImportFilesWizardContext. Setting Directory first records the old folder
 * name. It then moves files, subfolder containers and components from that old folder onto the
 * context's current folder object, and finally rebuilds every file's target path. When lookups
 * change, the directory list is rebuilt and a newly added directory is selected.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Tordadex.MsiEditor.FileOperations;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Lookup.LookupMaps;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles
{
    public class DestinationStep : WizardStepViewModelBase, IActivateable
    {
        readonly ImportFilesWizardContext context;
        bool isAlreadyActivated;
        Command newDirectoryCommand;
        string previousDirectory;

        public DestinationStep(ImportFilesWizardContext context)
        {
            this.context = context;

            // The old list is kept as a snapshot before the context list is cleared and the change
            // is raised. If the context list is not null afterward, the first directory text
            // missing from the snapshot becomes the selection. If there is no such text,
            // FirstOrDefault gives null and the Directory setter ignores it.
            context.CurrentMsi.LookupMaps.LookupsUpdated += (sender, args) =>
            {
                var buff = context.Directories;
                context.Directories = null;
                OnPropertyChanged("Directories");

                if (context.Directories != null)
                {
                    this.Directory = context.Directories.Select(x => x.Text).Except(buff.Select(y => y.Text)).ToList().FirstOrDefault();
                }
            };

            isAlreadyActivated = false;
        }

        public bool CanChangeTarget 
        { 
            get 
            {
                // Target changes are blocked when either the default component or the default
                // directory is in use.
                return !this.context.IsDefaultComponent && !this.context.IsDefaultDirectory;
            }
        }

        public Msi CurrentMsi
        {
            get
            {
                return context.CurrentMsi;
            }
        }

        public ObservableCollection<SpecialLookupCollectionItem> Directories
        {
            get
            {
                return context.Directories;
            }
        }

        public string Directory
        {
            get
            {
                return context.Directory;
            }
            set
            {
                // Null or unchanged values return early, so previousDirectory only records real
                // changes.
                if (value == null || value == context.Directory)
                    return;

                // This must be captured before context.Directory changes, because
                // UpdateComponentsDirectory matches items by the old folder name.
                previousDirectory = context.Directory;
                context.Directory = value;

                UpdateComponentsDirectory(value);

                OnPropertyChanged("Directory");
            }
        }

        public override string DisplayName
        {
            get { return "Destination"; }
        }

        public override bool IsValid
        {
            get { return !string.IsNullOrEmpty(Directory); }
        }

        public Command NewDirectoryCommand
        {
            get
            {
                // The command is created on first access and reused after that.
                return newDirectoryCommand ?? (newDirectoryCommand = new Command(o => context.NewDirecrtory(), null));
            }
        }

        public override string StepHeader
        {
            get { return "Choose destination"; }
        }

        public void Activate()
        {
            // Only the first activation does anything. If a directory is already chosen then, the
            // wizard moves straight on.
            if (isAlreadyActivated)
                return;

            isAlreadyActivated = true;

            if (this.IsValid)
                WantsNextStep();
        }

        /// <summary>
        /// A folder's parent path comes first from a pending container in DirectoriesManager with
        /// the matching key, and otherwise from the InfoField of the matching Directories item. For
        /// example, a parent path "A\B", folder key "C" and file "f.txt" give "A\B\C" and
        /// "A\B\C\f.txt".
        /// </summary>
        private void RebuildFilesTargetPaths()
        {
            if (context.Files.Count == 0)
                return;

            string relativeDirPath;

            foreach (var container in context.Files)
            {
                relativeDirPath = string.Empty;
                
                if (container.DirectoryInfo != null)
                {
                    string parentName = context.NormalizeName(container.DirectoryInfo.Parent);
                    DirectoryInfoContainer parentDirectory = context.DirectoriesManager.FirstOrDefault(item => item.KeyName.Equals(parentName));

                    if (parentDirectory != null)
                    {
                        relativeDirPath = parentDirectory.RelativeTargetPath;
                    }
                    else
                    {
                        var parentItem = Directories.FirstOrDefault(item => context.NormalizeName(item.Text) == parentName);

                        if (parentItem != null)
                        {
                            relativeDirPath = parentItem.InfoField;
                        }
                    }

                    // If no parent path is found, the old target paths are kept.
                    if (!string.IsNullOrEmpty(relativeDirPath))
                    {
                        container.DirectoryInfo.RelativeTargetPath = Path.Combine(relativeDirPath, container.DirectoryInfo.KeyName);
                        container.TargetPath = Path.Combine(relativeDirPath, container.DirectoryInfo.KeyName, container.Name);
                    }
                }
                else
                {
                    // A file with no DirectoryInfo and no DirectoryKey is skipped entirely,
                    // including UpdateComponents.
                    if (string.IsNullOrEmpty(container.DirectoryKey))
                        continue;

                    var parentItem = Directories.FirstOrDefault(item => context.NormalizeName(item.Text) == container.DirectoryKey);

                    if (parentItem != null)
                        container.TargetPath = Path.Combine(parentItem.InfoField, container.Name);
                }

                // Every file that reaches this point refreshes its components, even when no new
                // path was found.
                container.UpdateComponents();
            }
        }

        private void UpdateComponentsDirectory(string dirName)
        {
            // Nothing moves when there are no files, no name, no current folder object, no
            // DirectoryMap entry, or a folder that is neither a root directory nor has a parent.
            if (context.Files.Count <= 0 || string.IsNullOrEmpty(dirName))
                return;

            DirectoryInfoContainer curDir = context.GetCurrentFolderObject();

            if (curDir == null)
                return;

            if (context.CurrentMsi.LookupMaps.DirectoryMap[curDir.KeyName] == null)
                return;
            
            if (context.CurrentMsi.LookupConfig.RootDirectories.FirstOrDefault(x => x.DirecotryId == curDir.KeyName) == null && context.CurrentMsi.LookupMaps.DirectoryMap[curDir.KeyName].Parent == null)
                return;

            #region Update Files targetPath
            // Files sitting directly in the previous folder are moved onto the current folder
            // object.
            var curFiles = context.Files.Where(item => item.DirectoryInfo != null && item.DirectoryInfo.Name == previousDirectory).ToList();

            if (curFiles.Count > 0)
                curFiles.ForEach(item => item.DirectoryInfo = curDir);
            #endregion 

            #region Update DirectoryInfoContainers targetPath

            // Subfolder containers of the previous folder are re-parented to the new name and
            // their paths recomputed. Components in them are pointed at the updated container.
            var curDirectories = context.DirectoriesManager.Where(item => context.NormalizeName(item.Parent) == previousDirectory).ToList();

            if (curDirectories.Count > 0)
                curDirectories.ForEach(item => {
                    item.Parent = dirName;
                    context.UpdateDirectoryInfoPath(item.Parent, item);

                    var components = context.ComponentInfoContainers.Where(dirItem => dirItem.DirectoryInfo.KeyName == item.KeyName);
                    foreach (var component in components)
                        component.DirectoryInfo = item;
                });
            #endregion 

            #region Update Components targetPath

            // Components sitting directly in the previous folder are moved to the current folder
            // object.
            var curComponent = context.ComponentInfoContainers.Where(item => item.DirectoryInfo.Name == previousDirectory).ToList();

            if (curComponent.Count > 0)
                curComponent.ForEach(item => item.DirectoryInfo = curDir);
            #endregion 

            // This runs last so the paths are built from the DirectoryInfo values reassigned
            // above.
            RebuildFilesTargetPaths();
        }
    }
}
