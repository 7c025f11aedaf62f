/*
 * Holds the state of a wizard that imports files into an MSI package and turns that state into one
 * InfoContainer for a progress-bar add-files operation. The constructor picks the default
 * directory, feature, INI handling and compression from the open package. Other wizard code fills
 * the manager lists (files, directories, components, INI entries, shortcuts), which are created
 * empty on first read. The directory and component lookup lists merge the package's lookup-map
 * keys with pending containers that are not yet in the package, marking those with a leading "*".
 * ImportFilesToMsi checks the license, builds the container, runs the operation and always clears
 * Files afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Tordadex.Common.Logging;
using Tordadex.MsiEditor.FileOperations;
using TranslationByMarkupExtension;
using Tordadex.MsiEditor.FileOperations.Shortcuts;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using AppvGenWpf.Licensing;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Lookup;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles
{
    public class ImportFilesWizardContext
    {
        #region Resources

        /// <summary>
        /// Null until UpdateCompressionList runs, which refills it in place. The "existing cabinet"
        /// label is added only for compressed packages that have an external cabinet.
        /// </summary>
        public List<string> AcceptedCompressionStates;
        private readonly Msi currentMsi;
        private List<ComponentInfoContainer> componentInfoContainers;
        private ObservableCollection<SpecialLookupCollectionItem> components;
        /// <summary>
        /// Maps translated display labels to CompressionType. SelectedCompression must hold one of
        /// these keys, or reading Compression throws.
        /// </summary>
        private Dictionary<string, CompressionType> compressionStates;
        private ObservableCollection<SpecialLookupCollectionItem> directories;
        private List<DirectoryInfoContainer> directoriesManager;
        private List<FileInfoContainer> existingFiles;
        private List<ExtractedRegistryInformation> extractedRegistryInfo;
        private List<FileInfoContainer> files;
        /// <summary>
        /// Maps translated display labels to INI handling modes. IniTreatement holds one of these
        /// keys.
        /// </summary>
        private Dictionary<string, IniFileParsingType> iniFileStates;
        private List<IniFile> iniManager;
        /// <summary>
        /// Set to the IniFileTable label during construction through the flag setters, so
        /// SetInfoContainer can look it up.
        /// </summary>
        private string iniTreatement;
        private bool isIniFilesViaFileTable;
        private bool isIniFilesViaIniFileTable;
        private List<ShellLink> linkManager;

        #endregion

        /// <summary>
        /// Without a default feature, the first child of the first root feature is used. If the
        /// tree is empty or that root has no children, Feature stays null. Setting the IniFileTable
        /// flag first (with the FileTable flag still false) makes IniTreatement the IniFileTable
        /// label. At that point Files is empty, so no file is changed. The second flag assignment
        /// recomputes the same label, which the IniTreatement setter ignores. SetDefaultCompression
        /// runs last because it reads the package's Media table and summary information.
        /// </summary>
        public ImportFilesWizardContext(Msi msi, string defaultDirectory, string defaultFeature, string defaultComponentName)
        {
            currentMsi = msi;
            if (!string.IsNullOrEmpty(defaultDirectory))
            {
                Directory = defaultDirectory;
                IsDefaultDirectory = true;
            }

            if (!string.IsNullOrEmpty(defaultFeature))
            {
                Feature = defaultFeature;
                IsDefaultFeature = true;
            }
            else
            {
                var feature = CurrentMsi.LookupMaps.FeatureMap.FeatureTree.FirstOrDefault();
                if (feature != null)
                {
                    var firstOrDefault = feature.Children.FirstOrDefault();
                    if (firstOrDefault != null)
                    {
                        Feature = firstOrDefault.Name;
                    }
                }
            }

            // The name is stored even when empty, but only a non-empty name counts as a default
            // component.
            IsDefaultComponent = !string.IsNullOrEmpty(defaultComponentName);
            DefaultComponentName = defaultComponentName;
            IsIniFilesViaIniFileTable = true;
            IsIniFilesViaFileTable = false;
            SetDefaultCompression();
        }

        #region Properties
        public bool CanImportFiles
        {
            // Counts ignored files too, so INI files rerouted to the IniFile table still enable
            // import.
            get { return Files.Any(); }
        }

        public List<ComponentInfoContainer> ComponentInfoContainers
        {
            get { return componentInfoContainers ?? (componentInfoContainers = new List<ComponentInfoContainer>()); }
        }

        /// <summary>
        /// For component lookups UpdateSpecialCollection only builds a missing collection. The list
        /// therefore reflects ComponentInfoContainers as of the first read and is then returned
        /// unchanged.
        /// </summary>
        public ObservableCollection<SpecialLookupCollectionItem> ComponentsList
        {
            get
            {
                components = UpdateSpecialCollection(components, ComponentInfoContainers, SpecialLookupType.ComponentName);
                return components;
            }
        }

        public CompressionType Compression
        {
            // Throws if SelectedCompression is null or is not a key of CompressionStates.
            get { return CompressionStates[SelectedCompression]; }
        }

        public Dictionary<string, CompressionType> CompressionStates
        {
            get
            {
                return compressionStates ?? (compressionStates = new Dictionary<string, CompressionType>
                    {
                        {TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowCompressionStateAddNew"), CompressionType.NewCabFile},
                        {TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowCompressionStateExisting"), CompressionType.Existing},
                        {TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowCompressionStateUncompressed"), CompressionType.Uncompressed}
                    });
            }
        }

        public Msi CurrentMsi
        {
            get { return currentMsi; }
        }

        public string DefaultComponentName { get; private set; }

        public ObservableCollection<SpecialLookupCollectionItem> Directories
        {
            get
            {
                // Built once, sorted by Text, from the directory map plus starred pending
                // directories. It is rebuilt only after the field is reset, as NewDirecrtory does,
                // or replaced through the setter.
                return directories ?? (directories = new ObservableCollection<SpecialLookupCollectionItem>(UpdateSpecialCollection(directories, DirectoriesManager, SpecialLookupType.DirectoryName).OrderBy(x => x.Text)));
            }
            set { directories = value; }
        }

        public List<DirectoryInfoContainer> DirectoriesManager
        {
            get { return directoriesManager ?? (directoriesManager = new List<DirectoryInfoContainer>()); }
        }

        /// <summary>
        /// Directory key, possibly with a leading "*" marking a pending directory. Readers index
        /// its first character, so a null or empty value throws there.
        /// </summary>
        public string Directory { get; set; }
        public List<FileInfoContainer> ExistingFiles
        {
            get { return existingFiles ?? (existingFiles = new List<FileInfoContainer>()); }
        }

        public List<ExtractedRegistryInformation> ExtractedRegistryInfo
        {
            get { return extractedRegistryInfo ?? (extractedRegistryInfo = new List<ExtractedRegistryInformation>()); }
            set { extractedRegistryInfo = value; }
        }

        public string Feature { get; set; }

        public List<FileInfoContainer> Files
        {
            get { return files ?? (files = new List<FileInfoContainer>()); }
        }

        public Dictionary<string, IniFileParsingType> IniFileStates
        {
            get
            {
                return iniFileStates ?? (iniFileStates = new Dictionary<string, IniFileParsingType>
                    {
                        {TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowIniFile"), IniFileParsingType.FileTable},
                        {TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowIniTable"), IniFileParsingType.IniFileTable},
                        {TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowIniBoth"), IniFileParsingType.BothFileAndIniFile}
                    });
            }
        }

        public List<IniFile> IniManager
        {
            get { return iniManager ?? (iniManager = new List<IniFile>()); }
        }

        public string IniTreatement
        {
            get { return iniTreatement; }
            set
            {
                // Null and unchanged labels are ignored. The files are rerouted before the label
                // is stored, so an unknown label throws from the dictionary lookup and leaves the
                // old value in place.
                if (value == null || value == iniTreatement)
                    return;

                UpdateIniTreatment(value);

                iniTreatement = value;
            }
        }

        public bool IsDefaultComponent { get; private set; }
        public bool IsDefaultDirectory { get; private set; }
        public bool IsDefaultFeature { get; private set; }
        public bool IsImportComInfo { get; set; }
        public bool IsIniFilesViaFileTable
        {
            get { return isIniFilesViaFileTable; }
            set
            {
                isIniFilesViaFileTable = value;
                // Every change recomputes the INI label, which in turn may reroute INI files.
                UpdateIniTreatementState();
            }
        }

        public bool IsIniFilesViaIniFileTable
        {
            get { return isIniFilesViaIniFileTable; }
            set
            {
                isIniFilesViaIniFileTable = value;
                UpdateIniTreatementState();
            }
        }

        public List<ShellLink> LinkManager
        {
            get { return linkManager ?? (linkManager = new List<ShellLink>()); }
        }

        public string SelectedCompression { get; set; }

        /// <summary>
        /// Media row whose Cabinet and DiskId are passed to the container. It is assigned only in
        /// SetDefaultCompression.
        /// </summary>
        private MsiRow SelectedCabRow { get; set; }

        #endregion

        #region Public Methods

        public DirectoryInfoContainer GetCurrentFolderObject()
        {
            // Strips leading "*" characters so the key can match pending containers, which store
            // unmarked keys.
            var realDirectory = Directory[0] == '*' ? Directory.TrimStart("*".ToCharArray()) : Directory;

            var containerdirectory = DirectoriesManager.FirstOrDefault(item => item.KeyName == realDirectory);
            if (containerdirectory != null)
            {
                return containerdirectory;
            }
            // Reached only when no pending container matches. A key without a row in the Directory
            // table, or a missing table, yields null.
            var parentDirectory = GetFolderParent(Directory);
            if (parentDirectory == null)
            {
                return null;
            }
            // The new container takes its existing folder name from the DefaultDir column of the
            // row keyed by Directory. It is flagged as a root.
            var directoryInfo = new DirectoryInfoContainer(Directory, parentDirectory, CurrentMsi, false, DirectoriesManager)
            {
                ExitingFolderName = (CurrentMsi.Tables["Directory"].Rows.DictionaryOfRows[Directory]["DefaultDir"]).ToString(),
                IsRoot = true
            };

            // Resolves RelativeTargetPath against the lookup list before the container is
            // returned.
            UpdateDirectoryInfoPath(parentDirectory, directoryInfo);
			
            return directoryInfo;
        }

        public void ImportFilesToMsi()
        {
            SaveFiles();
        }

        /// <summary>
        /// Skips names already in Files, comparing lower-cased source paths. Built containers are
        /// returned but not added to Files here.
        /// </summary>
        public List<FileInfoContainer> MakeFileInfoContainers(IEnumerable<string> fileNames, DirectoryInfoContainer currentDirectory)
        {
            var fileInfoContainers = new List<FileInfoContainer>();

            // The filter runs lazily, so each name is checked against Files as enumeration reaches
            // it.
            foreach (var fileInfo in fileNames.Where(file => Files.FirstOrDefault(fl => fl.SourcePath.ToLower() == file.ToLower()) == null).Select(file => new FileInfoContainer(file, currentDirectory, CurrentMsi, Files)))
            {
                if (!fileInfo.IsIgnored)
                {
                    // Ignored files keep the target path given by their constructor. For example,
                    // a directory path "ProgramFiles\App" and a name "a.dll" give
                    // "ProgramFiles\App\a.dll".
                    fileInfo.TargetPath = currentDirectory.RelativeTargetPath + @"\" + fileInfo.Name;
                }
                // Every container shares the same component list and lookup collection instances,
                // so changes to them are seen by all files.
                fileInfo.ComponentInfos = ComponentInfoContainers;
                fileInfo.Components = ComponentsList;
                fileInfo.UpdateComponents();
                fileInfoContainers.Add(fileInfo);
            }
            return fileInfoContainers;
        }

        public void NewDirecrtory()
        {
            NewTableEntry("Directory");
            // Resetting the field makes the next read of Directories rebuild it, so the inserted
            // row appears.
            directories = null;
        }

        public void NewFeature()
        {
            NewTableEntry("Feature");
            // Clears the selection so a feature has to be chosen again after inserting one.
            Feature = null;
        }

        /// <summary>
        /// Removes a single leading "*" only: "**A" becomes "*A". A null name throws.
        /// </summary>
        public string NormalizeName(string name)
        {
            string normalizedString = string.Copy(name);
            if (name.StartsWith("*"))
            {
                normalizedString = name.Remove(0, 1);
            }
            return normalizedString;
        }

        /// <summary>
        /// Directory lookups list (key, full target path) from the directory map, and component
        /// lookups list (key, component info) from the component map. An existing collection is
        /// cleared and refilled in place, so views bound to that instance update. Any other lookup
        /// type returns a new empty collection and leaves the passed one untouched. Pending
        /// containers whose key is not listed are then added as "*key". For example, map
        /// {INSTALLDIR} with pending {INSTALLDIR, NEWDIR} gives INSTALLDIR, *NEWDIR.
        /// </summary>
        public ObservableCollection<SpecialLookupCollectionItem> UpdateBindingList(ObservableCollection<SpecialLookupCollectionItem> collection, SpecialLookupType lookupType, IEnumerable<BaseInfoContainer> infoContainers)
        {
            if (lookupType == SpecialLookupType.DirectoryName)
            {
                if (collection == null)
                {
                    collection = new ObservableCollection<SpecialLookupCollectionItem>(CurrentMsi.LookupMaps.DirectoryMap.Select(x => new SpecialLookupCollectionItem(x.Key, x.Value.FullTargetPath)));
                }
                else
                {
                    collection.Clear();
                    foreach (var item in CurrentMsi.LookupMaps.DirectoryMap.Select(x => new SpecialLookupCollectionItem(x.Key, x.Value.FullTargetPath)))
                    {
                        collection.Add(item);
                    }
                }
            }
            else if (lookupType == SpecialLookupType.ComponentName)
            {
                if (collection == null)
                {
                    collection = new ObservableCollection<SpecialLookupCollectionItem>(CurrentMsi.LookupMaps.ComponentMap.Select(x => new SpecialLookupCollectionItem(x.Key, x.Value.ComponentInfo)));
                }
                else
                {
                    collection.Clear();
                    foreach (var item in CurrentMsi.LookupMaps.ComponentMap.Select(x => new SpecialLookupCollectionItem(x.Key, x.Value.ComponentInfo)))
                    {
                        collection.Add(item);
                    }
                }
            }
            else
            {
                return new ObservableCollection<SpecialLookupCollectionItem>(Enumerable.Empty<SpecialLookupCollectionItem>());
            }
            // With an empty map the result stays empty, and pending containers are not appended
            // either.
            if (infoContainers == null || collection.Count == 0)
                return collection;
            foreach (var item in infoContainers)
            {
                var oldName = item.KeyName;
                if (!collection.Any(item1 => item1.Text == oldName))
                {
                    var newname = "*" + item.KeyName;
                    if (!collection.Any(item2 => item2.Text == newname))
                    {
                        collection.Add(new SpecialLookupCollectionItem(newname, item.InformationField));
                    }
                }
            }

            return collection;
        }
        
        /// <summary>
        /// AcceptedCompressionStates is made non-null before SetDefaultCompression is called. This
        /// stops that method from calling back into this one.
        /// </summary>
        public void UpdateCompressionList()
        {
            if (AcceptedCompressionStates == null)
            {
                AcceptedCompressionStates = new List<string>();
            }
            else
            {
                AcceptedCompressionStates.Clear();
            }
            AcceptedCompressionStates.Add(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowCompressionStateAddNew"));
            AcceptedCompressionStates.Add(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowCompressionStateUncompressed"));
            
            if (CurrentMsi.SummaryInformation.IsCompressed && CurrentMsi.Tables["Media"] != null)
            {
                // In the Media table a Cabinet value starting with "#" names a cabinet stored
                // inside the package. Such rows and empty ones do not count as an existing
                // external cabinet.
                var firstCab = CurrentMsi.Tables["Media"].Rows.DictionaryOfRows.Values.FirstOrDefault(item => !item["Cabinet"].ToString().StartsWith("#") && !string.IsNullOrEmpty(item["Cabinet"].ToString()));
                if (firstCab != null)
                {
                    AcceptedCompressionStates.Add(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowCompressionStateExisting"));
                }
            }
            SetDefaultCompression();
        }

        /// <summary>
        /// Tries, in order: the directory's own key in the lookup list, then its parent's key, then
        /// the first segment of a backslash-separated parent path. Failing all three, it falls back
        /// to the bare name. Reading Directories here builds the lookup list if it is missing.
        /// </summary>
        public void UpdateDirectoryInfoPath(string parentFolder, DirectoryInfoContainer directoryInfo)
        {
            // Option 1 - try to find a parent directory that is referenced in our Directory Grid
            var parentDestination = Directories.FirstOrDefault(item => item.Text == parentFolder);

            // Option 2 - try to find a directory that is referenced in our Directory Grid
            var directoryDestination = Directories.FirstOrDefault(item => item.Text == directoryInfo.KeyName);
            if (directoryDestination != null)
            {
                // A match on the directory's own key wins over a parent match.
                directoryInfo.RelativeTargetPath = directoryDestination.InfoField;
            }
            else if (parentDestination != null)
            {
                directoryInfo.RelativeTargetPath = string.Format(@"{0}\{1}", parentDestination.InfoField, directoryInfo.Name);
            }
            else
            {
                // Option 3 - try to find a resolvable path based on any referenced directories and the directories previously selected in the Directory Tree View
                var folders = parentFolder.Split('\\');
                // Example: parent "INSTALLDIR\sub\deep", where INSTALLDIR maps to
                // "ProgramFiles\App", gives "ProgramFiles\App\sub\deep\Name".
                parentDestination = Directories.FirstOrDefault(item => item.Text == folders[0]);
                if (parentDestination != null)
                {
                    directoryInfo.RelativeTargetPath = parentDestination.InfoField;
                    for (var i = 1; i < folders.Length; i++)
                    {
                        directoryInfo.RelativeTargetPath = string.Format(@"{0}\{1}", directoryInfo.RelativeTargetPath, folders[i]);
                    }
                    directoryInfo.RelativeTargetPath = string.Format(@"{0}\{1}", directoryInfo.RelativeTargetPath, directoryInfo.Name);
                }
                else
                {
                    // Option 4 - We don't know where in the file system this directory physically exists
                    directoryInfo.RelativeTargetPath = directoryInfo.Name;
                }
            }
        }

        /// <summary>
        /// Only the IniFileTable mode reroutes files. FileTable and Both restore them as ordinary
        /// files. An unknown label throws on the dictionary lookup.
        /// </summary>
        public void UpdateIniTreatment(string parsingType)
        {
            var iniType = IniFileStates[parsingType];
            var iniFiles = Files.Where(file => file.IsIni).ToList();
            if (iniType == IniFileParsingType.IniFileTable)
            {
                iniFiles.ForEach(item =>
                {
                    // Files that cannot be parsed as INI keep their current settings.
                    if (!item.CanBeParsedAsIni)
                        return;

                    // Saves the current component so the other modes can restore it.
                    // Already-ignored files are skipped, so repeated switches keep the component
                    // saved the first time.
                    if ((item.Component != null) && (item.SwitchComponent != item.Component) && (!item.IsIgnored))
                        item.SwitchComponent = item.Component;
                    const string compName = "IniFile";
                    var directoryKey = item.DirectoryKey;
                    var isExsts = IsComponentExists(compName);
                    // Ignored files are left out of the container's Files, and the "IniFile"
                    // component name and the translated target label mark them in the grid.
                    item.IsIgnored = true;
                    item.TargetPath = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowFileGridIniTable");
                    item.ComponentName = compName;
                    // The directory key read before the component change is written back after it.
                    item.DirectoryKey = directoryKey;
                    item.IsExisting = isExsts;
                    var exFile = IniManager.FirstOrDefault(el => string.Equals(el.FullPath, item.SourcePath, StringComparison.OrdinalIgnoreCase));
                    // The matching INI entry, found by case-insensitive path, is given this
                    // directory as its directory property.
                    if (exFile != null)
                        exFile.DirProperty = item.DirectoryKey;
                });
            }
            else
            {
                iniFiles.ForEach(item =>
                {
                    // Un-ignores every INI file. Only files with a saved component get it back and
                    // have their components refreshed.
                    item.IsIgnored = false;
                    if (item.SwitchComponent != null)
                    {
                        item.ComponentName = item.SwitchComponent.KeyName;
                        item.UpdateComponents();
                    }
                });
            }
        }

        /// <summary>
        /// A missing collection is built first. For directory lookups, the expected count is the
        /// map entries plus the pending containers whose raw key is not listed; a mismatch or
        /// forceUpdate triggers a rebuild. For example, a map of 10 and a collection of 11 (with
        /// "*NEW") plus pending NEW gives 10 + 1 = 11, so there is no rebuild. Adding another
        /// pending directory makes 12 against 11, and the list is rebuilt.
        /// </summary>
        public ObservableCollection<SpecialLookupCollectionItem> UpdateSpecialCollection(
            ObservableCollection<SpecialLookupCollectionItem> collection, IEnumerable<BaseInfoContainer> typeManager, SpecialLookupType lookupType, bool forceUpdate = false)
        {
            if (collection == null)
            {
                collection = UpdateBindingList(null, lookupType, typeManager);
            }

            if (collection != null && typeManager != null && lookupType == SpecialLookupType.DirectoryName)
            {
                var allMapKeysCount = (long)CurrentMsi.LookupMaps.DirectoryMap.Select(x => new SpecialLookupCollectionItem(x.Key, x.Value.FullTargetPath)).Count();

                if (allMapKeysCount + typeManager.Where(el => collection.All(item => item.Text != el.KeyName)).LongCount() != collection.Count || forceUpdate)
                {
                    collection = UpdateBindingList(collection, lookupType, typeManager);
                }
            }
            return collection;
        }

        #endregion

        #region Private Methods

        private string GetFolderParent(string folderName)
        {
            if (CurrentMsi.Tables["Directory"] == null || CurrentMsi.Tables["Directory"].Rows.DictionaryOfRows == null)
            {
                return null;
            }
            // With no matching row, the default pair has a null Value, so null is returned.
            var directoryRow = CurrentMsi.Tables["Directory"].Rows.DictionaryOfRows.FirstOrDefault(item => item.Key == folderName).Value;
            if (directoryRow == null)
            {
                return null;
            }
            return directoryRow["Directory_Parent"].ToString();
        }

        /// <summary>
        /// Returns the Media row with the highest LastSequence, of any cabinet kind, or null when
        /// the table has no rows. Because max is captured through an array, the lazy filter tests
        /// each row against the running maximum. For example, 3, 7, 5 keeps 3, then 7, and skips 5.
        /// On ties the first row wins. If no row is above 0, a new empty row is returned. A
        /// non-numeric LastSequence throws.
        /// </summary>
        private MsiRow GetMediaBiggestValue()
        {
            if (CurrentMsi == null || CurrentMsi.Tables["Media"] == null || CurrentMsi.Tables["Media"] == null || CurrentMsi.Tables["Media"].Rows == null
                || CurrentMsi.Tables["Media"].Rows.DictionaryOfRows.Values.Count == 0)
            {
                return null;
            }
            var media = CurrentMsi.Tables["Media"];

            var rows = media.Rows.DictionaryOfRows.Values;
            var max = new []{0};
            MsiRow maxRow = new MsiRow(media);
            foreach (var row in rows.Where(row => int.Parse(row["LastSequence"].ToString()) > max[0]))
            {
                max[0] = int.Parse(row["LastSequence"].ToString());
                maxRow = row;
            }
            return maxRow;
        }

        private bool IsComponentExists(string compName)
        {
            // Checks only keys already in the Component table, not pending component containers.
            if (CurrentMsi.Tables["Component"] != null && CurrentMsi.Tables["Component"].Rows.DictionaryOfRows.ContainsKey(compName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the insert-row command of a throwaway table view model, passing this context as the
        /// command parameter. A missing table only shows a warning.
        /// </summary>
        private void NewTableEntry(string tableName)
        {
            if (CurrentMsi.Tables[tableName] != null)
            {
                var tableViewModel = new MsiTableViewModel { Table = CurrentMsi.Tables[tableName] };
                tableViewModel.InsertRowCommand.Execute(this);
            }
            else
            {
                ShowWarningDialog(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowTableNotExistWarningMessage"));
            }
        }

        private void ProcessError(Exception exception, string errorMessage = null)
        {
            // The explicit message is preferred, and the same text is then used as a resource key
            // for the dialog.
            var loggingMessage = (!string.IsNullOrEmpty(errorMessage)) ? errorMessage : exception.Message;
            Logger.Log(LogLevel.Error, exception, loggingMessage);
            ShowWarningDialog(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource(loggingMessage));
        }

        /// <summary>
        /// An unlicensed run shows a warning and returns before the try block, so Files is kept.
        /// Every later exit, including the no-directory return and any failure, runs the finally
        /// block.
        /// </summary>
        private void SaveFiles()
        {
            LicenseDetails license = new LicenseDetails();
            if (license.IsLicensed == false)
            {
                ShowWarningDialog(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("EvaluationTitle"), null);
                return;
            }
            try
            {
                // Stop if there are no directories
                if (DirectoriesManager.Count == 0)
                {
                    return;
                }

                // Every component container gets the selected feature before the container is
                // built.
                ComponentInfoContainers.ForEach(c => c.Feature = Feature);
                var infoContainer = SetInfoContainer();


                var progressBarOperationWrapper = new ProgressBarOperationWrapper();
                progressBarOperationWrapper.DoAddfilesOperation(CurrentMsi, infoContainer);
            }
            catch (Exception exception)
            {
                ProcessError(exception, "Save files to Msi operation has failed.");
            }
            finally
            {
                // Files and the short-name counter are reset whether or not the operation
                // succeeded, so a retry starts from an empty file list.
                Files.Clear();
                ShortNamesHelper.ResetShortFileNamesCounter();
            }
        }

        /// <summary>
        /// Picks the compression label and cabinet row from the package. Uncompressed packages
        /// choose Uncompressed and the Media row with the highest LastSequence. Compressed packages
        /// with an external cabinet choose Existing and that cabinet's row. Any other case chooses
        /// a new cabinet.
        /// </summary>
        private void SetDefaultCompression()
        {
            if (CurrentMsi == null)
            {
                return;
            }

            if (AcceptedCompressionStates == null)
            {
                UpdateCompressionList();
            }

            var currentCabIndex = 0;
            MsiRow lastCabinetRow = null;

            if (CurrentMsi.Tables["Media"] != null)
            {
                var mediaTable = CurrentMsi.Tables["Media"];
                foreach (var row in mediaTable.Rows)
                {
                    // Rows marked new or deleted are skipped, so only rows already in the package
                    // count.
                    if (row.RowState == MsiRowState.Delete || row.RowState == MsiRowState.New)
                        continue;

                    var cabinet = row["Cabinet"].ToString();
                    if (cabinet.StartsWith("#") || string.IsNullOrEmpty(cabinet))
                        continue;

                    var lastSequence = int.Parse(row["LastSequence"].ToString());
                    // Keeps the first row with the highest LastSequence above 0. Example: cab1 at
                    // 10, "#emb" at 25 and cab2 at 18 select cab2, because "#emb" is skipped.
                    if (currentCabIndex < lastSequence)
                    {
                        currentCabIndex = lastSequence;
                        lastCabinetRow = row;
                    }
                }
            }

            if (!CurrentMsi.SummaryInformation.IsCompressed)
            {
                SelectedCompression = CompressionStates.FirstOrDefault(item => item.Value == CompressionType.Uncompressed).Key;
                var lastRow = GetMediaBiggestValue();
                if (lastRow != null)
                {
                    SelectedCabRow = lastRow;
                }
            }
            else if (lastCabinetRow != null)
            {
                SelectedCompression = CompressionStates.FirstOrDefault(item => item.Value == CompressionType.Existing).Key;
                SelectedCabRow = lastCabinetRow;
            }
            else
            {
                SelectedCompression = CompressionStates.FirstOrDefault(item => item.Value == CompressionType.NewCabFile).Key;
            }


        }

        /// <summary>
        /// Assembles everything the add-files operation needs from the wizard state, using the
        /// directory key without its "*" marks.
        /// </summary>
        private InfoContainer SetInfoContainer()
        {
            var realDirectory = Directory[0] == '*' ? Directory.TrimStart("*".ToCharArray()) : Directory;
            // When INI files go through the File table, or no INI entries were collected, the
            // "IniFile" component is no longer required. It is then sent only if files were
            // assigned to it.
            if (IniFileStates[IniTreatement] == IniFileParsingType.FileTable || (IniManager != null && IniManager.Count == 0))
            {
                var iniFileComponent = ComponentInfoContainers.FirstOrDefault(item => item.KeyName.Equals("IniFile"));
                if (iniFileComponent != null)
                {
                    iniFileComponent.IsRequired = false;
                }
            }

            // remove any directories already referenced in Directory Grid
            var foldersList = DirectoriesManager.Where(item => Directories.FirstOrDefault(dirit => dirit.Text == item.KeyName) == null).ToList();

            var container = new InfoContainer
            {
                Components = ComponentInfoContainers.Where(item => item.Files != null && item.Files.Count > 0 || item.IsRequired).ToList(),
                Directories = foldersList,
                ExistingFiles = ExistingFiles,
                Files = Files.Where(item => !item.IsIgnored && item.Component == null).ToList(),
                Registry = IsImportComInfo ? ExtractedRegistryInfo.ToList() : null,
                Directory = realDirectory,
                Feature = Feature,
                IsCompressed = Compression != CompressionType.Uncompressed,
                IsNewCabRequired = Compression == CompressionType.NewCabFile,
                IsCabIgnored = !Files.Any(item => !item.IsIgnored)
            };
            if (SelectedCabRow != null)
            {
                container.SelectedCabName = SelectedCabRow["Cabinet"].ToString();
                container.SelectedDiskId = SelectedCabRow["DiskId"].ToString();
            }
            // INI entries are sent unless the treatment is File table only.
            if (IniManager != null && (IniFileStates[IniTreatement] != IniFileParsingType.FileTable))
            {
                container.IniFiles = IniManager;
            }
            if (LinkManager != null)
            {
                container.Shortcuts = LinkManager;
            }
            return container;
        }

        private void ShowWarningDialog(string errorText, List<string> errors = null)
        {
            // Shows a fixed 500 by 180 window with translated title and close-button text.
            Helper.ShowWindowInformation(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ASMessageTitleWarning"), TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Close"), errorText, 500, 180, errors, false);
        }
        
        private void UpdateIniTreatementState()
        {
            // The three checks are independent. With both flags false none matches, so
            // IniTreatement keeps its previous label.
            if (IsIniFilesViaIniFileTable && IsIniFilesViaFileTable)
            {
                IniTreatement = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowIniBoth");
            }
            if (IsIniFilesViaIniFileTable && !IsIniFilesViaFileTable)
            {
                IniTreatement = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowIniTable");
            }
            if (!IsIniFilesViaIniFileTable && IsIniFilesViaFileTable)
            {
                IniTreatement = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowIniFile");
            }
        }

        #endregion
    }
}
