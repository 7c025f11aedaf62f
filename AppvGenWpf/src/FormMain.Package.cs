using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using AppvGenWpf.AdditionalForms;
using AppvGenWpf.Configurations;
using AppvGenWpf.Licensing;
using AppvGenWpf.Threading;
using BusinessLayer.Common.Messaging;
using Tordadex.Sft;
using Tordadex.Sft.Debug;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.Utils;
using Tordadex.Sft.WpfHelpers;

namespace AppvGenWpf
{
    /// <summary>
    /// The main window's package jobs: open, new, save, close, exit, extract, the command-line run,
    /// and the handlers of the window's own controls.
    /// </summary>
    public partial class FormMain
    {
        private bool autoSaveMode;

        /// <summary>True once a package, OSD file or capture diff has finished loading.</summary>
        public bool IsOpened { get; set; }

        private List<ConnectProperty> ConnProperties
        {
            get { return connProperties; }
        }

        /// <summary>
        /// The package file's size in bytes. Zero when none is loaded; updateStatistics then sums
        /// the file sizes instead.
        /// </summary>
        private long SftLength
        {
            get { return sftSize; }
            set { sftSize = value; }
        }

        #region Open

        /// <summary>
        /// Opens an .sft package, an .osd file or (any other extension) a capture diff: the menu's
        /// Open and the command line's file.
        /// </summary>
        private void OpenFile(string file)
        {
            openFileDialog.FileName = file;
            // A name without an extension goes to the diff branch.
            string extansions = System.IO.Path.GetExtension(file);
            // Clears the previous package first, so none of its state mixes with the file being
            // loaded.
            ClearSolution();
            IsOpened = false;
            if (extansions.Equals(".sft", StringComparison.CurrentCultureIgnoreCase))
            {
                LoadSft(file, false);
            }
            else if (extansions.Equals(".osd", StringComparison.CurrentCultureIgnoreCase))
            {
                LoadOsdFile(file);
            }
            else
            {
                LoadDiffFile(file);
            }
            // The loads run on workers, so this line runs before they finish. A freshly opened
            // file counts as saved.
            IsSaved = true;
        }

        /// <summary>
        /// Parses the package on the load worker, then asks for the OSD files beside it. A reload
        /// (after a save) reports the save instead of the load.
        /// </summary>
        private void LoadSft(string file, bool isReload)
        {
            BindingHelper.Instance.OpenedFileName = file;
            if (isReload)
            {
                // The package just saved is read again from the output folder.
                BindingHelper.Instance.OutputFolder = Path.GetDirectoryName(file);
                BindingHelper.Instance.SftName = Path.GetFileNameWithoutExtension(file);
            }
            // Only an empty name is replaced. After OpenFile's ClearSolution it is empty, so an
            // opened package takes the file's name; a name that is already set is kept.
            if (string.IsNullOrEmpty(BindingHelper.Instance.PackageName))
            {
                BindingHelper.Instance.PackageName = Path.GetFileNameWithoutExtension(file);
            }
            // The stream is not closed here: the parser and the load worker still read it after
            // this method returns.
            var stream = File.OpenRead(file);
            sftParser = new SftParser(stream);
            SftLength = stream.Length;
            BindingHelper.Instance.CanExtract = true;

            saveAsFileMenuItem.IsEnabled = true;
            closeFileMenuItem.IsEnabled = true;
            // A cancel flag left set by an earlier job, for example the close in Window_Closing,
            // would otherwise stop the new worker.
            BgWorkers.Instance.TreadCancel = false;
            LoadSftBgWorker();
            loadSftBgWorker.RunWorkerAsync(new object[] { stream, isReload });
            // Runs on this thread while the worker parses the package.
            findLinkedOsd(file, EntitiesContainer.OsdFiles, file, isReload);
        }

        private void LoadOsdFile(string file)
        {
            BindingHelper.Instance.OpenedFileName = file;
            saveAsFileMenuItem.IsEnabled = true;
            closeFileMenuItem.IsEnabled = true;
            BgWorkers.Instance.TreadCancel = false;
            LoadOsdBgWorker();
            loadOsdBgWorker.RunWorkerAsync(new object[] { file, Path.GetDirectoryName(file), false });
        }

