/*
 * The main window's file explorer shows the package file system as a tree and lets the user add
 * folders to it. DisplayDirectoriesAndFiles binds the tree to the single file-system root held by
 * EntitiesContainer. The two context-menu handlers act on whichever SftDirEntity is selected in
 * that tree. They add a special-folder mapping or a plain new folder under it, and each handler
 * then clears IsSaved. The fields hold the window's state: load and extraction flags, progress
 * counters, background workers, file and folder dialogs, and "remember answer" flags.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AppvGenWpf.AdditionalForms;
using Tordadex.Sft;
using Tordadex.Sft.Process;
using Microsoft.Win32;
using log4net;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Tordadex.Sft.Utils;
using AppvGenWpf.OptionsExplorer.SubClasses;
using Tordadex.Sft.OptionsExplorer;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using ProgressBar = System.Windows.Controls.ProgressBar;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using SaveFileDialog = System.Windows.Forms.SaveFileDialog;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.ActionsPool.XML;
using Tordadex.Sft.ActionsPool;
using System.ServiceProcess;
using System.Windows.Threading;
using AppvGenWpf.OptionsExplorer.SubClasses.Functional;
using BusinessLayer.Common.Configurations;
using AppvGenWpf.VirtualRegistry;
using TAFactory.IconPack;

namespace AppvGenWpf
{
    public partial class FormMain : Window
    {
        #region Private properties

        private bool filesRememberAnswer;
        private bool folderRememberAnswer;
        private AppvGenWpf.AdditionalForms.DeleteDialogBox deleteDialogBox;
        private FormMain.Buffer buffer;
        private List<LnkIcons> iconsArray;
        private SftParser sftParser;

        /// <summary>
        /// Show that sft is loaded for outputting all packet content. 
        /// </summary>
        private bool sftLoaded;
        private bool diffLoaded;
        private bool osdLoaded;
        private long sftSize;
        private bool filesExtracted;
        private bool isSaved;

        private uint importedFilesCount;
        private uint extractedFilesCount;
        private uint exportedRegValuesCount;

        private string ExtractPath;

        private BackgroundWorker loadOsdBgWorker;
        private BackgroundWorker loadDiffBgWorker;
        private BackgroundWorker optExplorerBgWorker;
        private BackgroundWorker loadSftBgWorker;
        private BackgroundWorker saveSingleOsdBgWorker;
        private BackgroundWorker savePackageBgWorker;
        private BackgroundWorker loadOptExplorerBgWorker;
        private BackgroundWorker extractFilesBgWorker;
        private BackgroundWorker registryExportBG;
        private BackgroundWorker registryImportBG;

        private OpenFileDialog openFileDialog;
        private OpenFileDialog openFileDialog1;
        private OpenFileDialog openVirtualRegistryImportFileDialog;
        private OpenFileDialog openRuleFileDialog;
        private OpenFileDialog openTemplateFileDialog;
        private OpenFileDialog openFileDialogAddFiles;
        private OpenFileDialog dscOpenDialog;
        private FolderBrowserDialog folderBrowserExtractPath;
        private FolderBrowserDialog folderBrowserAssetDir;
        private FolderBrowserDialog folderBrowserSftMnt;
        private FolderBrowserDialog folderBrowseVFSDialog;
        private FolderBrowserDialog outputFolderDlg;
        private FolderBrowserDialog assetDirDlg;
        private SaveFileDialog saveRegistryKeyDialog;
        private SaveFileDialog saveSftFileDlg;

        private bool isExtractedFilesUsMenu;
        private bool isExtractToUserFolder;
        private bool newPackageFormCommandSelected;
        private double heighLog;

        #endregion

        #region Private fields

        private bool osdRememberAnswer;
        private bool regOSDKeyRememberAnswer;
        private ParsedRule.SectionCollection rules;
        private OptionsExplorer.PropertiesInspector SearchEntities;
        private ulong _counter;
        private long _progress;
        private long _parsedLength;
        private bool isReloadOptExplorer;
        private bool isReloadOsdBg;
        private bool isReloadSftBg;
        private bool regKeyRememberAnswer;
        private bool regValuesRememberAnswer;
        private List<WmiService> wmiServices;
        private bool servicesRememberAnswer;

        #endregion

        #region Files Explorer
        
        /// <summary>
        /// Replaces ItemsSource with a new one-element collection instead of changing the old one,
        /// so the tree rebuilds from the current root each time and shows only that root at top
        /// level.
        /// </summary>
        private void DisplayDirectoriesAndFiles()
        {
            //reset display
            treeViewFiles.ItemsSource = new ObservableCollection<Tordadex.Sft.Process.SftDirEntity>(
                new List<Tordadex.Sft.Process.SftDirEntity>() { Tordadex.Sft.EntitiesContainer.Entities.FileSystem });
        }

        /// <summary>
        /// Creates selected special folder under one in VFS
        /// </summary>
        private void ContextMenu_CreateVFSFolder_Click(object sender, RoutedEventArgs e)
        {
            // Continues only when the dialog is confirmed (ShowDialog returns true) and at least
            // one folder is chosen.
            SpecialFoldersList dlg = new SpecialFoldersList();
            if (dlg.ShowDialog() == true && dlg.SelectedFolders.Count > 0)
            {
                // With no tree selection, the chosen special folders are silently discarded.
                if (treeViewFiles.SelectedItem != null)
                {
                    // Tree items are expected to be SftDirEntity; a selected item of any other
                    // type makes this cast throw.
                    SftDirEntity selectedDir = (SftDirEntity)treeViewFiles.SelectedItem;

                    foreach (var itemFolder in dlg.SelectedFolders)
                    {
                        // Skips duplicates: key "AppData" gives MapTo "%AppData%", and if a child
                        // of the selected directory already has that mapping, Find returns it and
                        // no folder is added.
                        SftFileSystemEntity entity = selectedDir.FileSystemEntity.Find(x => x.MapTo == "%" + itemFolder.Key + "%");
                        if (entity == null)
                        {
                            // The null is cast to DirectoryInfo so the call resolves to the
                            // overload taking that type.
                            var newDir = Tordadex.Sft.EntitiesContainer.GetNewDir(selectedDir, (System.IO.DirectoryInfo)null);

                            // MapTo wraps the key in percent signs to match the duplicate check
                            // above. Name keeps the bare key and FullName takes the dialog's value
                            // for that key.
                            newDir.MapTo = "%" + itemFolder.Key + "%";
                            newDir.Name = itemFolder.Key;
                            newDir.FullName = itemFolder.Value;
                            newDir.IsMapped = true;

                            selectedDir.AddFolder(newDir, true);
                        }
                    }
                }
            }

            // Runs even when the dialog is cancelled or every folder was a duplicate, so those
            // cases still mark the package unsaved.
            IsSaved = false;
        }

        private void ContextMenu_CreateFolder_Click(object sender, RoutedEventArgs e)
        {
            // The new folder is created under the selected directory, so nothing happens without a
            // selection.
            if (treeViewFiles.SelectedItem != null)
            {
                SftDirEntity selectedDir = (SftDirEntity)treeViewFiles.SelectedItem;
                SftDirEntity newDir = Tordadex.Sft.EntitiesContainer.GetNewDir(selectedDir, (System.IO.DirectoryInfo)null);
                selectedDir.AddFolder(newDir, true);
                // Expands the parent so the new child is visible, and moves selection from the
                // parent to the new folder, which then opens in editing mode.
                selectedDir.IsExpanded = true;
                selectedDir.IsSelected = false;

                newDir.IsSelected = true;
                newDir.EditingMode = true;
            }

            // Set regardless of whether a folder was created.
            IsSaved = false;
        }
        #endregion
    }
}
