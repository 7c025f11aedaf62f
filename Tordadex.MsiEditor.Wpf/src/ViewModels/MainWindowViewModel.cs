using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.Notifications;
using Tordadex.MsiEditor.Wpf.Views;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// The main window: the open package (CurrentView), the menu's commands, the recent files,
    /// the selected tab and the busy box.
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase
    {
        private const string ProductTitle = "MSI Editor";
        private const string PackageFilter = "Windows Installer package (*.msi)|*.msi|All files (*.*)|*.*";
        private const string TransformFilter = "Transform (*.mst)|*.mst|All files (*.*)|*.*";

        private readonly RecentFilesManager recentFiles = new RecentFilesManager(GeneralConfig.RecentFilesPath);
        private MsiViewModel currentView;
        private EditorTabType selectedTabType;
        private bool isBusy;
        private bool isLoading;
        private bool isCancelButtonVisible;
        private string busyBoxMessage;

        public MainWindowViewModel()
        {
            OpenCommand = new Command(param => OpenWithDialog(false));
            OpenWithTransformCommand = new Command(param => OpenWithDialog(true));
            OpenRecentCommand = new Command(param => OpenRecent(param as string));
            // Save needs a writable package; Save As and Save Transform also work on a read-only
            // one.
            SaveCommand = new Command(param => Save(), param => CurrentView != null && !CurrentView.IsReadOnly);
            SaveAsCommand = new Command(param => SaveAs(), param => CurrentView != null);
            SaveTransformCommand = new Command(param => SaveTransformAs(), param => CurrentView != null);
            CloseCommand = new Command(param => CloseMsi(), param => CurrentView != null);
            ExitCommand = new Command(param => GeneralConfig.MainWindow.Close());
            OptionsCommand = new Command(param => new OptionsDialog { Owner = GeneralConfig.MainWindow }.ShowDialog());
            // Cancel is enabled only while an action is set; ending IsLoading clears it.
            CancelCommand = new Command(param => DoCancelAction(), param => DoCancelAction != null);
        }

        public Command OpenCommand { get; private set; }

        public Command OpenWithTransformCommand { get; private set; }

        public Command OpenRecentCommand { get; private set; }

        public Command SaveCommand { get; private set; }

        public Command SaveAsCommand { get; private set; }

        public Command SaveTransformCommand { get; private set; }

        public Command CloseCommand { get; private set; }

        public Command ExitCommand { get; private set; }

        public Command OptionsCommand { get; private set; }

        public Command CancelCommand { get; private set; }

        public ObservableCollection<RecentFile> RecentFiles
        {
            get { return recentFiles.RecentFiles; }
        }

        public MsiViewModel CurrentView
        {
            get { return currentView; }
            set
            {
                // Handlers leave the old view, so a closed package no longer changes the title.
                if (currentView != null)
                {
                    currentView.TitleChanged -= OnTitleChanged;
                    currentView.TransformChanged -= OnTitleChanged;
                }

                currentView = value;
                if (currentView != null)
                {
                    currentView.TitleChanged += OnTitleChanged;
                    currentView.TransformChanged += OnTitleChanged;
                }

                OnPropertyChanged("CurrentView");
                // The title is raised on every change of view, including to null.
                OnTitleChanged();
            }
        }

        /// <summary>
        /// "name* - MSI Editor": the package's or transform's name, a star while it has unsaved
        /// changes.
        /// </summary>
        public string Title
        {
            get
            {
                if (CurrentView == null)
                {
                    return ProductTitle;
                }

                // For example "setup.msi* (read-only) - MSI Editor".
                return string.Format("{0}{1}{2} - {3}", CurrentView.FileName, CurrentView.IsChanged ? "*" : string.Empty, CurrentView.IsReadOnly ? " (read-only)" : string.Empty, ProductTitle);
            }
        }

        public EditorTabType SelectedTabType
        {
            get { return selectedTabType; }
            set
            {
                selectedTabType = value;
                // The tables tab shows the filters the user checked; the features tab filters the
                // table of a selected component's child again.
                if (CurrentView != null && value == EditorTabType.TablesTab)
                {
                    CurrentView.UpdateFiltersCheckedByUser();
                }
                else if (CurrentView != null && value == EditorTabType.FeaturesTab)
                {
                    CurrentView.UpdateSelectedItemInFeatureComponentTree();
                }

                OnPropertyChanged("SelectedTabType");
            }
        }

        /// <summary>
        /// Set while a background action runs: the window takes no input.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Set while the busy box shows BusyBoxMessage; when it ends, the box's cancel is taken
        /// away.
        /// </summary>
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                isLoading = value;
                // Ending loading always hides the cancel button and drops its action.
                if (!isLoading)
                {
                    IsCancelButtonVisible = false;
                    DoCancelAction = null;
                }

                OnPropertyChanged("IsLoading");
            }
        }

        public string BusyBoxMessage
        {
            get { return busyBoxMessage; }
            set
            {
                busyBoxMessage = value;
                OnPropertyChanged("BusyBoxMessage");
            }
        }

        public bool IsCancelButtonVisible
        {
            get { return isCancelButtonVisible; }
            set
            {
                isCancelButtonVisible = value;
                OnPropertyChanged("IsCancelButtonVisible");
            }
        }

        public Action DoCancelAction { get; set; }

        public bool NewVersionAvailable { get; set; }

        public string NewVersionMenuItem { get; set; }

        /// <summary>
        /// Opens the package, with the transform applied when one is given, in place of the open
        /// one; the busy box shows while it is read.
        /// </summary>
        public void Open(string msiPath, string transformPath = null)
        {
            // When the user cancels closing the open package, nothing is opened. The old package
            // is closed even if the new one then fails to open.
            if (!CloseMsi())
            {
                return;
            }

            // Assigned on the background task and read in the continuation.
            Msi msi = null;
            Helper.AsyncActionWithProgress(
                string.Format(Translate("OpeningMsi"), Path.GetFileName(msiPath)),
                () => msi = new Msi(msiPath, transformPath),
                task =>
                    {
                        if (task.Exception != null)
                        {
                            // The error is the first inner exception of the task's
                            // AggregateException.
                            Exception error = task.Exception.InnerException;
                            Logger.Log(LogLevel.Error, error, "The package cannot be opened.");
                            NotificationSupervisor.ShowCommonNotification(Translate("MessageTitleError"), string.Format(Translate("ErrorOpenMsi"), msiPath, error.Message), IconType.Error);
                            return;
                        }

                        MsiViewModel.RefreshMsi(msi);
                        // An opened transform becomes the target of later saves.
                        if (transformPath != null)
                        {
                            CurrentView.FirstAppliedTransfrom = transformPath;
                            CurrentView.PathToSaveTransform = transformPath;
                            CurrentView.IsTransformApplied = true;
                        }

                        // The transform used is recorded with the package, or null when none was
                        // used.
                        recentFiles.SaveRecentFile(msi.OriginalMsiFilePath);
                        recentFiles.SaveRecentFileMst(msi.OriginalMsiFilePath, transformPath);
                    });
        }

        /// <summary>
        /// Closes the open package; when it has unsaved changes the user saves them, drops them,
        /// or cancels the close (false).
        /// </summary>
        public bool CloseMsi()
        {
            if (CurrentView == null)
            {
                return true;
            }

            if (CurrentView.IsChanged)
            {
                var answer = MessageBox.Show(GeneralConfig.MainWindow, string.Format(Translate("SaveChangesQuestion"), CurrentView.FileName), ProductTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                // Yes with a failed save cancels the close, just as Cancel does.
                if (answer == MessageBoxResult.Cancel || (answer == MessageBoxResult.Yes && !Save()))
                {
                    return false;
                }
            }

            // Dependent windows are closed before the package is disposed.
            foreach (var window in CurrentView.DependentWindows.ToList())
            {
                window.Close();
            }

            var msi = CurrentView.Msi;
            // The view is cleared before Dispose, so the change notifications raised here still
            // run against an undisposed package.
            CurrentView = null;
            msi.Dispose();
            return true;
        }

        private void OpenWithDialog(bool withTransform)
        {
            var packageDialog = new OpenFileDialog { Filter = PackageFilter };
            if (packageDialog.ShowDialog(GeneralConfig.MainWindow) != true)
            {
                return;
            }

            string transformPath = null;
            if (withTransform)
            {
                // The transform dialog starts in the package's folder; cancelling it opens
                // nothing.
                var transformDialog = new OpenFileDialog { Filter = TransformFilter, InitialDirectory = Path.GetDirectoryName(packageDialog.FileName) };
                if (transformDialog.ShowDialog(GeneralConfig.MainWindow) != true)
                {
                    return;
                }

                transformPath = transformDialog.FileName;
            }

            Open(packageDialog.FileName, transformPath);
        }

        /// <summary>
        /// Opens a recent file with the transform last used on it; a package that is gone leaves
        /// the list.
        /// </summary>
        private void OpenRecent(string menuName)
        {
            var recent = menuName == null ? null : recentFiles.GetByMenuName(menuName);
            if (recent == null)
            {
                return;
            }

            // A missing package is removed from the list. A missing transform opens the package
            // without it.
            if (!File.Exists(recent.FilePath))
            {
                recentFiles.RemoveRecentFile(recent.FilePath);
                NotificationSupervisor.ShowCommonNotification(Translate("MessageTitleError"), string.Format(Translate("RecentFileNotFound"), recent.FilePath), IconType.Warning);
                return;
            }

            Open(recent.FilePath, recent.FileTransform != null && File.Exists(recent.FileTransform) ? recent.FileTransform : null);
        }

        /// <summary>
        /// Saves the package, or the transform when the package was opened or saved with one.
        /// </summary>
        private bool Save()
        {
            bool saved;
            // With a transform path, the result of writing the transform is returned; otherwise
            // the save counts as done when the package is no longer changed.
            if (CurrentView.PathToSaveTransform != null)
            {
                saved = CurrentView.SaveTransform(CurrentView.PathToSaveTransform);
            }
            else
            {
                CurrentView.SaveMsi();
                saved = !CurrentView.IsChanged;
            }

            OnTitleChanged();
            return saved;
        }

        private void SaveAs()
        {
            var dialog = new SaveFileDialog { Filter = PackageFilter, FileName = Path.GetFileName(CurrentView.FilePath) };
            if (dialog.ShowDialog(GeneralConfig.MainWindow) != true)
            {
                return;
            }

            CurrentView.SaveMsi(dialog.FileName);
            // Only a save that succeeded detaches the transform and records the package without
            // one.
            if (!CurrentView.IsChanged)
            {
                CurrentView.PathToSaveTransform = null;
                recentFiles.SaveRecentFile(CurrentView.FilePath);
                recentFiles.SaveRecentFileMst(CurrentView.FilePath, null);
            }

            OnTitleChanged();
        }

        /// <summary>
        /// Saves the changes against the package file as a transform; later saves go to it.
        /// </summary>
        private void SaveTransformAs()
        {
            // The default name is the package name with .mst, for example "setup.msi" gives
            // "setup.mst".
            var dialog = new SaveFileDialog { Filter = TransformFilter, FileName = Path.GetFileNameWithoutExtension(CurrentView.FilePath) + ".mst" };
            // A cancelled or failed save leaves the current save target unchanged.
            if (dialog.ShowDialog(GeneralConfig.MainWindow) != true || !CurrentView.SaveTransform(dialog.FileName))
            {
                return;
            }

            CurrentView.PathToSaveTransform = dialog.FileName;
            // The title then shows the transform's name.
            CurrentView.FileName = Path.GetFileName(dialog.FileName);
            recentFiles.SaveRecentFileMst(CurrentView.FilePath, dialog.FileName);
        }

        private void OnTitleChanged()
        {
            OnPropertyChanged("Title");
        }

        private static string Translate(string key)
        {
            return ResxTranslationProvider.TranslateFromResource(key);
        }
    }
}