        /// <summary>
        /// Loads a capture diff (the snapshot wizard's result or a saved .dxml). The package name
        /// and asset folder come from the command line, else from the window, else from the file
        /// name under the mount drive.
        /// </summary>
        internal void LoadDiffFile(string file)
        {
            BindingHelper.Instance.OpenedFileName = file;
            // The command line wins over the window's values.
            var packageName = CommandLineArguments.PackageName ?? BindingHelper.Instance.PackageName;
            var assetDir = CommandLineArguments.AssetDir ?? BindingHelper.Instance.AssetDir;
            // Example: Sft_mntDrive "Q:\" and the file "C:\caps\App1.dxml" with no package name
            // give "Q:\App1".
            if (string.IsNullOrEmpty(assetDir))
            {
                assetDir = Path.Combine(GeneralConfig.Sft_mntDrive,
                                        string.IsNullOrEmpty(packageName) ? Path.GetFileNameWithoutExtension(file) : packageName);
            }
            // Both are set, so the special folders and the window agree on the asset folder.
            SpecialFolders.AssetDir = assetDir;
            BindingHelper.Instance.AssetDir = assetDir;

            saveAsFileMenuItem.IsEnabled = true;
            closeFileMenuItem.IsEnabled = true;
            BgWorkers.Instance.TreadCancel = false;
            LoadDiffBgWorker();
            loadDiffBgWorker.RunWorkerAsync(new[] { assetDir, packageName, file });
        }

        /// <summary>
        /// The command-line run (/save): once the input is loaded, it is saved under
        /// GeneralConfig.PathToExtract without a dialog, and the window then closes.
        /// </summary>
        private void saveIfArgumentSpec()
        {
            // AutoSaveMode makes this one-shot: once it is set, later load completions return here
            // and do not save a second time.
            if (!CommandLineArguments.SaveAfterLoad || AutoSaveMode)
            {
                return;
            }
            // The package's OSD files load on workers of their own: the save waits for them.
            if (loadOsdBgWorker != null && loadOsdBgWorker.IsBusy)
            {
                // The call is queued again at Background priority until the OSD worker ends, so
                // the UI thread is not blocked while it waits.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)saveIfArgumentSpec);
                return;
            }
            // This is set before Save As, so re-entry returns above and Window_Closing skips the
            // save prompt.
            AutoSaveMode = true;
            saveAsFileMenuItem_Click(this, null);
        }

        #endregion

        #region New, close, exit

