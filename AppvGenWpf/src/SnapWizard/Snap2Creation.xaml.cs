/*
 * Runs the wizard step that takes the second snapshot and then compares it with the first. On
 * Loaded the control sizes the parent window, removes leftover snapshot2 files and starts snapshot
 * 2 through a SnapshotFacade that it creates with itself as notifier. SnapshotStarted and
 * CompareStarted receive the BackgroundWorkers, and their completion handlers chain the steps.
 * When the snapshot finishes, the exclusion list is built and the comparison is started. When the
 * comparison finishes, temporary files are deleted, Finish is enabled and the parent's ClickFinish
 * is invoked. The creationCanceled and creationError flags, set by the cancel calls or by facade
 * callbacks, stop every later step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

using System.Windows;
using System.Windows.Documents;
using System.Windows.Shapes;
using BusinessLayer.Snapshots;
using AppvGenWpf.Configurations;
using Tordadex.Sft.WpfHelpers;
using System.ComponentModel;
using log4net;
using Tordadex.Sft.Debug;
using System.Windows.Threading;
using BusinessLayer.Common;
using BusinessLayer.Common.Messaging;

namespace AppvGenWpf.SnapWizard
{
    /// <summary>
    /// Interaction logic for Snap2Creation.xaml
    /// </summary>
    public partial class Snap2Creation : UserControl, ISnapForm, INotifyPropertyChanged, INotifySnapshotProcess
    {
        #region Private methodes

        /// <summary>
        /// Neighbouring wizard pages. While one is null, the matching CanNext or CanPrev getter
        /// reports false whatever its flag holds.
        /// </summary>
        private UserControl next;
        private UserControl prev;

        /// <summary>
        /// Holds the worker of whichever step is running. CompareStarted replaces the snapshot
        /// worker, so a cancel always targets the current step.
        /// </summary>
        private BackgroundWorker bgWorker;
        private SnapshotFacade snapMaker;
        private SnapWizardWindow parent;

        private bool canNext = true;
        private bool canPrev = true;

        /// <summary>
        /// The creationError and creationCanceled flags gate both completion handlers and
        /// ClearGarbage. creationError is never cleared, and creationCanceled is cleared only
        /// through the noCancelation path.
        /// </summary>
        private bool creationError = false;
        private bool creationCanceled = false;
        private bool showFinish = true;
        private bool canFinish = false;
        private bool snapCreationFinished = false;
        private bool snapComparingFinished = false;

        static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These label texts are read once, when the control is constructed. Their property setters
        /// raise no PropertyChanged, so bound labels keep the first value.
        /// </summary>
        private string snapCreationtext = Messages.GetText(LanguageConstants.SNAP2CRT_LABEL);
        private string snapCreationDonetext = Messages.GetText(LanguageConstants.SNAP2CRTDone_LABEL);
        private string snapComparetext = Messages.GetText(LanguageConstants.SNAPCompare_LABEL);
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentWindow"></param>
        public Snap2Creation(SnapWizardWindow parentWindow)
        {
            parent = parentWindow;
            InitializeComponent();
        }


        #endregion
        /// <summary>
        /// Raises PropertyChanged only on a real change, so repeated true assignments do not notify
        /// again.
        /// </summary>
        public bool SnapCreationFinished
        {
            get { return snapCreationFinished; }
            set
            {
                if (value != snapCreationFinished)
                {
                    snapCreationFinished = value;
                    RaisePropertyChanged("SnapCreationFinished");
                }
            }
        }

        public bool SnapComparingFinished
        {
            get { return snapComparingFinished; }
            set
            {
                if (value != snapComparingFinished)
                {
                    snapComparingFinished = value;
                    RaisePropertyChanged("SnapComparingFinished");
                }
            }
        }

        public string SnapCreationtext
        {
            get
            {
                return this.snapCreationtext;
            }

            set
            {
                this.snapCreationtext = value;
            }
        }

        public string SnapCreationDonetext
        {
            get
            {
                return snapCreationDonetext;
            }

            set
            {
                snapCreationDonetext = value;
            }
        }

        public string SnapComparetext
        {
            get
            {
                return snapComparetext;
            }

            set
            {
                snapComparetext = value;
            }
        }

        #region UI EventHandlers

        /// <summary>
        /// Built in UserControl first rendering event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // The window is 390 high while the log expander is open. Otherwise it is 150 if the
            // progress bar is collapsed and 250 if it is shown.
            if (GeneralConfig.IsLogExpanderShow) parent.Height = 390;
            else
            parent.Height = progressBar1.Visibility == Visibility.Collapsed ? 150 : 250;

            //after rendering user control we can start SnapCreation process
           
            BindingHelper.ScrollLog +=ScrollLogToEnd;
            // A new facade is created on every Loaded event. SetNoRemoveFirstSnapshot depends on
            // it existing.
            snapMaker = new SnapshotFacade(this);
            string path = GeneralConfig.PathToExtract + @"\snapshot2.xml";
            string pathTxt = GeneralConfig.PathToExtract + @"\ssMake_snapshot2.txt";
            // The file is deleted before the new snapshot is written. Up to 11 attempts are made,
            // 500 ms apart, on the calling thread, and only the first failure is logged. If every
            // attempt fails, creation still starts.
            if (System.IO.File.Exists(path))
            {
                for (int i = 0; i <= 10; i++)
                {
                    try
                    {
                        System.IO.File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        if (i == 0) Log.Error(Messages.GetText(LanguageConstants.LoadToPrevState));
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    break;
                }
            }
            // The text output gets the same retry loop, but its failures are not logged.
            if (System.IO.File.Exists(pathTxt))
            {
                for (int i = 0; i <= 10; i++)
                {
                    try
                    {
                        System.IO.File.Delete(pathTxt);
                    }
                    catch (Exception ex)
                    {
                        System.Threading.Thread.Sleep(500);
                        continue;
                    }
                    break;
                }

            }
            // Snapshot number 2 is written into PathToExtract, next to the first snapshot that the
            // comparison needs.
            snapMaker.CreateSnapshot(GeneralConfig.PathToExtract, 2);

        }
       /// <summary>
       /// Posts the scroll at Render priority through the dispatcher of the calling thread. It
       /// therefore runs after queued data binding, when the newly added entry is already in Items.
       /// </summary>
       public void ScrollLogToEnd()
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() =>
            {
                // Skipping an empty list avoids indexing Items at -1.
                if (ListView_1.Items.Count > 0)
                {

                    ListView_1.ScrollIntoView(ListView_1.Items[
                    ListView_1.Items.Count - 1]);
                }
            }));

        }

        /// <summary>
        /// Snap2 creation completed event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void snapWorkCompeted(object sender, RunWorkerCompletedEventArgs e)
        {
            
            // The outcome is read from the flags set by ProcessCanceled, ProcessError and
            // CancelSnapshotCreating, not from e.
            if (!creationCanceled && !creationError)
            {
                if (!GeneralConfig.IsLogExpanderShow) parent.Height = 150;
                
                SnapCreationFinished = true;
                // Only checked entries become exclusions. ExcLists must be assigned before this
                // runs, or the foreach fails on null.
                var ee = new ExclusionList();
                foreach (var item in ExcLists)
                {
                    if (item.IsChecked)
                    {
                        ee.AddFile(item.Path);
                    }
                }
                this.snapMaker.SetExclusionList(ee);
                // The same list is published through BindingHelper so other views can read the
                // exclusions that were used.
                BindingHelper.Instance.ParsedExclusionList = ee;

                // With an empty DiffFileName the diff goes to PathToExtract + "\diffFile.xml".
                // With "out.xml" it goes to Path.Combine(PathToExtract, "out.xml").
                if (string.IsNullOrEmpty(GeneralConfig.DiffFileName))
                {
                    snapMaker.CompareSnapshots(GeneralConfig.PathToExtract,
                                               GeneralConfig.PathToExtract + @"\diffFile.xml");
                }
                else
                {
                    var diffXmlPath = System.IO.Path.Combine(GeneralConfig.PathToExtract,
                                                            GeneralConfig.DiffFileName);
                    snapMaker.CompareSnapshots(GeneralConfig.PathToExtract, diffXmlPath);
                }

            }
            // This one-shot flag, set by SetNoRemoveFirstSnapshot, runs even after a cancel. It
            // clears both flags, so a cancel from this run does not block the following compare or
            // cleanup.
            if (this.noCancelation)
            {
                this.noCancelation = false;
                this.creationCanceled = false;
            }
        }

        /// <summary>
        /// Compare work completed event handler. Making some garbage cleaning.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void compareWorkCompeted(object sender, RunWorkerCompletedEventArgs e)
        {

            // The cleanup runs before Finish is enabled, and ClickFinish is called directly, so
            // the wizard closes out without a user click.
            if (!creationCanceled && !creationError)
            {
                ClearGarbage();
                CanFinish = true;
                SnapComparingFinished = true;
                parent.ClickFinish(this, null);
            }

        }

        /// <summary>
        /// Make some garbage cleaning
        /// </summary>
        private void ClearGarbage()
        {
            // This repeats the caller's guard, so the intermediate files stay on disk after a
            // cancel or error whoever calls it.
            if (creationCanceled || creationError)
            {
                return;
            }
            // It falls back to the configured snapshot folder when PathToExtract is empty. Loaded
            // and the compare step use PathToExtract with no such fallback.
            string pathToEtract = string.IsNullOrEmpty(GeneralConfig.PathToExtract)
                                      ? BusinessLayer.Common.Configurations.SnapshotConfiguration.SnapShotFolder :
                                            GeneralConfig.PathToExtract;


            List<string> pathes = new List<string>();
            // The loop adds snapshot1.xml, ssMake_snapshot1.txt, snapshot2.xml and
            // ssMake_snapshot2.txt. With the two logs below, the list holds six paths.
            for (int i = 1; i <= 2; i++)
            {
                string path1 = System.IO.Path.Combine(pathToEtract, "snapshot" + i + ".xml");
                pathes.Add(path1);
                string path2 = System.IO.Path.Combine(pathToEtract, "ssMake_snapshot" + i + ".txt");
                pathes.Add(path2);
            }
            string path3 = System.IO.Path.Combine(pathToEtract, "ssMake.log");
            pathes.Add(path3);
            string path4 = System.IO.Path.Combine(pathToEtract, "ssCompare.log");
            pathes.Add(path4);
            foreach (var path in pathes)
            {
                if (System.IO.File.Exists(path))
                {
                    // A failed delete is logged at Debug and the remaining paths are still tried.
                    try
                    {
                        System.IO.File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                        Log.Debug(ex);
                    }
                }
            }
            var txtDir = System.IO.Path.Combine(pathToEtract, "txt_files");
            if (System.IO.Directory.Exists(txtDir))
            {
                try
                {
                    // The delete is non-recursive, so a txt_files folder that still holds files
                    // throws an IOException. That exception is logged and the folder stays.
                    System.IO.Directory.Delete(txtDir);
                }
                catch (Exception ex)
                {
                    Log.Debug(ex);
                }
            }
        }

        #endregion

        private void LogClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Refresh redraws the ListView after the shared collection is emptied.
            BindingHelper.Instance.ClearLog();
            ListView_1.Items.Refresh();
        }

        private void LogExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            // Height 150 is used while Next is possible, meaning a next page exists and its flag
            // is true. Otherwise the height is 250.
            if (this.CanNext)
                parent.Height = 150;
            else
                parent.Height = 250;

            // Stored globally so that Loaded on this or a later page picks the matching height.
            GeneralConfig.IsLogExpanderShow = false;

        }

        private void LogExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // The height matches the expanded-log size used in Loaded.
            parent.Height = 390;
            GeneralConfig.IsLogExpanderShow = true;
        }

        #region ISnapForm Members

        /// <summary>
        /// Gets or sets SnapForm CanFinish property. Notificates controls using event EventHandler.
        /// </summary>
        public bool CanFinish
        {
            get
            {
                return canFinish;
            }
            set
            {
                if (canFinish != value)
                {
                    canFinish = value;
                    this.RaisePropertyChanged("CanFinish");
                }
            }
        }

        /// <summary>
        /// Gets or sets SnapForm ShowFinish property. Notificates controls using event EventHandler.
        /// </summary>
        public bool ShowFinish
        {
            get
            {
                return showFinish;
            }
            set
            {
                if (showFinish != value)
                {
                    showFinish = value;
                    this.RaisePropertyChanged("ShowFinish");
                }
            }
        }

        /// <summary>
        /// Gets or sets SnapForm Next property. Notificates controls using event EventHandler.
        /// </summary>
        public bool CanNext
        {
            get
            {
                // Returns false whenever no next page is attached, even if canNext is true.
                if (next != null) return canNext;
                return false;
            }
            set
            {
                if (canNext != value)
                {
                    canNext = value;
                    this.RaisePropertyChanged("CanNext");
                }
            }
        }
        /// <summary>
        /// Gets or sets SnapForm Prev property. Notificates controls using event EventHandler.
        /// </summary>
        public bool CanPrev
        {
            get
            {
                // Returns false whenever no previous page is attached, even if canPrev is true.
                if (prev != null) return canPrev;
                return false;

            }
            set
            {
                if (canPrev != value)
                {
                    canPrev = value;
                    this.RaisePropertyChanged("CanPrev");
                }
            }
        }

        /// <summary>
        /// Gets ISnapForm HasNext property.
        /// </summary>
        public bool HasNext
        {
            get { return next != null; }
        }

        /// <summary>
        /// Gets ISnapForm HasPrev property.
        /// </summary>
        public bool HasPrev
        {
            get { return prev != null; }
        }

        


        /// <summary>
        /// Gets or sets ISnapForm NextForm property.
        /// </summary>
        public UserControl Next
        {
            get
            {
                return next;
            }
            set
            {
                next = value;
            }
        }
        /// <summary>
        /// Gets or sets ISnapForm PrevForm property.
        /// </summary>
        public UserControl Prev
        {
            get
            {
                return prev;
            }
            set
            {
                prev = value;
            }
        }

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Form property changed built in event. Sends notification for dependents controls 
        /// while changing properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This method calls event PropertyChanged with property name parameter.
        /// </summary>
        /// <param name="propertyName"></param>
        private void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the notification is skipped.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        #endregion

        /// <summary>
        /// Cancel process operation
        /// </summary>
        public void cancelClicked()
        {
            // Cancel and Prev both stop whichever worker is current, snapshot or compare.
            CancelSnapshotCreating();
        }

        public void nextClicked()
        {

        }
        /// <summary>
        /// Cancel process operation
        /// </summary>
        public void prevClicked()
        {
            CancelSnapshotCreating();
        }
        /// <summary>
        /// Set by SetNoRemoveFirstSnapshot and consumed once in snapWorkCompeted.
        /// </summary>
        bool noCancelation = false;
        public void SetNoRemoveFirstSnapshot()
        {
            // snapMaker exists only after Loaded, so calling this earlier throws
            // NullReferenceException.
            this.snapMaker.SetNoClearFirstSnapshot(true);
            this.noCancelation = true;
        }

        public void CancelSnapshotCreating()
        {
            // Before any worker has been handed over, the call does nothing and creationCanceled
            // stays false.
            if (bgWorker != null)
            {
                bgWorker.CancelAsync();
                // The flag is set whether or not the worker honours CancelAsync, so both
                // completion handlers skip their work.
                creationCanceled = true;
            }

        }
        #endregion

        #region snapshotProcess Members

        /// <summary>
        /// Take snapshot start event handler.
        /// </summary>
        /// <param name="snapshotId"></param>
        public void SnapshotStarted(int snapshotId)
        {
           
        }

        public void SnapshotStarted(int snapshotId, BackgroundWorker snapshotWorker)
        {
            // Next is disabled while the snapshot runs. The worker is stored so that a cancel can
            // reach it.
            CanNext = false;
            bgWorker = snapshotWorker;
            // snapWorkCompeted is attached here, so it fires once this worker finishes.
            bgWorker.RunWorkerCompleted += snapWorkCompeted;
        }

        /// <summary>
        /// Snapshot process was finishing.
        /// </summary>
        /// <param name="snapshotId"></param>
        public void SnapshotCreated(int snapshotId)
        {
            
        }

        /// <summary>
        /// Compare snapshots process started event handler.
        /// </summary>


        public void CompareStarted()
        {


        }

        public void CompareStarted(BackgroundWorker compareWorker)
        {
            // Replacing bgWorker makes CancelSnapshotCreating target the comparison from now on.
            bgWorker = compareWorker;
            bgWorker.RunWorkerCompleted += compareWorkCompeted;
            
        }

        public void CmeCreated()
        {
        }

        public void DiffFileCreated(string diffFilePath)
        {

        }

        public void ProcessCanceled()
        {
            // A cancel reported by the facade blocks the remaining steps the same way as a user
            // cancel.
            creationCanceled = true;
           
        }

        public void ProcessError(Exception error)
        {
            // An error stops both completion handlers and ClearGarbage, so the intermediate files
            // are kept.
            creationError = true;
        }
        /// <summary>
        /// Supplies the candidate exclusions. Items with IsChecked set are passed to the facade
        /// before the comparison.
        /// </summary>
        public ObservableCollection<ExcListItem> ExcLists { get; set; }

        private void GridViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            // The shared list is sorted and then reassigned as ItemsSource on this list and on the
            // owner's list, so both show the new order.
            BindingHelper.Instance.SortLogs();
            this.ListView_1.ItemsSource = BindingHelper.Instance.Logs;
            // If the owner is not a FormMain, only this control's list is updated.
            var main = this.parent.Owner as FormMain;
            if (main != null)
            {
                main.ListView_1.ItemsSource = BindingHelper.Instance.Logs;
            } 
        }

        private void RemoveLF_Click(object sender, RoutedEventArgs e)
        {
            var sourcelist= ListView_1.SelectedItems.Cast<CommonLog>().ToList();
            var message = Messages.GetText(LanguageConstants.FILE_IS_LOCK);

            // This selects the selected WARNING entries whose Step starts with the localized
            // file-is-locked text, compared case-insensitively under the current culture.
            var lockLogs =
                sourcelist.Where(
                    x =>  x.Type == DebugInfoType.WARNING && x.Step.StartsWith(message, StringComparison.CurrentCultureIgnoreCase)).
                    ToList();

            // A log that names a locked file's FullName is removed from the shared log. That file
            // is also removed from its parent, so it no longer belongs to the snapshot's file
            // tree.
            foreach (var lockLog in lockLogs)
            {
                foreach (var lockedFile in BindingHelper.Instance.LockedFiles)
                {
                    if (lockLog.Step.Contains(lockedFile.FullName))
                    {
                        BindingHelper.Instance.Logs.Remove(lockLog);
                        lockedFile.Parent.RemoveFile(lockedFile);
                    }
                }
            }
        }

        #endregion
    }
}
