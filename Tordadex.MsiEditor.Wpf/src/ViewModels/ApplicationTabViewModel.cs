using System;
using System.Linq;
using System.Windows;
using MSILayer;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Views;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// The application tab: the package's summary information. EditSummaryInfoWindow edits a copy
    /// of it, which OK writes into the package.
    /// </summary>
    public class ApplicationTabViewModel : ViewModelBase
    {
        private readonly Msi msi;
        private Command editSummaryInfoCommand;
        private Command saveSummaryInfoCommand;

        public ApplicationTabViewModel(Msi msi)
        {
            this.msi = msi;
            // A transform or a reload reads the summary information again.
            this.msi.MsiChanged += (table, row, column, changeType) =>
            {
                if (changeType == MsiChangeType.Reload)
                {
                    OnPropertyChanged("SummaryInfo");
                }
            };
        }

        public event EventHandler MadeChangesToSummaryInfo;

        public SummaryInfo SummaryInfo
        {
            get { return msi.SummaryInformation.Info; }
        }

        public SummaryInfo EditedSummaryInfo { get; private set; }

        public Command EditSummaryInfoCommand
        {
            get
            {
                // The command is created on first read and reused after that.
                return editSummaryInfoCommand ??
                       (editSummaryInfoCommand = new Command(EditSummaryInfo, canExecute => !msi.IsReadOnlyMode));
            }
        }

        public Command SaveSummaryInfoCommand
        {
            get { return saveSummaryInfoCommand ?? (saveSummaryInfoCommand = new Command(SaveSummaryInfo)); }
        }

        private void EditSummaryInfo(object parameter)
        {
            // Every writable property is copied into a separate object, so a cancelled dialog
            // leaves the package untouched.
            EditedSummaryInfo = new SummaryInfo();
            foreach (var property in typeof(SummaryInfo).GetProperties().Where(property => property.CanWrite))
            {
                property.SetValue(EditedSummaryInfo, property.GetValue(SummaryInfo, null), null);
            }

            OnPropertyChanged("EditedSummaryInfo");
            new EditSummaryInfoWindow { Owner = GeneralConfig.MainWindow, DataContext = this }.ShowDialog();
        }

        /// <summary>
        /// The parameter is the window, closed once the package holds the new values.
        /// </summary>
        private void SaveSummaryInfo(object window)
        {
            // The values are written, SummaryInfo is refreshed and listeners are told before
            // DialogResult closes the dialog.
            msi.SetSummaryInformation(EditedSummaryInfo);
            OnPropertyChanged("SummaryInfo");
            var handler = MadeChangesToSummaryInfo;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }

            ((Window)window).DialogResult = true;
        }
    }
}