        private void newFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!AskToSave())
            {
                return;
            }
            ClearSolution();
            // The wizard tab may have been taken out of the control; it is put back as the first
            // tab.
            if (mainTabControl.Items.Contains(wizardTab) == false)
                mainTabControl.Items.Insert(0, wizardTab);
            mainTabControl.SelectedItem = wizardTab;
        }

        private void closeFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (AskToSave())
            {
                ClearSolution();
            }
        }

        private void exitFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Asks whether to save a changed package. Returns false when the current one stays: the
        /// user cancelled, or chose to save (the package is then cleared once the save is done).
        /// </summary>
        private bool AskToSave()
        {
            // Nothing needs asking when the package is already saved or nothing is open.
            if (IsSaved || !IsOpened)
            {
                return true;
            }
            var form = new SaveForm(Messages.GetText("SAV_CHA"), Title) { Owner = this };
            form.ShowDialog();
            if (form.IsCanceled)
            {
                return false;
            }
            if (form.DialogResult == true)
            {
                newPackageFormCommandSelected = true;
                saveMenuItem_Click(this, null);
                // The save runs on a worker that reads EntitiesContainer; clearing now would empty
                // the package while it is being saved.
                return false;
            }
            // The user chose not to save: the package may be dropped.
            return true;
        }

        /// <summary>
        /// Asks to save a changed package (a run from the command line saves by itself), stops the
        /// running jobs and keeps the settings and, if asked for, the window's size.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The command-line run and the testing mode close without asking.
            if (!IsSaved && IsOpened && !AutoSaveMode && !CommandLineArguments.TestingMode)
            {
                var form = new SaveForm(Messages.GetText("SAV_CHA"), Title) { Owner = this };
                form.ShowDialog();
                // Both Cancel and Yes keep the window open for now.
                if (form.IsCanceled || form.DialogResult == true)
                {
                    e.Cancel = true;
                    if (form.DialogResult == true)
                    {
                        saveMenuItem_Click(this, null);
                        // The save runs on a worker: the window closes once it has saved.
                        foreach (var worker in new[] { savePackageBgWorker, saveSingleOsdBgWorker }.Where(w => w != null && w.IsBusy))
                        {
                            worker.RunWorkerCompleted += (s, args) => { if (args.Error == null && !args.Cancelled) Close(); };
                        }
                    }
                    return;
                }
            }

            // Tells the running workers to stop.
            BgWorkers.Instance.TreadCancel = true;
            // Only a normal window's size is kept, since a maximized window's actual size is not
            // the size it returns to.
            if (GeneralConfig.RememberWSize && WindowState == WindowState.Normal)
            {
                Properties.Settings.Default.Heigth = ActualHeight;
                Properties.Settings.Default.Width = ActualWidth;
                Properties.Settings.Default.Save();
            }
            // The settings are saved on every close, not only after the options dialog.
            GeneralConfig.Save();
        }

        /// <summary>
        /// Empties the window and the shared package state: no package, OSD or diff is open.
        /// </summary>
        private void ClearSolution()
        {
            // A null Entities is what saveMenuItem_Click and the extract command test to see that
            // no package is open.
            EntitiesContainer.Entities = null;
            // An empty list rather than null, since the OSD list is enumerated and added to
            // without a null check.
            EntitiesContainer.OsdFiles = new List<SoftPkg>();
            sftLoaded = diffLoaded = osdLoaded = filesExtracted = false;
            SftLength = 0;
            IsOpened = false;
            iconsArray = new List<LnkIcons>();
            tmpIcons.Clear();
            appvShortcuts.Clear();
            historyUserNames.Clear();
            historyPcNames.Clear();
            historyDomainNames.Clear();

            var binding = BindingHelper.Instance;
            binding.PackageName = null;
            binding.OldPackageName = null;
            binding.SftName = null;
            binding.OpenedFileName = null;
            binding.OutputFolder = null;
            binding.AssetDir = null;
            binding.Comments = null;
            binding.PackageGuid = Guid.Empty;
            binding.SaveNewInstance = false;
            binding.SelectedOsd = null;
            binding.CanExtract = false;
            // Goes back to the configured default for the next package.
            binding.CreateMsiPackage = GeneralConfig.MSIGenerate;
            binding.LockedFiles.Clear();

            treeViewFiles.ItemsSource = null;
            treeViewRegistry.ItemsSource = null;
            treeViewOsdRegistry.ItemsSource = null;
            OsdTabControl.ItemsSource = null;
            // Items.Clear needs this list to be filled through Items: WPF throws while ItemsSource
            // is set.
            listViewServices.Items.Clear();
            clearServicesFields();
            if (wmiServices != null)
            {
                wmiServices.Clear();
            }

            addOsdBtn.IsEnabled = false;
            removeOsdBtn.IsEnabled = false;
            userModeOSDToggleButton.IsEnabled = false;
            expertModeOSDToggleButton.IsEnabled = false;
            OsdTabControl.IsEnabled = false;
            OsdTabUserMode.IsEnabled = false;
            OsdContentPresenterTabControl.IsEnabled = false;
            ChangeEnableOSDGeneralAdvanced(false);
            // The asset folder stays editable with nothing open, so it can be set before a new
            // package.
            assetDirTB.IsEnabled = true;
            browseAssetDirBtn.IsEnabled = true;
            btStartPropertiesSearch.IsEnabled = false;
            checkBoxRegistryOverride.IsEnabled = false;
            buttonServicesAdd.IsEnabled = false;
            groupBoxServices.IsEnabled = false;
            saveAsFileMenuItem.IsEnabled = false;
            closeFileMenuItem.IsEnabled = false;

            // Shows zero counts now that the containers are empty.
            updateStatistics();
            binding.RefreshSaveMenuItemEnabled();
            IsSaved = true;
        }

        #endregion

        #region Save and extract

        /// <summary>
        /// Saves the open OSD file alone, or the package into the output folder (Save As when none
        /// is set): the package's files are extracted first on a worker of their own, which the save
        /// worker waits for.
        /// </summary>
        private void saveMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // No second save starts while one is running.
            if (BgWorkers.Instance.SavePkgBgwRunning || BgWorkers.Instance.SaveOsdBgwRunning)
            {
                return;
            }
            // No package is loaded, only OSD files: the selected OSD, else the first one, is saved
            // on its own.
            if (EntitiesContainer.Entities == null)
            {
                var osd = (OsdTabControl.SelectedItem as SoftPkg) ?? EntitiesContainer.OsdFiles.FirstOrDefault();
                if (osd == null)
                {
                    return;
                }
                BgWorkers.Instance.TreadCancel = false;
                BgWorkers.Instance.InProgressTitle = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("InProgressWindowAddTitleOSDSave");
                SaveSingleOsdBgWorker();
                saveSingleOsdBgWorker.RunWorkerAsync(osd);
                return;
            }
            // With no output folder, Save As asks for one instead.
            if (string.IsNullOrEmpty(outputFolderTB.Text))
            {
                saveAsFileMenuItem_Click(sender, e);
                return;
            }

            // Does nothing if the folder already exists.
            Directory.CreateDirectory(outputFolderTB.Text);
            BindingHelper.Instance.OutputFolder = outputFolderTB.Text;
            // The .sft file takes the package name unless it already has a name of its own.
            var sftName = string.IsNullOrEmpty(BindingHelper.Instance.SftName) ? BindingHelper.Instance.PackageName : BindingHelper.Instance.SftName;
            BindingHelper.Instance.SftName = sftName;

            BgWorkers.Instance.TreadCancel = false;
            // ExtractFilesBgW_RunWorkerCompleted sets this again when extraction fails or is
            // cancelled.
            BgWorkers.Instance.ExtractFilesTerminated = false;
            // Extraction runs only for a loaded .sft whose files are not on disk yet, and never
            // twice at once.
            if (sftLoaded && !filesExtracted && (extractFilesBgWorker == null || !extractFilesBgWorker.IsBusy))
            {
                ExtractFilesBgWorker();
                extractFilesBgWorker.RunWorkerAsync(BindingHelper.Instance.OpenedFileName);
            }

            SavePackageBgWorker();
            // Order of the arguments: output folder, .sft name, package name, comments.
            savePackageBgWorker.RunWorkerAsync(new[] { outputFolderTB.Text, sftName, BindingHelper.Instance.PackageName, commentsTB.Text });
        }

        /// <summary>
        /// Writes the package's files where its entities point (under the extract folder), so the
        /// generator can read them.
        /// </summary>
        private void ExtractFilesBgWorker()
        {
            extractFilesBgWorker = new BackgroundWorker();
            extractFilesBgWorker.DoWork += ExtractFilesBgW_DoWork;
            extractFilesBgWorker.RunWorkerCompleted += ExtractFilesBgW_RunWorkerCompleted;
            extractFilesBgWorker.WorkerSupportsCancellation = true;
        }

        private void ExtractFilesBgW_DoWork(object sender, DoWorkEventArgs e)
        {
            // A stream of its own, so this worker and the load worker do not share one read
            // position.
            using (var stream = File.OpenRead((string)e.Argument))
            {
                var parser = new SftParser(stream);
                Guid packageGuid;
                // The package must be parsed before its files can be extracted.
                parser.Process(out packageGuid);
                EntitiesContainer.ExtractFiles(parser);
            }
            // The cancel flag is read only once extraction ends, so it marks the result as
            // cancelled without stopping the work. An exception reaches the completed handler as
            // e.Error.
            if (BgWorkers.Instance.TreadCancel)
            {
                e.Cancel = true;
            }
        }

        private void ExtractFilesBgW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On error or cancel filesExtracted stays false, so the next save extracts again.
            if (e.Error != null || e.Cancelled)
            {
                if (e.Error != null)
                {
                    Log.Error(e.Error.Message);
                }
                BgWorkers.Instance.ExtractFilesTerminated = true;
            }
            else
            {
                filesExtracted = true;
            }
            // The field still refers to the disposed worker; its IsBusy is false, so the check in
            // saveMenuItem_Click starts a new one.
            extractFilesBgWorker.Dispose();
        }

        /// <summary>
        /// Extracts the package's whole file system into a folder the user picks, one file at a
        /// time as Export folder does, so the evaluation limit applies the same way.
        /// </summary>
        private void extractFilesToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!sftLoaded || EntitiesContainer.Entities == null)
            {
                return;
            }
            // Unlicensed use stops once the extract count has reached the limit.
            if (!TordadexLicense.Details.IsLicensed && extractedFilesCount >= TordadexLicense.ExtractFilesLimit)
            {
                new LicenseForm("Import Export Files") { Owner = this }.ShowDialog();
                return;
            }
            if (folderBrowserExtractPath.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            // sftLoaded holds, so the opened file is the .sft package.
            using (var stream = File.OpenRead(BindingHelper.Instance.OpenedFileName))
            {
                var parser = new SftParser(stream);
                Guid packageGuid;
                parser.Process(out packageGuid);
                var root = EntitiesContainer.Entities.FileSystem;
                var destination = ExportDestination(Path.Combine(folderBrowserExtractPath.SelectedPath, root.Name), folderBrowserExtractPath);
                // Null: the user chose Ignore or Cancel.
                if (destination == null)
                {
                    return;
                }
                Directory.CreateDirectory(destination);
                // The export runs on the UI thread, so the window does not respond until it ends.
                Cursor = Cursors.Wait;
                ExportFolder(destination, root, parser);
                Cursor = null;
                Log.Info(string.Format(Messages.GetText("EXP_TO_SUC_FIN"), destination));
            }
        }

        /// <summary>
        /// The folder an export writes into, asked for when it exists already: Merge writes into it,
        /// Overwrite empties it first, Change folder picks another place for it; null when nothing is
        /// to be written (Ignore, Cancel).
        /// </summary>
        private string ExportDestination(string destination, System.Windows.Forms.FolderBrowserDialog picker)
        {
            // The loop asks again for as long as the chosen folder exists. After Overwrite the
            // folder is gone and the loop ends. A folder picked through Change that also exists is
            // asked about again.
            while (Directory.Exists(destination))
            {
                new DirectoryExistDialog(destination) { Owner = this }.ShowDialog();
                switch (DirectoryExistsDialogModel.Instance.Action)
                {
                    case DirExistAction.ActionMerge:
                        return destination;
                    case DirExistAction.ActionOverride:
                        // Deletes the folder with all its contents.
                        Directory.Delete(destination, true);
                        break;
                    case DirExistAction.ActionChange:
                        if (picker.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        {
                            return null;
                        }
                        // Keeps the last folder's name: picking "D:\out" for "C:\x\Root" gives
                        // "D:\out\Root".
                        destination = Path.Combine(picker.SelectedPath, Path.GetFileName(destination));
                        break;
                    default:
                        return null;
                }
            }
            return destination;
        }

        /// <summary>
        /// After the package is renamed, its OSD files name it and its icon folder.
        /// </summary>
        private void CheckOsdIconPathes()
        {
            updateOsd(BindingHelper.Instance.PackageName, BindingHelper.Instance.SftName, true);
        }

        #endregion

        #region Window and general tab

        private void updateStatistics(string fileName = "")
        {
            var binding = BindingHelper.Instance;
            var entities = EntitiesContainer.Entities;
            // Only an existing .sft file's size is taken; any other file keeps the current size.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName) && Path.GetExtension(fileName).Equals(".sft", StringComparison.OrdinalIgnoreCase))
            {
                SftLength = new FileInfo(fileName).Length;
            }
            var files = entities != null && entities.FileSystem != null ? EntitiesContainer.GetAllSubFiles(entities.FileSystem) : new List<SftFileEntity>();
            binding.FilesCount = (ulong)files.Count;
            binding.FoldersCount = entities != null && entities.FileSystem != null ? (ulong)EntitiesContainer.GetAllSubDirectories(entities.FileSystem).Count : 0;
            // A package file of 5,000,000 bytes shows 5,000,000. With no package (0), files of
            // 100, 200 and 300 bytes show 600.
            binding.Size = SftLength > 0 ? SftLength : files.Sum(f => f.Size);
            var keys = entities != null ? EntitiesContainer.GetAllKeys() : new List<SftKeyEntity>();
            binding.RegKeys = (ulong)keys.Count;
            // Counts values only; other entries under a key are left out.
            binding.RegValues = (ulong)keys.Sum(k => k.RegisterEntities.Count(r => r is SftValueEntity));
            binding.ServicesCount = entities != null ? GetServices().Count : 0;
            var osdFiles = EntitiesContainer.OsdFiles ?? new List<SoftPkg>();
            binding.DscCount = osdFiles.Count;
            // An OSD without a Dependency counts no scripts.
            binding.ScriptCount = osdFiles.Sum(o => o.Dependency != null ? o.Dependency._scripts.Count : 0);
            binding.UpdateProperties();
        }

        private void generalManiTab_GotFocus(object sender, RoutedEventArgs e)
        {
            updateStatistics();
        }

        private void browseOutputFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            if (outputFolderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                outputFolderTB.Text = outputFolderDlg.SelectedPath;
            }
        }

        private void outputFolderTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            BindingHelper.Instance.RefreshSaveMenuItemEnabled();
        }

        private void browseAssetDirBtn_Click(object sender, RoutedEventArgs e)
        {
            if (assetDirDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                assetDirTB.Text = assetDirDlg.SelectedPath;
                IsSaved = false;
            }
        }

        private void assetDirTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            SpecialFolders.AssetDir = assetDirTB.Text;
        }

        private void assetDirTB_KeyUp(object sender, KeyEventArgs e)
        {
            IsSaved = false;
        }

        private void generateNewGuid_Click(object sender, RoutedEventArgs e)
        {
            BindingHelper.Instance.PackageGuid = Guid.NewGuid();
            IsSaved = false;
        }

        /// <summary>
        /// A typed GUID is taken once it parses.
        /// </summary>
        private void guidTB_KeyUp(object sender, KeyEventArgs e)
        {
            Guid guid;
            // The comparison keeps keys that leave the GUID unchanged, such as arrows, from
            // marking the package unsaved.
            if (Guid.TryParse(guidTB.Text, out guid) && guid != BindingHelper.Instance.PackageGuid)
            {
                BindingHelper.Instance.PackageGuid = guid;
                IsSaved = false;
            }
        }

        /// <summary>
        /// Keys from the selected tab's content reach the window, not the tab item (only its header
        /// does): Ctrl+F opens the search of the files or registry tab.
        /// </summary>
        private void mainTabControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.OriginalSource is TabItem)
            {
                return;
            }
            if (filesMainTab.IsSelected)
            {
                filesMainTab_KeyDown(sender, e);
            }
            else if (registryMainTAb.IsSelected)
            {
                registryMainTAb_KeyDown(sender, e);
            }
        }

        private void specialFolderListMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new SpecialFoldersList { Owner = this }.ShowDialog();
        }

        private void optionsStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new OptionsWindow { Owner = this }.ShowDialog();
            // Taken over after any close of the dialog; after Cancel the value is the old one.
            BindingHelper.Instance.DebugAutoScroll = GeneralConfig.LogAutoScroll;
        }

        private void miAps_Click(object sender, RoutedEventArgs e)
        {
            OpenLink(GeneralConfig.ApsPage);
        }

        private void EvaluationLicenceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new LicenseForm { Owner = this }.ShowDialog();
            if (TordadexLicense.Details.IsLicensed)
            {
                EvaluationLicenceMenuItem.Visibility = Visibility.Collapsed;
                BuyNowMenuItem.Visibility = Visibility.Collapsed;
            }
        }

        private void BuyNowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenLink(GeneralConfig.BuyNowLink);
        }

        private void OpenLink(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            try
            {
                // A URL or a file path opens in its default program. A failure is logged and not
                // thrown.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message + " " + url);
            }
        }

        #endregion

        #region OSD tab

        private void osdMainTab_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selects the first OSD file when none is selected.
            if (OsdTabControl.SelectedIndex < 0 && OsdTabControl.Items.Count > 0)
            {
                OsdTabControl.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The OSD file tabs: the selected file is shown (the selection events of the controls
        /// inside bubble up here too and are left alone).
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != OsdTabControl)
            {
                return;
            }
            BindingHelper.Instance.SelectedOsd = OsdTabControl.SelectedItem as SoftPkg;
            listBoxOsdFiles_SelectedIndexChanged(sender, e);
        }

        private void ChangeEnableOSDGeneralAdvanced(bool enable)
        {
            stackPanel1.IsEnabled = enable;
            OsdTabUserMode.IsEnabled = enable;
        }

        /// <summary>
        /// Shows or hides the columns of the grid whose header is one of the given texts.
        /// </summary>
        private void changeColumnsVisibility(DataGrid dataGrid, string[] headers, bool visible)
        {
            foreach (var column in dataGrid.Columns.Where(c => headers.Contains(c.Header as string)))
            {
                column.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A grid shows a collection of the selected OSD file, folder or key: an edit begun on the
        /// previous one ends with it, and the expert columns follow the expert mode.
        /// </summary>
        private void dataGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((DataGrid)sender).CancelEdit();
            // Null event args: only the expert column visibility is updated.
            ExpertMode_Changed(sender, null);
        }

        private void addOsdBtn_Click(object sender, RoutedEventArgs e)
        {
            var packageName = BindingHelper.Instance.PackageName;
            var osd = new SoftPkg
            {
                Guid = Guid.NewGuid().ToString().ToUpper(),
                Name = OSDtemplate.DefaultName,
                Version = OSDtemplate.DefaultPackageVersion,
                Dependency = new Dependency { ClientVersion = new ClientVersion { Version = OSDtemplate.DefaultSoftGridVersion } },
                Implementation = new Implementation(),
                Package = new Package { Name = packageName },
                MgmtShortcutList = new ObservableCollection<Shortcut>(),
                MgmtFileAssociation = new MgmtFileAssociation(),
                IconsFolder = string.IsNullOrEmpty(outputFolderTB.Text) ? GeneralConfig.TempFolder : outputFolderTB.Text
            };
            // For SftName "App1" this gives DefaultServerHref followed by "/App1.sft". Without an
            // SftName the package name is used.
            osd.Implementation.CodeBase.HRef = string.Format("{0}/{1}.sft", OSDtemplate.DefaultServerHref,
                                                             string.IsNullOrEmpty(BindingHelper.Instance.SftName) ? packageName : BindingHelper.Instance.SftName);
            osd.Implementation.CodeBase.SysGuardFile = string.Format("{0}\\{1}", SpecialFolders.AssetFolder, OSDtemplate.DefaultSysGuardFile);
            osd.Implementation.VirtualEnv.TerminateChildren = "FALSE";
            osd.Implementation.VM = new VM { Value = "Win32", SubSystem = new SubSystem { Value = "windows" } };
            // The file name follows the OSD's name.
            osd.FileName = osd.Name + ".osd";

            EntitiesContainer.OsdFiles.Add(osd);
            // The list does not report changes, so the source is reset to make the control read it
            // again.
            OsdTabControl.ItemsSource = null;
            OsdTabControl.ItemsSource = EntitiesContainer.OsdFiles;
            OsdTabControl.IsEnabled = true;
            OsdTabUserMode.IsEnabled = true;
            OsdContentPresenterTabControl.IsEnabled = true;
            // Selected only after the source is set, so the new item is there to select.
            OsdTabControl.SelectedItem = osd;
            removeOsdBtn.IsEnabled = true;
            ChangeEnableOSDGeneralAdvanced(true);
            BindingHelper.Instance.RefreshSaveMenuItemEnabled();
            updateStatistics();
            IsSaved = false;
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
            IsSaved = false;
        }

        private void osdName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only typed changes count; text set by the binding when another OSD is shown does not
            // mark the package unsaved.
            if (((TextBox)sender).IsKeyboardFocused)
            {
                IsSaved = false;
            }
        }

        private void hrefTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a change the user makes counts; a selection set by the binding does not.
            if (hrefTypeComboBox.IsKeyboardFocusWithin)
            {
                IsSaved = false;
            }
        }

        private const string QuickLaunchLocation = @"%CSIDL_APPDATA%\Microsoft\Internet Explorer\Quick Launch";

        /// <summary>
        /// The user mode's shortcut boxes: a checked box adds the application's shortcut at that
        /// place, a cleared one removes the shortcuts there.
        /// </summary>
        private void userModeShortcutOSDCheckBox_Clicked(object sender, RoutedEventArgs e)
        {
            var osd = OsdTabControl.SelectedItem as SoftPkg;
            if (osd == null)
            {
                return;
            }
            var box = (CheckBox)sender;
            string location = box == quickLaunchOSDCheckBox ? QuickLaunchLocation
                              : box == sendToOSDCheckBox ? "%CSIDL_SENDTO%"
                              : box == desktopOSDCheckBox ? "%CSIDL_DESKTOPDIRECTORY%"
                              : StartMenuLocation();
            // The start menu box matches every start menu and programs folder, common ones
            // included, by substring. The desktop box also matches the common desktop.
            Func<Shortcut, bool> atPlace = box == startMenuOSDCheckBox
                                               ? (Func<Shortcut, bool>)(s => IsStartMenuLocation(s.Location))
                                               : s => s.Location.Equals(location, StringComparison.CurrentCultureIgnoreCase)
                                                      || (box == desktopOSDCheckBox && s.Location.Equals("%CSIDL_COMMON_DESKTOPDIRECTORY%", StringComparison.CurrentCultureIgnoreCase));
            // The list is copied before removing. Removing first also keeps a re-checked box from
            // adding a second shortcut.
            foreach (var shortcut in osd.MgmtShortcutList.Where(atPlace).ToList())
            {
                osd.MgmtShortcutList.Remove(shortcut);
            }
            if (box.IsChecked == true)
            {
                // The template is taken after the removal. If the only shortcut was at this place,
                // the name-based defaults below are used.
                var template = osd.MgmtShortcutList.FirstOrDefault();
                osd.MgmtShortcutList.Add(new Shortcut
                {
                    Location = location,
                    FileName = template != null ? template.FileName : osd.Name + ".lnk",
                    Display = template != null ? template.Display : osd.Name,
                    Icon = template != null ? template.Icon : null,
                    Overridden = "TRUE"
                });
            }
            IsSaved = false;
        }

        private void startMenuOSDTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var osd = OsdTabControl.SelectedItem as SoftPkg;
            // Only when the user types and the start menu box is checked.
            if (osd == null || !startMenuOSDTextBox.IsKeyboardFocused || startMenuOSDCheckBox.IsChecked != true)
            {
                return;
            }
            foreach (var shortcut in osd.MgmtShortcutList.Where(s => IsStartMenuLocation(s.Location)))
            {
                // Moves every start menu shortcut to the typed folder.
                shortcut.Location = StartMenuLocation();
            }
            IsSaved = false;
        }

        /// <summary>
        /// The start menu folder as DisplayOsd shows it, back in the OSD's form: "Programs\App"
        /// is %CSIDL_PROGRAMS%\App, "App" is %CSIDL_STARTMENU%\App.
        /// </summary>
        private string StartMenuLocation()
        {
            // Spaces and outer backslashes go first: " \Programs\App\ " becomes "Programs\App".
            var path = startMenuOSDTextBox.Text.Trim().Trim('\\');
            if (path.Equals("Programs", StringComparison.CurrentCultureIgnoreCase))
            {
                return "%CSIDL_PROGRAMS%";
            }
            if (path.StartsWith("Programs\\", StringComparison.CurrentCultureIgnoreCase))
            {
                return "%CSIDL_PROGRAMS%\\" + path.Substring("Programs\\".Length);
            }
            // An empty box gives the start menu itself.
            return path.Length == 0 ? "%CSIDL_STARTMENU%" : "%CSIDL_STARTMENU%\\" + path;
        }

        private static bool IsStartMenuLocation(string location)
        {
            // Contains rather than Equals, so subfolders match too.
            return location.Contains("%CSIDL_STARTMENU%") || location.Contains("%CSIDL_COMMON_STARTMENU%")
                   || location.Contains("%CSIDL_PROGRAMS%") || location.Contains("%CSIDL_COMMON_PROGRAMS%");
        }

        private void treeViewOsdRegistry_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A right click selects the item under the mouse, so the context menu acts on that
            // item.
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                treeViewItem.Focus();
            }
        }

        private void treeViewOsdRegistry_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    contextMenuOsdRegKeyRename_Click(sender, null);
                    break;
                case Key.Delete:
                    contextMenuOsdRegKeyDelete_Click(sender, null);
                    break;
            }
        }

        private void dataGridOsdRegistry_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Preview events arrive before the cell's editor gets the key. Keys typed into an
            // editor are left to it, so F2 and Delete do not rename or delete while editing.
            if (e.OriginalSource is TextBox)
            {
                return;
            }
            switch (e.Key)
            {
                case Key.F4:
                    contextMenuOsdRegValModify_Click(sender, null);
                    break;
                case Key.F2:
                    contextMenuOsdRegValRename_Click(sender, null);
                    break;
                case Key.Delete:
                    contextMenuOsdRegValDelete_Click(sender, null);
                    break;
            }
        }

        /// <summary>
        /// The tree item that holds the element (e.g. the text under the mouse), or null.
        /// </summary>
        private static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
            {
                // VisualTreeHelper.GetParent throws for elements that are not visuals, such as
                // text runs; those are followed through the logical tree.
                source = source is Visual || source is Visual3D ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            }
            return source as TreeViewItem;
        }

        #endregion

        #region Log panel

        public void ScrollLogToEnd()
        {
            // Render priority scrolls once the new item has been laid out. BeginInvoke also lets
            // other threads call this.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
            {
                if (ListView_1.Items.Count > 0)
                {
                    ListView_1.ScrollIntoView(ListView_1.Items[ListView_1.Items.Count - 1]);
                }
            }));
        }

        /// <summary>
        /// Opens the file the log is written to: log4net.config names it in the folder of
        /// GeneralConfig.LogFilePath.
        /// </summary>
        private void logFileLink_Click(object sender, RoutedEventArgs e)
        {
            // The file the first FileAppender actually writes; the configured path is used when
            // there is none.
            var file = log4net.LogManager.GetRepository().GetAppenders().OfType<log4net.Appender.FileAppender>().Select(a => a.File).FirstOrDefault();
            OpenLink(file ?? GeneralConfig.LogFilePath);
        }

        /// <summary>
        /// The package file that a "file is locked" warning names, or null.
        /// </summary>
        private static SftFileEntity LockedFileOf(CommonLog log)
        {
            if (log == null || log.Type != DebugInfoType.WARNING || string.IsNullOrEmpty(log.Step))
            {
                return null;
            }
            // The first locked file whose full name appears in the warning's text.
            return BindingHelper.Instance.LockedFiles.FirstOrDefault(file => log.Step.Contains(file.FullName));
        }

        private void ListView_1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var locked = LockedFileOf(ListView_1.SelectedItem as CommonLog) != null;
            RemoveLF.IsEnabled = locked;
            JumpToFile.IsEnabled = locked;
        }

        /// <summary>
        /// Takes the locked files of the selected warnings out of the package.
        /// </summary>
        private void RemoveLF_Click(object sender, RoutedEventArgs e)
        {
            // Copied first, since removing logs changes the selection during the loop.
            foreach (var log in ListView_1.SelectedItems.OfType<CommonLog>().ToList())
            {
                var file = LockedFileOf(log);
                if (file == null)
                {
                    continue;
                }
                file.Parent.RemoveFile(file);
                BindingHelper.Instance.LockedFiles.Remove(file);
                BindingHelper.Instance.Logs.Remove(log);
                IsSaved = false;
            }
            // The counts are updated once, after all removals.
            updateStatistics();
        }

        /// <summary>
        /// Shows the locked file of the selected warning in the files tab.
        /// </summary>
        private void JumpToFile_Click(object sender, RoutedEventArgs e)
        {
            var file = LockedFileOf(ListView_1.SelectedItem as CommonLog);
            if (file == null)
            {
                return;
            }
            // Order matters: the files tab, then the file's folder, then its row, then scrolling
            // to it.
            filesMainTab.IsSelected = true;
            file.Expand();
            file.Parent.IsSelected = true;
            dataGridFiles.SelectedItem = file;
            dataGridFiles.ScrollIntoView(file);
        }

        #endregion
    }
}
