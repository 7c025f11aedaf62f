/*
 * Runs the background jobs behind the main form: adding an OSD descriptor, opening or reloading a
 * package, exporting and importing virtual registry keys, and saving the package along with its
 * OSD, MSI, project, search-rule and diff files. Each job has a setup method that builds a fresh
 * BackgroundWorker, a DoWork handler that runs off the UI thread, and a completion handler that
 * updates controls, logs the outcome and clears the job's running flag on the shared BgWorkers
 * singleton. The workers coordinate through shared state: locks on sftParser and
 * EntitiesContainer.Entities, RegistryHelper.NormalMode (switched off while a package loads and
 * restored on completion), the global TreadCancel flag checked at the end of the work, and the
 * filesExtracted and diffLoaded flags that saving waits on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using AppvGenWpf.Generate;
using Tordadex.Sft;
using Tordadex.Sft.Debug;
using Tordadex.Sft.Helpers;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.Process.SPRJ;
using Tordadex.Sft.WpfHelpers;
using Microsoft.Win32;
using TAFactory.IconPack;
using Tordadex.Sft.Utils;
using AppvGenWpf.AdditionalForms;
using AppvGenWpf.Configurations;
using AppvGenWpf.Licensing;
using AppvGenWpf.Threading;
using Tordadex.Sft.DiffSettings;
using BusinessLayer.Common.Messaging;
using System.Windows.Interop;

namespace AppvGenWpf
{
    public partial class FormMain
    {
        #region Open OSD
        /// <summary>
        /// Completion handler for the OSD load worker. The error and cancel branches only log. The
        /// success branch takes the parsed SoftPkg from e.Result, adds it to
        /// EntitiesContainer.OsdFiles, builds its icons and enables the OSD tabs. The steps after
        /// the if/else run in all three cases.
        /// </summary>
        private void OsdBgW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.Error(e.Error.Message);
            }
            else if (e.Cancelled)
            {
                Log.Info(Messages.GetText("LOA_THR_STO"));
            }
            else
            {
                OsdContentPresenterTabControl.IsEnabled = true;
                OsdTabControl.IsEnabled = true;
                OsdTabUserMode.IsEnabled = true;

                // e.Result is read only in this branch, because reading Result from a worker that
                // failed or was cancelled throws instead of returning a value.
                EntitiesContainer.OsdFiles.Add((SoftPkg)e.Result);

                prepareIconsFromOsd(((SoftPkg)e.Result));

                osdLoaded = true;

                // When isReloadOsdBg is set, the per-file success message is suppressed.
                if (!isReloadOsdBg)
                {
                    Log.Info(string.Format(Messages.GetText("OSD_SUC_PAR"), ((SoftPkg)e.Result).Name));
                }

                if (EntitiesContainer.OsdFiles.Count > 0)
                {
                    // The remove button also depends on sftOrDiffLoaded, so an OSD added before
                    // any package or diff is loaded cannot be removed yet.
                    removeOsdBtn.IsEnabled = sftOrDiffLoaded;
                    ChangeEnableOSDGeneralAdvanced(true);
                    // Clearing ItemsSource first makes WPF rebind the tabs. Assigning the same
                    // collection instance again would not count as a change.
                    OsdTabControl.ItemsSource = null;
                    OsdTabControl.ItemsSource = EntitiesContainer.OsdFiles;
                }
            }

            // These cleanup steps run after errors and cancellations too, so the running flag and
            // IsOpened are always reset and the worker is disposed.
            BindingHelper.Instance.RefreshSaveMenuItemEnabled();
            updateStatistics();
            loadOsdBgWorker.Dispose();
            BgWorkers.Instance.LoadOsdBgwRunning = false;
            IsOpened = true;
        }
        #endregion

        #region Open Package
        /// <summary>
        /// Builds a new package-load worker each time it is called. The worker reports no progress
        /// and supports cancellation. The caller must pass an object array: element 0 is an
        /// optional FileStream to close, and element 1 is the reload flag.
        /// </summary>
        public void LoadSftBgWorker()
        {
            loadSftBgWorker = new BackgroundWorker();
            loadSftBgWorker.DoWork += SftBgW_DoWork;
            loadSftBgWorker.RunWorkerCompleted += SftBgW_RunWorkerCompleted;
            loadSftBgWorker.WorkerReportsProgress = false;
            loadSftBgWorker.WorkerSupportsCancellation = true;
        }

        
        private void SftBgW_DoWork(object sender, DoWorkEventArgs e)
        {
            // Element 1 is parsed from its string form, so true or "True" both set isReloadSftBg.
            // Any value that does not parse leaves it false.
            Boolean.TryParse(((Object[])e.Argument)[1].ToString(), out isReloadSftBg);
            
            IsOpened = false;
            // A reload follows a save and runs under the save job's SavePkgBgwRunning flag. The
            // completion handler therefore clears that flag instead of LoadSftBgwRunning.
            if (!isReloadSftBg)
            {
                BgWorkers.Instance.LoadSftBgwRunning = true;
            }

            Guid packageGuid;

            // Locking on the parser keeps parsing and content generation from overlapping with
            // other code that locks sftParser.
            lock (sftParser)
            {
                // NormalMode stays off for the whole parse. Every branch of
                // SftBgW_RunWorkerCompleted switches it back on.
                RegistryHelper.NormalMode = false;
                sftParser.Process(out packageGuid);
                BindingHelper.Instance.PackageGuid = packageGuid;
                // A command-line asset directory takes precedence. Otherwise the long name of the
                // first directory-map entry is used, so the package must have at least one entry.
                Tordadex.Sft.Utils.SpecialFolders.AssetDir = string.IsNullOrEmpty(CommandLineArguments.AssetDir) ? sftParser.SftFile.DirmapEntryData[0].LongName : CommandLineArguments.AssetDir;
                // The package name is replaced only when the command line supplies one. Otherwise
                // the current value is written back unchanged.
                BindingHelper.Instance.PackageName = string.IsNullOrEmpty(CommandLineArguments.PackageName) ? BindingHelper.Instance.PackageName : CommandLineArguments.PackageName;
               
                EntitiesContainer.Entities = SftContentGenerator.GetContent(ExtractPath, sftParser, isReloadSftBg);

                // The stream in element 0 is closed only after content generation. Null or any
                // non-FileStream argument is skipped.
                var sw = ((Object[])e.Argument)[0] as FileStream;
                if (sw != null)
                {
                    sw.Close();
                }

                lock (EntitiesContainer.Entities)
                {
                    // A package without a parsed SftFile or CpFile sets Cancel, so the completion
                    // handler takes its cancelled branch instead of trying to display an empty
                    // registry.
                    if (sftParser.SftFile != null && sftParser.SftFile.CpFile != null)
                        parseSftRegistry(sftParser.SftFile.CpFile.RegistryEntries, EntitiesContainer.Entities.Register, isReloadSftBg);
                    else
                        e.Cancel = true;
                }
            }

            // TreadCancel is checked only once the work has finished, so a cancel request does not
            // interrupt parsing midway. It only changes how completion is reported.
            if (BgWorkers.Instance.TreadCancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The error and cancel branches restore NormalMode, dispose the worker and clear whichever
        /// running flag DoWork set. The success branch expands rule placeholders, fills the file,
        /// registry and service views, enables the OSD controls, logs, updates statistics and
        /// finally calls saveIfArgumentSpec.
        /// </summary>
        private void SftBgW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.Error(e.Error.Message);
                RegistryHelper.NormalMode = true;
                loadSftBgWorker.Dispose();
                if (!isReloadSftBg) BgWorkers.Instance.LoadSftBgwRunning = false; else BgWorkers.Instance.SavePkgBgwRunning = false;
            }
            else if (e.Cancelled)
            {
                Log.Info(Messages.GetText("LOA_THR_STO"));
                RegistryHelper.NormalMode = true;
                loadSftBgWorker.Dispose();
                if (!isReloadSftBg) BgWorkers.Instance.LoadSftBgwRunning = false; else BgWorkers.Instance.SavePkgBgwRunning = false;
            }
            else
            {
                #region Predefined conditions
                processHistoryList(sftParser.SftFile.Sections);
                // All three placeholder replacements sit inside this check on historyDomainNames.
                // If no domain names were found, user and computer placeholders are left untouched
                // too.
                if (historyDomainNames.Count > 0)
                {
                    if (SearchEntities != null && SearchEntities.RuleMgr != null && SearchEntities.RuleMgr.Conditions != null)
                    {
                        var i = 0;
                        var count = SearchEntities.RuleMgr.Conditions.Count;
                        for (; i < count; i++)
                        {
                            // The placeholder becomes a regex alternation with word boundaries.
                            // With domain names CORP and LAB, %DOMAIN% turns into
                            // (\b(CORP|LAB)\b), which matches either name as a whole word.
                            if (SearchEntities.RuleMgr.Conditions[i].Expression.ToUpper().Contains("%DOMAIN%"))
                            {
                                SearchEntities.RuleMgr.Conditions[i].Expression =
                                    SearchEntities.RuleMgr.Conditions[i].Expression.Replace("%DOMAIN%",
                                                                                            string.Format(
                                                                                                "(\\b({0})\\b)",
                                                                                                String.Join("|", historyDomainNames.ToArray())));
                            }
                            if (SearchEntities.RuleMgr.Conditions[i].Expression.ToUpper().Contains("%USERNAME%"))
                            {
                                SearchEntities.RuleMgr.Conditions[i].Expression =
                                    SearchEntities.RuleMgr.Conditions[i].Expression.Replace("%USERNAME%",
                                                                                            string.Format(
                                                                                                "(\\b({0})\\b)",
                                                                                                String.Join("|", historyUserNames.ToArray())));
                            }
                            if (SearchEntities.RuleMgr.Conditions[i].Expression.ToUpper().Contains("%COMPUTERNAME%"))
                            {
                                SearchEntities.RuleMgr.Conditions[i].Expression =
                                    SearchEntities.RuleMgr.Conditions[i].Expression.Replace("%COMPUTERNAME%",
                                                                                            string.Format(
                                                                                                "(\\b({0})\\b)",
                                                                                                String.Join("|", historyPcNames.ToArray())));
                            }
                        }
                    }
                }    
                #endregion
                
                // The file tree is shown only when a file system was generated. The registry and
                // service views are both filled only when the registry has at least one entity.
                if (EntitiesContainer.Entities != null)
                {
                    if (EntitiesContainer.Entities.FileSystem != null)
                    {
                        DisplayDirectoriesAndFiles();
                    }

                    if (EntitiesContainer.Entities.Register.RegisterEntities != null && EntitiesContainer.Entities.Register.RegisterEntities.Count > 0)
                    {
                        DisplayVirtualRegistry();
                        DisplayVirtualServices();
                    }
                }

                assetDirTB.Text = SpecialFolders.AssetFolder;

                addOsdBtn.IsEnabled = true;
                expertModeOSDToggleButton.IsEnabled = true;
                userModeOSDToggleButton.IsEnabled = true;

                if (EntitiesContainer.OsdFiles != null)
                {
                    if (EntitiesContainer.OsdFiles.Count > 0)
                    {
                        removeOsdBtn.IsEnabled = true;
                    }
                }

                // A fresh open logs the parse success. A reload after saving logs the save
                // confirmation with the output folder instead.
                if (!isReloadSftBg)
                {
                    Log.Info(Messages.GetText("SFT_FIL_SUC_PAR"));
                }
                else
                {
                    BindingHelper.Instance.AddLog(new CommonLog(DebugInfoType.Info, Messages.GetText("PAC_SUC_SAV_TO") + outputFolderTB.Text + Messages.GetText("THA_YOU_FOR_USI_APP_GEN_HAV_A_NIC_DAY")));
                }

                sftLoaded = true;
                RegistryHelper.NormalMode = true;

                // The properties search button is enabled only while the options explorer worker
                // is absent or idle.
                if (loadOptExplorerBgWorker == null || !loadOptExplorerBgWorker.IsBusy)
                {
                    btStartPropertiesSearch.IsEnabled = true;
                }

                updateStatistics(openFileDialog.FileName);

                // Disposing the worker and clearing the flag mirror DoWork: a reload releases the
                // save job's flag, and a first open releases the load flag.
                loadSftBgWorker.Dispose();
                if (!isReloadSftBg)
                {
                    BgWorkers.Instance.LoadSftBgwRunning = false;
                }
                else
                {
                    BgWorkers.Instance.SavePkgBgwRunning = false;
                }

                // saveIfArgumentSpec runs after the running flags are cleared. OldPackageName then
                // records the name the package was opened or reloaded under.
                saveIfArgumentSpec();
                BindingHelper.Instance.OldPackageName = BindingHelper.Instance.PackageName;

                IsOpened = true;
            }
        }
        #endregion

        #region Registry extract
        /// <summary>
        /// Builds the registry export worker, which supports cancellation but reports no progress.
        /// Its DoWork expects the SftKeyEntity to export as the argument.
        /// </summary>
        private void RegistryExtractLoadDG()
        {
            registryExportBG = new BackgroundWorker();
            registryExportBG.DoWork += registryExportBG_DoWork;
            registryExportBG.RunWorkerCompleted += registryExportBG_RunWorkerCompleted;
            registryExportBG.WorkerReportsProgress = false;
            registryExportBG.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// The error and cancel branches only log and restore NormalMode. RegistryExtractDG is
        /// reset only in the success branch, which also logs the target file.
        /// </summary>
        private void registryExportBG_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.Error(e.Error.Message);
                RegistryHelper.NormalMode = true;
            }
            else if (e.Cancelled)
            {
                Log.Info(Messages.GetText("EXP_STOP"));
                RegistryHelper.NormalMode = true;
            }
            else
            {
                BgWorkers.Instance.RegistryExtractDG = false;

                Log.Info(string.Format(Messages.GetText("EXP_TO_SUC_FIN"), saveRegistryKeyDialog.FileName));

                // extractRegCount is passed by ref to the export helper. Once it reaches 5 without
                // a license, the license dialog opens modally, owned by the main form.
                if (!TordadexLicense.Details.IsLicensed && extractRegCount >= 5)
                {
                    new LicenseForm("Registry") { Owner = this }.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Writes the selected virtual key to the file chosen in saveRegistryKeyDialog. The lock on
        /// Register keeps the registry tree from changing while the export text is built and
        /// written.
        /// </summary>
        private void registryExportBG_DoWork(object sender, DoWorkEventArgs e)
        {
            BgWorkers.Instance.RegistryExtractDG = true;

            var selectedKey = e.Argument as SftKeyEntity;
            var exportBuilder = new StringBuilder();
            lock (EntitiesContainer.Entities.Register)
            {
                // This is the standard header line that regedit-format .reg files start with. The
                // exported key text follows it.
                exportBuilder.AppendLine("Windows Registry Editor Version 5.00");
                // The license status, the running export counter and ExportRegValuesLimit are
                // passed to the export helper together.
                exportBuilder.AppendLine(RegistryHelper.ExportKeyToRegFile(selectedKey, RegType.Virtual, TordadexLicense.Details.IsLicensed, ref extractRegCount, TordadexLicense.ExportRegValuesLimit));
                System.IO.File.WriteAllText(saveRegistryKeyDialog.FileName, exportBuilder.ToString());
            }
            Log.Info(string.Format(Messages.GetText("EXP_TO"), saveRegistryKeyDialog.FileName));

            // As in the other workers, cancellation is only reported after the file has already
            // been written.
            if (BgWorkers.Instance.TreadCancel)
            {
                e.Cancel = true;
            }
        }
        #endregion

        #region Registry import
        /// <summary>
        /// Builds the registry import worker. Cancellation is not enabled here, which is why its
        /// completion handler has no cancelled branch.
        /// </summary>
        private void RegistryImportLoadDG()
        {
            registryImportBG = new BackgroundWorker();
            registryImportBG.DoWork += registryImportBG_DoWork;
            registryImportBG.RunWorkerCompleted += registryImportBG_RunWorkerCompleted;
            registryImportBG.WorkerReportsProgress = false;
        }

        /// <summary>
        /// On success, clears RegistryImportDG, reloads the root key so the tree shows the imported
        /// values, and may show the license dialog. On error, it only logs and restores NormalMode.
        /// </summary>
        private void registryImportBG_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.Error(e.Error.Message);
                RegistryHelper.NormalMode = true;
            }
            else
            {
                BgWorkers.Instance.RegistryImportDG = false;
                ((SftKeyEntity)treeViewRegistry.Items[0]).RefreshWholeKey();

                Log.Info(Messages.GetText("IMP_FIN"));

                // importCount is advanced through the ref argument of the import. At 5 or more
                // without a license, the license dialog opens.
                if (!TordadexLicense.Details.IsLicensed && importCount >= 5)
                {
                    new LicenseForm("Registry") { Owner = this }.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Imports the chosen .reg file under the root item of treeViewRegistry, always Items[0].
        /// The argument Window is passed on to the import helper, and the Register lock blocks
        /// other registry workers until the import ends.
        /// </summary>
        private void registryImportBG_DoWork(object sender, DoWorkEventArgs e)
        {
            Log.Info(string.Format(Messages.GetText("IMP_FROM"), openVirtualRegistryImportFileDialog.FileName));
            BgWorkers.Instance.RegistryImportDG = true;

            var argDialogWindow = e.Argument as Window;
            lock (EntitiesContainer.Entities.Register)
            {
                RegistryHelper.ImportRegistryFromRegFile(openVirtualRegistryImportFileDialog.FileName,
                                                         (SftKeyEntity)treeViewRegistry.Items[0], RegType.Virtual, argDialogWindow, TordadexLicense.Details.IsLicensed, ref importCount, TordadexLicense.ImportRegValuesLimit);
            }
        }
        #endregion

        #region Save
        /// <summary>
        /// Builds the save worker, which supports cancellation but reports no progress. Its
        /// argument must be a string array of output folder, package name, software name and
        /// description, in that order.
        /// </summary>
        public void SavePackageBgWorker()
        {
            savePackageBgWorker = new BackgroundWorker();
            savePackageBgWorker.DoWork += SavePkgBgW_DoWork;
            savePackageBgWorker.RunWorkerCompleted += SavePkgBgW_RunWorkerCompleted;
            savePackageBgWorker.WorkerReportsProgress = false;
            savePackageBgWorker.WorkerSupportsCancellation = true;
        }

        private void SavePkgBgW_DoWork(object sender, DoWorkEventArgs e)
        {
            // TreadCancel is reset first so that a cancel request left over from an earlier job
            // does not mark this save as cancelled.
            BgWorkers.Instance.TreadCancel = false;
            BgWorkers.Instance.SavePkgBgwRunning = true;

            // Hold on until files are extracted (or skip if we have diff loaded)
            while (!filesExtracted && !diffLoaded)
            {
                // The flags are polled every 500 ms. If extraction is reported as terminated, the
                // save ends as cancelled before anything is written.
                Thread.Sleep(500);
                if (BgWorkers.Instance.ExtractFilesTerminated)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // The whole save runs under the Entities lock, so loading and other locked jobs cannot
            // change the content while files are generated.
            lock (EntitiesContainer.Entities)
            {
                #region DirtyHack InfoLog
                BindingHelper.Instance.AddLog(new CommonLog(DebugInfoType.Info, "Saving package. Please wait."));
                #endregion

                var generatedFilesFolder = ((String[])e.Argument)[0];
                var sftName = ((String[])e.Argument)[1];
                var softwareName = ((String[])e.Argument)[2];
                var description = ((String[])e.Argument)[3];
                // An SftName already stored on BindingHelper wins. Only when it is empty does the
                // name from the argument become the package path and get stored for later saves.
                var pkgFilesFullName = BindingHelper.Instance.SftName;

                if (!String.IsNullOrEmpty(generatedFilesFolder))
                {
                    // SetCurrentDirectory changes the working directory for the whole process, so
                    // relative paths used by the generators resolve inside the output folder.
                    Directory.SetCurrentDirectory(generatedFilesFolder);
                }
                if (String.IsNullOrEmpty(pkgFilesFullName))
                {
                    pkgFilesFullName = sftName;
                    BindingHelper.Instance.SftName = pkgFilesFullName;
                }

                // Only the first file system entity is examined and removed. The list must not be
                // empty here.
                if (EntitiesContainer.Entities.FileSystem.FileSystemEntity[0].Name.Contains("osguard.cp"))
                    EntitiesContainer.Entities.FileSystem.FileSystemEntity.RemoveAt(0);

                // The diff file is filled in two steps: the registry part before the package is
                // generated, and the folder and service parts in BuildDiff after all output has
                // been written.
                var diffFile = new DiffFile();
                if (GeneralConfig.BuildDiffFile)
                {
                    BuildDiffRegistry(diffFile, EntitiesContainer.Entities.Register.RegisterEntities);
                }

                SftGenerator sftGen;
                if (sftParser != null && sftParser.SftFile != null && sftParser.SftFile.Sections != null)
                {
                    // An opened package passes its CONT section to the generator. A package
                    // without parsed sections gets null.
                    sftGen = new SftGenerator(sftName, EntitiesContainer.Entities, sftParser.SftFile.Sections.Find(item => item.Type == SectionType.CONT) as CONT);
                }
                else
                {
                    sftGen = new SftGenerator(sftName, EntitiesContainer.Entities, null);
                }
                sftGen.IsCompressed = BindingHelper.Instance.CompressPackage;

                if (BindingHelper.Instance.SaveNewInstance)
                {
                    // With SaveNewInstance set, the generator receives Guid.Empty instead of the
                    // GUID read from the opened package.
                    BindingHelper.Instance.PackageGuid = Guid.Empty;
                }
                sftGen.Generate(BindingHelper.Instance.SftName, softwareName, BindingHelper.Instance.PackageGuid);

                // iconsArray is assigned by reference, so the tmpIcons added on the next line are
                // appended to the form's own iconsArray as well.
                var osdGen = new OsdGenerator(EntitiesContainer.Entities, sftName, softwareName)
                {
                    ParentFolder = Path.GetDirectoryName(pkgFilesFullName),
                    Description = description,
                    iconsArray = iconsArray
                };
                osdGen.iconsArray.AddRange(tmpIcons);

                osdGen.Generate(EntitiesContainer.OsdFiles, sftGen.SftFile);

                // The checkbox is read through the invoke helper because this code runs on the
                // worker thread, and WPF controls may only be used from their owner thread.
                if (Tordadex.Sft.CheckBoxInvoke.CheckBoxInvoke.GetCheckBoxChecked.Invoke(generateMsiCB))
                {
                    var msiGen = new MsiGenerator(sftGen, osdGen, GeneralConfig.MSITemplate)
                    {
                        ParentFolder = Path.GetDirectoryName(pkgFilesFullName)
                    };
                    msiGen.Generate();
                }

                BindingHelper.Instance.PathToFilters = GeneralConfig.FiltersPath;
                BindingHelper.Instance.PathToDefaultSchema = GeneralConfig.Default_Schema;

                // A failure to generate the project file is logged and the save goes on. The
                // search rules and the diff are still written.
                var sprjGenerator = new SprjGenerator(sftGen, EntitiesContainer.OsdFiles, BindingHelper.Instance, GeneralConfig.Sft_mntDrive, SpecialFolders.Folders);
                try
                {
                    sprjGenerator.Generate();
                }
                catch (Exception ex)
                {
                    Log.Error(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("SprjCannotBeSaved"), ex);
                }

                if (SearchEntities != null)
                {
                    try
                    {
                        // The rules go next to the package as folder\name.xml, for example C:\out
                        // with name App gives C:\out\App.xml. Failures are logged at debug level
                        // only.
                        SearchEntities.Serialize(string.Format("{0}\\{1}.xml", generatedFilesFolder, sftName));
                    }
                    catch (Exception ex)
                    {
                        Log.Debug(ex.Message, ex);
                    }
                }

                if (GeneralConfig.BuildDiffFile)
                {
                    BuildDiff(diffFile, generatedFilesFolder, sftName);
                }

                if (BgWorkers.Instance.TreadCancel)
                {
                    e.Cancel = true;
                }
            }
        }


        /// <summary>
        /// Builds the folder and service part of the diff file. It maps standardized folder paths
        /// to the package folder that fills them (empty when a folder is only a parent or a
        /// shortcut location), turns each path without a backslash into a top-level Dir that
        /// findSubDirs expands, adds the services and writes outputFolder\pkgName.dxml.
        /// </summary>
        void BuildDiff(DiffFile diffFile, String outputFolder, String pkgName)
        {
            diffFile.LocalDrivers = new LocalDrivers();
            diffFile.LocalDrivers.Dirs = new List<Dir>();

            // Collects the distinct, non-empty MapTo targets of all files in the package tree.
            var maps = EntitiesContainer.GetAllSubFiles(EntitiesContainer.Entities.FileSystem)
                .Select(file => ((SftFileSystemEntity)file).MapTo)
                .Distinct()
                .Where(r => !String.IsNullOrEmpty(r))
                .ToArray();

            var dirs = EntitiesContainer.GetAllSubDirectories(EntitiesContainer.Entities.FileSystem);

            var mapged = new SortedList<string, string>();
            foreach (var map in maps)
            {
                // A target without a backslash has no parent folder to register, so it is skipped.
                if (!map.Contains("\\")) continue;

                // For each found MapTo path create
                var topdir = map.Substring(0, map.LastIndexOf("\\")).Replace(@"\\", @"\").TrimEnd("\\".ToCharArray());
                topdir = SpecialFolders.GetStandardFolderName(topdir);
                parseFolderPath(mapged, topdir);
            }

            foreach (var dir in dirs)
            {
                if (!String.IsNullOrEmpty(((SftFileSystemEntity)dir).MapTo))
                {
                    // Add access
                    // Add folders from access path
                    var addtopdir = ((SftFileSystemEntity)dir).MapTo.TrimEnd("\\".ToCharArray());
                    addtopdir = SpecialFolders.GetStandardFolderName(addtopdir);
                    // A directory with a MapTo becomes an entry whose value is its full name in
                    // the package. An existing key found case-insensitively is given the same
                    // value.
                    var index = mapged.Keys.ToList().FindIndex(p => string.Compare(p, addtopdir, StringComparison.OrdinalIgnoreCase) == 0);
                    if (index < 0)
                    {
                        mapged.Add(addtopdir, ((SftFileSystemEntity)dir).FullName);    //ADD ACCESS
                    }
                    else
                    {
                        mapged[addtopdir] = ((SftFileSystemEntity)dir).FullName;    //UPDATE ACCESS
                    }

                    // The parent is taken from the raw MapTo. C:\Tools\App gives C:\Tools, while a
                    // value with no backslash at all has no parent and is skipped.
                    index = ((SftFileSystemEntity)dir).MapTo.LastIndexOf(@"\");
                    if (index > 0)
                    {
                        // ADD TOP FROM ACCESS
                        addtopdir = ((SftFileSystemEntity)dir).MapTo.Substring(0, index).TrimEnd("\\".ToCharArray());
                        addtopdir = SpecialFolders.GetStandardFolderName(addtopdir);
                    }
                    else
                    {
                        continue;
                    }
                    parseFolderPath(mapged, addtopdir);
                }
            }

            var count = (Int32)mapged.Count;
            for (var i = 0; i < count; i++)
            {
                // Entries still without a source under the mount token get one derived from the
                // key. For example, %SFT_MNT%\App with an empty value gets ExtractPath followed by
                // \App.
                if (String.IsNullOrEmpty(mapged.Values[i]) && mapged.Keys[i].Contains("%SFT_MNT%"))
                {
                    mapged[mapged.Keys[i]] = mapged.Keys[i].Replace("%SFT_MNT%", ExtractPath);
                }
            }

            // Adding icons
            if (EntitiesContainer.OsdFiles != null && EntitiesContainer.OsdFiles.Count > 0)
            {
                foreach (var file in EntitiesContainer.OsdFiles)
                {
                    foreach (var link in file.MgmtShortcutList)
                    {
                        // Every shortcut from each loaded OSD is also collected into
                        // appvShortcuts.
                        appvShortcuts.Add(link);
                        
                        string path;
                        if (link.Location.StartsWith("%"))
                        {
                            path = SpecialFolders.GetStandardFolderName(link.Location);
                        }
                        else
                        {
                            path = link.Location;
                        }

                        // A shortcut folder not mapped yet is added with an empty source, and its
                        // parent is registered through parseFolderPath. A path with no backslash
                        // passes an empty parent.
                        if (!mapged.Keys.Contains(path))
                        {
                            mapged.Add(path.ToString(), string.Empty);

                            var topdir = "";
                            var index = path.LastIndexOf(@"\");
                            if (index > 0)
                            {
                                topdir = path.Substring(0, index).TrimEnd("\\".ToCharArray());
                                topdir = SpecialFolders.GetStandardFolderName(topdir);
                            }
                            parseFolderPath(mapged, topdir);
                        }
                    }
                }
            }

            // The keys are copied into an array so the loop below does not run over the live key
            // collection of mapged, which is passed to findSubDirs.
            var keys = new String[mapged.Keys.Count];
            mapged.Keys.CopyTo(keys,0);

            // Keys without a backslash, such as %SFT_MNT% or C:, are the roots. Each one becomes a
            // top-level Dir in LocalDrivers.
            foreach (var drive in keys.Where(r => !r.Contains(@"\")))
            {
                Dir local;
                // Create drive
                if (drive.ToUpper() == "%SFT_MNT%")
                {
                    // The mount root keeps the raw token in Path and gets ExtractPath as Cp.
                    // IsExpanded is 1 when any key lies below the root. Si is 3 when ScAttributes
                    // has no flag other than Transparent, so none or Transparent alone gives 3,
                    // and any other flag gives 2.
                    local = new Dir
                    {
                        Dirs = new List<Dir>(),
                        Files = new List<Tordadex.Sft.DiffSettings.File>(),
                        ID = string.Format("{0}\\", drive).ToLower(),
                        Include = 1,
                        IsExpanded = mapged.Keys.ToList().FindIndex(p => p.ToUpper().Contains(String.Format("{0}\\", drive).ToUpper())) < 0 ? 0 : 1,
                        Path = string.Format("{0}\\", drive),
                        Si = ((EntitiesContainer.Entities.FileSystem.ScAttributes | SoftricityAttribs.Transparent) == SoftricityAttribs.Transparent) ? (byte)3 : (byte)2,
                        Cp = ExtractPath
                    };
                }
                else
                {
                    // Other roots use the standardized folder name in Path and set no Cp. Their
                    // ID, IsExpanded and Si follow the same rules as the mount root.
                    local = new Dir
                    {
                        Dirs = new List<Dir>(),
                        Files = new List<Tordadex.Sft.DiffSettings.File>(),
                        ID = string.Format("{0}\\", drive).ToLower(),
                        Include = 1,
                        IsExpanded = mapged.Keys.ToList().FindIndex(p => p.ToUpper().Contains(String.Format("{0}\\", drive).ToUpper())) < 0 ? 0 : 1,
                        Path = string.Format("{0}\\", SpecialFolders.GetStandardFolderName(drive)),
                        Si = ((EntitiesContainer.Entities.FileSystem.ScAttributes | SoftricityAttribs.Transparent) == SoftricityAttribs.Transparent) ? (byte)3 : (byte)2
                    };
                }

                findSubDirs(drive, local, mapged, outputFolder, pkgName);

                diffFile.LocalDrivers.Dirs.Add(local);
            }

            // The service list is always created, even when GetServices returns null, so the
            // serialized file has an empty services section instead of none.
            diffFile.Services = new Services();
            var services = GetServices();
            if (services != null)
            {
                foreach (var service in services)
                {
                    var displayName = service.GetValue("DisplayName") as String;
                    var descrition = service.GetValue("Description") as String;
                    int startInt;
                    // A missing or non-numeric Start value parses to 0. The start mode text is
                    // empty only when Start is absent; otherwise it is the StartupType name in
                    // flags format.
                    int.TryParse(Convert.ToString(service.GetValue("Start")), out startInt);
                    var start = service.GetValue("Start") != null ? ((StartupType)startInt).ToString("F") : string.Empty;
                    var username = service.GetValue("ObjectName") as String;
                    // ErrorControl is read with as String, so any value that is not a string
                    // becomes null and is written as an empty string.
                    var errorControl = service.GetValue("ErrorControl") as String;
                    var imagePath = service.GetValue("ImagePath") as String;

                    // A NullReferenceException while building one entry logs an error and skips
                    // only that service. The rest are still added.
                    try
                    {
                        var serv = new Tordadex.Sft.DiffSettings.Service
                                   {
                                       Name = service.ShortName,
                                       Description = descrition,
                                       DisplayName = displayName,
                                       Si = 3,
                                       StartMode = start,
                                       ErrorControl = errorControl != null ? errorControl : string.Empty,
                                       PathName = SpecialFolders.GetStandardFolderName(imagePath),
                                       Incl = true
                                   };
                        diffFile.Services.Service.Add(serv);
                    }
                    catch (NullReferenceException)
                    {
                        Log.Error("Services corrupted");
                    }
                }
            }

            // The diff is written as outputFolder\pkgName.dxml, for example C:\out\App.dxml.
            diffFile.Serialize(string.Format("{0}\\{1}.dxml", outputFolder, pkgName));
        }
        #endregion save      
    }
}
