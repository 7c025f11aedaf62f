using System.Windows;
using AppvGenWpf.SnapWizard;
using BusinessLayer.Snapshots.Snapshots;
using Tordadex.Sft.WpfHelpers;

namespace AppvGenWpf
{
    /// <summary>
    /// The snapshot wizard from the main window: a new capture from the wizard tab, the resume after
    /// a reboot (/s2), and the opening of the capture diff that the wizard's end hands on.
    /// </summary>
    public partial class FormMain
    {
        private void SnapshotWizard_Click(object sender, RoutedEventArgs e)
        {
            if (AskToSave())
            {
                new SnapWizardWindow(null) { Owner = this }.ShowDialog();
            }
        }

        /// <summary>
        /// After the reboot that the wizard announced: its saved data are read and removed with the
        /// restart entry, and the wizard goes on at its second step.
        /// </summary>
        internal void ResumeSnapshotWizard()
        {
            if (!RebootManager.IsBackUpAvaliable)
            {
                return;
            }
            var data = RebootManager.LoadBackupData();
            RebootManager.DeleteBackupData();
            RebootManager.RemoveRunOnceKey();
            new SnapWizardWindow(data) { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Opens the wizard's capture diff as a new package with the name, asset directory and
        /// comment of the wizard's first step.
        /// </summary>
        internal void OpenSnapshotDiff(string diffFile, string packageName, string assetDir, string comment)
        {
            ClearSolution();
            var binding = BindingHelper.Instance;
            binding.PackageName = packageName;
            binding.AssetDir = string.IsNullOrEmpty(assetDir) ? null : assetDir;
            binding.Comments = comment;
            LoadDiffFile(diffFile);
            saveAsFileMenuItem.IsEnabled = true;
            closeFileMenuItem.IsEnabled = true;
            IsSaved = true;
        }
    }
}
