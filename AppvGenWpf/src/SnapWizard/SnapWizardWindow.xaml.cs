using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using AppvGenWpf.Configurations;
using BusinessLayer.Snapshots.Snapshots;

namespace AppvGenWpf.SnapWizard
{
    /// <summary>
    /// The snapshot wizard: the first snapshot (Snap1Creation), the exclusion filters (SnapExclusions),
    /// then the second snapshot and the compare (Snap2Creation), whose end opens the capture diff in
    /// the main window (its Owner). Resumed after a reboot, it starts at the exclusion step.
    /// </summary>
    public partial class SnapWizardWindow : Window
    {
        private readonly Snap1Creation firstStep;
        private ISnapForm current;
        private bool finished;

        /// <param name="resume">The data saved before a reboot, or null for a new capture.</param>
        public SnapWizardWindow(BackupData resume)
        {
            InitializeComponent();
            firstStep = new Snap1Creation(this);
            var exclusions = new SnapExclusions(this) { Prev = firstStep };
            firstStep.Next = exclusions;
            if (resume != null)
            {
                firstStep.Resume(resume);
            }
            Show(resume == null ? (UserControl)firstStep : exclusions);
        }

        private void Show(UserControl page)
        {
            if (current is INotifyPropertyChanged)
            {
                ((INotifyPropertyChanged)current).PropertyChanged -= Page_PropertyChanged;
            }
            current = (ISnapForm)page;
            ((INotifyPropertyChanged)page).PropertyChanged += Page_PropertyChanged;
            if (!(page is Snap2Creation))
            {
                Height = 330;
            }
            pageHost.Content = page;
            UpdateButtons();
        }

        private void Page_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            prevBtn.IsEnabled = current.HasPrev && current.CanPrev;
            nextBtn.IsEnabled = current.HasNext && current.CanNext;
            finishBtn.Visibility = current.ShowFinish ? Visibility.Visible : Visibility.Collapsed;
            finishBtn.IsEnabled = current.CanFinish;
        }

        private void ClickNext(object sender, RoutedEventArgs e)
        {
            current.nextClicked();
            Show(current.Next);
        }

        private void ClickPrev(object sender, RoutedEventArgs e)
        {
            // Going back from the second snapshot keeps the first one for the next try.
            var secondStep = current as Snap2Creation;
            if (secondStep != null)
            {
                secondStep.SetNoRemoveFirstSnapshot();
            }
            current.prevClicked();
            Show(current.Prev);
        }

        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!finished)
            {
                current.cancelClicked();
            }
        }

        /// <summary>
        /// The compare has written the capture diff: the wizard closes and the main window opens it.
        /// </summary>
        public void ClickFinish(object sender, RoutedEventArgs e)
        {
            finished = true;
            var main = Owner as FormMain;
            Close();
            if (main != null)
            {
                main.OpenSnapshotDiff(string.IsNullOrEmpty(GeneralConfig.DiffFileName)
                                          ? GeneralConfig.PathToExtract + @"\diffFile.xml"
                                          : Path.Combine(GeneralConfig.PathToExtract, GeneralConfig.DiffFileName),
                                      firstStep.PackageName, firstStep.AssetDir, firstStep.Comment);
            }
        }
    }
}
