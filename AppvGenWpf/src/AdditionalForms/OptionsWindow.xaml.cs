using System;
using System.Linq;
using System.Windows;
using AppvGenWpf.Configurations;
using AppvGenWpf.DialogBoxes;
using Tordadex.Sft.Debug;

namespace AppvGenWpf.AdditionalForms
{
    /// <summary>
    /// The program's options: shows the settings of GeneralConfig that the program reads, and on
    /// OK sets them and saves them to the user's config file.
    /// </summary>
    public partial class OptionsWindow : Window
    {
        /// <summary>
        /// Cancel leaves GeneralConfig unchanged, because the values are copied back only in
        /// okButton_Click.
        /// </summary>
        public OptionsWindow()
        {
            InitializeComponent();
            // GetValues returns one entry per name, so enum values with two names would appear
            // twice; Distinct keeps one of each. SelectedItem then finds the configured level by
            // value.
            logLevelComboBox.ItemsSource = Enum.GetValues(typeof(DebugInfoType)).Cast<DebugInfoType>().Distinct().ToList();

            pathToExtractTb.Text = GeneralConfig.PathToExtract;
            tempFolderTb.Text = GeneralConfig.TempFolder;
            rulesetTb.Text = GeneralConfig.AppSettingsRuleset;
            filtersPathTb.Text = GeneralConfig.FiltersPath;
            msiTemplateTb.Text = GeneralConfig.MSITemplate;
            sftMntDriveTb.Text = GeneralConfig.Sft_mntDrive;
            logLevelComboBox.SelectedItem = GeneralConfig.LogLevel;
            logFilePathTb.Text = GeneralConfig.LogFilePath;
            logFileSizeTb.Text = GeneralConfig.LogFileSize;
            autoOpenOsdCb.IsChecked = GeneralConfig.AutoOpenOSD;
            expertModeCb.IsChecked = GeneralConfig.ExpertMode;
            buildDiffFileCb.IsChecked = GeneralConfig.BuildDiffFile;
            msiGenerateCb.IsChecked = GeneralConfig.MSIGenerate;
            logSaveToFileCb.IsChecked = GeneralConfig.LogSaveToFile;
            logAutoScrollCb.IsChecked = GeneralConfig.LogAutoScroll;
            logExpanderCb.IsChecked = GeneralConfig.IsLogExpanderShow;
        }

        private void selectDriveButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new selectDrive { Owner = this };
            // An empty drive leaves the current text as it is.
            if (dialog.ShowDialog() && !string.IsNullOrEmpty(dialog.Drive))
            {
                sftMntDriveTb.Text = dialog.Drive;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // log4netConfig reads the size as a number of kilobytes at the start.
            long size;
            // The check runs before any setting is written, so a rejected size saves nothing. Zero
            // is accepted.
            if (!long.TryParse(logFileSizeTb.Text, out size) || size < 0)
            {
                MessageBox.Show(this, "The log file size must be a number of kilobytes.", Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            GeneralConfig.PathToExtract = pathToExtractTb.Text;
            GeneralConfig.TempFolder = tempFolderTb.Text;
            GeneralConfig.AppSettingsRuleset = rulesetTb.Text;
            GeneralConfig.FiltersPath = filtersPathTb.Text;
            GeneralConfig.MSITemplate = msiTemplateTb.Text;
            GeneralConfig.Sft_mntDrive = sftMntDriveTb.Text;
            GeneralConfig.LogLevel = (DebugInfoType)logLevelComboBox.SelectedItem;
            GeneralConfig.LogFilePath = logFilePathTb.Text;
            // The text is stored exactly as typed; TryParse also accepts surrounding spaces and a
            // leading sign, so " +10" passes and is kept with them.
            GeneralConfig.LogFileSize = logFileSizeTb.Text;
            // IsChecked is nullable: unchecked and indeterminate both become false.
            GeneralConfig.AutoOpenOSD = autoOpenOsdCb.IsChecked == true;
            GeneralConfig.ExpertMode = expertModeCb.IsChecked == true;
            GeneralConfig.BuildDiffFile = buildDiffFileCb.IsChecked == true;
            GeneralConfig.MSIGenerate = msiGenerateCb.IsChecked == true;
            GeneralConfig.LogSaveToFile = logSaveToFileCb.IsChecked == true;
            GeneralConfig.LogAutoScroll = logAutoScrollCb.IsChecked == true;
            GeneralConfig.IsLogExpanderShow = logExpanderCb.IsChecked == true;
            // Save runs once, after every setting has been set.
            GeneralConfig.Save();
            DialogResult = true;
        }
    }
}
