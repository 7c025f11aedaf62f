/*
 * Drives the start screen. Hover commands swap a description text and record which area is
 * highlighted, and leaving the window restores the default text. Choosing a recent file or
 * browsing for a .dscn file loads the package and saves it. A successful save shuts the
 * application down, the same sequence App startup runs for a file passed on the command line.
 * Starting a recording opens the recording view and asks this view to close. The about dialog and
 * the license file are opened from here too.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Docu_Generator.Common;
using Docu_Generator.Common.Configuration;
using TranslationByMarkupExtension;
using Docu_Generator.Tools;
using Microsoft.Win32;
using Docu_Generator.View;

namespace Docu_Generator.ViewModel
{
    public class SelectModeViewModel : ViewModelBase
    {
        /// <summary>
        /// Which area the mouse is over; the hover commands set it, WindowMouseLeave resets it, and
        /// ShowInfo switches on it.
        /// </summary>
        private enum HighlightedButton
        {
            MainWindow,
            RecordDocument,
            OpenScenarion,
            RecentFiles
        }

        public SelectModeViewModel()
        {
            this.currentHighlightedButton = HighlightedButton.MainWindow;
            // Sets the default description text so the screen does not start blank.
            this.WindowMouseLeave();
        }

        #region Properties

        /// <summary>
        /// Selected recent file path
        /// </summary>
        public string SelectedRecentFile
        {
            get
            {
                return this.selectedRecentFile;
            }
            set
            {
                // Setting a non-null path opens that project at once; setting null only clears the
                // selection.
                this.selectedRecentFile = value;
                this.RaisePropertyChanged("SelectedRecentFile");
                if (value != null)
                {
                    RecentFilesManager.Add(value);
                    this.OpenProject(value);
                }

            }
        }

        public string ButtonDescription
        {
            get
            {
                return this.buttonDescription;
            }
            set
            {
                this.buttonDescription = value;
                this.RaisePropertyChanged("ButtonDescription");
            }
        }

        public List<string> RecentFiles
        {
            get
            {
                // Each read returns the manager's current list; no change notification is raised
                // for it.
                return RecentFilesManager.GetRecentFiles();
            }
        }


        #region BrowseProject Command

        /// <summary>
        /// Gets browse project command
        /// </summary>
        public ICommand BrowseProjectCommand
        {
            get
            {
                return this.browseProjectCommand ??
                       (this.browseProjectCommand =
                        new RelayCommand(param => this.BrowseProject(), param => true));
            }
        }

        /// <summary>
        /// Gets OpenRecordDocument command
        /// </summary>
        public ICommand OpenRecordDocumentCommand
        {
            get
            {
                return this.openRecordDocumentCommand ??
                       (this.openRecordDocumentCommand =
                        new RelayCommand(param => this.OpenRecordDocument(), param => true));
            }
        }

        public ICommand RecordDocumentMouseEnteredCommand
        {
            get
            {
                return this.recordDocumentMouseEnteredCommand ??
                       (this.recordDocumentMouseEnteredCommand =
                        new RelayCommand(param => this.RecordDocumentMouseEntered(), param => true));
            }
        }


        public ICommand OpenScenarioMouseEnteredCommand
        {
            get
            {
                return this.openScenarioMouseEnteredCommand ??
                       (this.openScenarioMouseEnteredCommand =
                        new RelayCommand(param => this.OpenScenarioMouseEntered(), param => true));
            }
        }
        public ICommand WindowMouseLeaveCommand
        {
            get
            {
                return this.windowMouseLeaveCommand ??
                       (this.windowMouseLeaveCommand =
                        new RelayCommand(param => this.WindowMouseLeave(), param => true));
            }
        }
        public ICommand RecentFilesMouseEnteredCommand
        {
            get
            {
                return this.recentFilesMouseEnteredCommand ??
                       (this.recentFilesMouseEnteredCommand =
                        new RelayCommand(param => this.RecentFilesMouseEntered(), param => true));
            }
        }

        #endregion

        public ICommand ShowInfoCommand
        {
            get
            {
                return this.showInfoCommand ??
                       (this.showInfoCommand =
                        new RelayCommand(param => this.ShowInfo(), param => true));
            }
        }
        public ICommand OpenLicenseInfoCommand
        {
            get
            {
                return this.openLicenseInfoCommand ??
                       (this.openLicenseInfoCommand =
                        new RelayCommand(param => this.OpenLicenseInfo(), param => true));
            }
        }
        public ICommand OpenAboutCommand
        {
            get
            {
                return this.openAboutCommand ??
                       (this.openAboutCommand =
                        new RelayCommand(param => this.OpenAbout(), param => true));
            }
        }

        #endregion

        #region Commands functions
        public void OpenAbout()
        {
            AboutView view = new AboutView();
            view.ShowDialog();
        }

        public void OpenLicenseInfo()
        {
            try
            {
                this.OpenFile(GeneralConfiguration.LicenseAgreement);
            }
            catch (Exception e)
            {
                Factory.Log.Warn("Can not open file " + GeneralConfiguration.LicenseAgreement, e);
            }
        }

        public void ShowInfo()
        {
            switch (this.currentHighlightedButton)
            {
                case HighlightedButton.MainWindow:
                    break;
                case HighlightedButton.RecordDocument:
                    break;
                case HighlightedButton.OpenScenarion:
                    break;
                case HighlightedButton.RecentFiles:
                    break;
            }
        }

        public void RecordDocumentMouseEntered()
        {
            // Translate returns object, and "as string" gives null if the result is not a string.
            this.ButtonDescription = TranslationManager.Instance.Translate("SelectModeView.RecordButtonShortInfo") as string;
            this.currentHighlightedButton = HighlightedButton.RecordDocument;     
        }
        public void OpenScenarioMouseEntered()
        {
            this.ButtonDescription = TranslationManager.Instance.Translate("SelectModeView.OpenScenarioButtonShortInfo") as string;
            this.currentHighlightedButton = HighlightedButton.OpenScenarion;
        }
        public void RecentFilesMouseEntered()
        {
            this.ButtonDescription = TranslationManager.Instance.Translate("SelectModeView.RecentFilesButtonShortInfo") as string;
            this.currentHighlightedButton = HighlightedButton.RecentFiles;
        }
        public void WindowMouseLeave()
        {
            this.ButtonDescription = TranslationManager.Instance["SelectModeView.DocoGeneratorShortInfo"];
            this.currentHighlightedButton = HighlightedButton.MainWindow;     
        }

        public void OpenRecordDocument()
        {
            Factory.Log.Info("Record New Scenarion...");

            RecordScenarioView recordScenarioView = new RecordScenarioView();
            recordScenarioView.Show(); 
            // The recording view is shown modelessly before this view asks to close, so the
            // application keeps an open window.
            this.RaiseRequestClose(this, null);
        }

        public void BrowseProject()
        {
            // Clearing the selection first keeps a previously chosen recent file from staying
            // selected.
            this.SelectedRecentFile = null;
            OpenFileDialog browseDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                ValidateNames = true,
                Filter = "Docu-Generator scenario (*.dscn)|*.dscn"
            };
            
            // For this dialog, Value is true only when the user picked a file and confirmed.
            if (browseDialog.ShowDialog().Value)
            {
                this.OpenProject(browseDialog.FileName);
            }
        }

        private void OpenProject(string projectFilePath)
        {
            // A missing file is ignored without any message.
            if (!File.Exists(projectFilePath))
            {
                return;
            }

            RecentFilesManager.Add(projectFilePath);
            DscnPackageManager.LoadDscnPackage(projectFilePath);
            // A successful save closes this view and ends the application with exit code 0. A
            // cancelled save only clears the selection, so the screen stays open.
            if (SaveScenarioManager.Instance.Save(true))
            {
                this.RaiseRequestClose(this, null);
                Application.Current.Shutdown(0);
            }
            else
            {
                // Resetting to null lets the same recent entry be chosen again as a fresh
                // selection.
                this.SelectedRecentFile = null;
            }
        }

        private void OpenFile(string fileName)
        {
            if (GeneralConfiguration.AssemblyDirectory.StartsWith(@"\\"))
            {
                //Files under a directory path started with two backslashes are copied to the temp folder before opening.
                string tempFolder = Environment.GetEnvironmentVariable("temp");
                string outFileName = tempFolder + @"\" + Path.GetFileName(fileName);
                // Passing true overwrites an earlier copy with the same name in the temp folder.
                File.Copy(fileName, outFileName, true);
                fileName = outFileName;
            }
            // UseShellExecute opens the file with its associated program. Any exception from
            // copying or starting reaches OpenLicenseInfo, which only logs a warning.
            Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true }); 
        }

        #endregion

        #region Fields

        private string buttonDescription;

        private string selectedRecentFile;

        #region Commands
        /// <summary>
        /// Each command field stays null until its property is first read.
        /// </summary>
        private RelayCommand browseProjectCommand, openRecordDocumentCommand, recordDocumentMouseEnteredCommand, openScenarioMouseEnteredCommand, recentFilesMouseEnteredCommand, windowMouseLeaveCommand, showInfoCommand, openLicenseInfoCommand, openAboutCommand;
        #endregion

        private HighlightedButton currentHighlightedButton;
    }
    #endregion
}
