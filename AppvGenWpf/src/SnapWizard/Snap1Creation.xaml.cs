using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AppvGenWpf.Configurations;
using BusinessLayer.Snapshots;
using BusinessLayer.Snapshots.Snapshots;

namespace AppvGenWpf.SnapWizard
{
    /// <summary>
    /// The wizard's first step: the package's name, asset directory and comment, and the snapshot
    /// of the machine before the installation (snapshot 1 in GeneralConfig.PathToExtract). While the
    /// user installs, a reboot can be announced: RebootManager then restarts the program with /s2
    /// after it, and the wizard goes on at the next step with these fields. A cancel leaves the
    /// restart entry alone (the computer may be going down); the resumed wizard removes it.
    /// </summary>
    public partial class Snap1Creation : UserControl, ISnapForm, INotifyPropertyChanged, INotifySnapshotProcess
    {
        private readonly SnapWizardWindow parent;
        private BackgroundWorker bgWorker;
        private bool snapshotTaken;

        public Snap1Creation(SnapWizardWindow parentWindow)
        {
            parent = parentWindow;
            InitializeComponent();
        }

        public string PackageName { get { return packageNameTB.Text; } }
        public string AssetDir { get { return assetDirTB.Text; } }
        public string Comment { get { return commentTB.Text; } }

        /// <summary>
        /// After a reboot: the fields as saved, the first snapshot already taken.
        /// </summary>
        public void Resume(BackupData data)
        {
            packageNameTB.Text = data.PackageName;
            assetDirTB.Text = data.AssetDir;
            commentTB.Text = data.Comment;
            SnapshotCreated(1);
        }

        private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            new SnapshotFacade(this).CreateSnapshot(GeneralConfig.PathToExtract, 1);
        }

        private void RebootCB_Checked(object sender, RoutedEventArgs e)
        {
            RebootManager.CreateRunOnceKey(PackageName, AssetDir, Comment);
        }

        private void RebootCB_Unchecked(object sender, RoutedEventArgs e)
        {
            RebootManager.RemoveRunOnceKey();
            RebootManager.DeleteBackupData();
        }

        #region ISnapForm Members

        public bool HasNext { get { return Next != null; } }
        public bool HasPrev { get { return false; } }
        public bool CanNext { get { return snapshotTaken; } }
        public bool CanPrev { get { return false; } }
        public bool ShowFinish { get { return false; } }
        public bool CanFinish { get { return false; } }
        public UserControl Next { get; set; }
        public UserControl Prev { get { return null; } }

        public void cancelClicked()
        {
            if (bgWorker != null && bgWorker.IsBusy)
            {
                bgWorker.CancelAsync();
            }
        }

        /// <summary>
        /// The installation is done without a reboot: nothing is to resume.
        /// </summary>
        public void nextClicked()
        {
            rebootCB.IsChecked = false;
        }

        public void prevClicked()
        {
        }

        #endregion

        #region INotifySnapshotProcess Members

        public void SnapshotStarted(int snapshotId)
        {
            snapshotTaken = false;
            startBtn.IsEnabled = false;
            progressBar1.Visibility = Visibility.Visible;
            installPanel.Visibility = Visibility.Collapsed;
            RaisePropertyChanged("CanNext");
        }

        public void SnapshotStarted(int snapshotId, BackgroundWorker snapshotWorker)
        {
            bgWorker = snapshotWorker;
        }

        public void SnapshotCreated(int snapshotId)
        {
            snapshotTaken = true;
            startBtn.IsEnabled = true;
            progressBar1.Visibility = Visibility.Collapsed;
            installPanel.Visibility = Visibility.Visible;
            RaisePropertyChanged("CanNext");
        }

        public void CompareStarted()
        {
        }

        public void CompareStarted(BackgroundWorker compareWorker)
        {
        }

        public void CmeCreated()
        {
        }

        public void DiffFileCreated(string diffFilePath)
        {
        }

        public void ProcessCanceled()
        {
            startBtn.IsEnabled = true;
            progressBar1.Visibility = Visibility.Collapsed;
        }

        public void ProcessError(Exception error)
        {
            ProcessCanceled();
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
