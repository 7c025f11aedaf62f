using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using BusinessLayer.Snapshots.Snapshots;
using log4net;

namespace BusinessLayer.Snapshots
{
    /// <summary>
    /// Takes the snapshots of the machine before (id 1) and after (id 2) an installation and compares
    /// them into the capture diff, each in a background worker, telling the caller each step. Snapshot N
    /// is kept as snapshotN.xml in the given folder. The first snapshot (snapshot1.xml and its INI copies
    /// in txt_files) is removed when the compare ends, and when the second snapshot is canceled or fails,
    /// unless SetNoClearFirstSnapshot(true) keeps it for another try.
    /// </summary>
    public class SnapshotFacade
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly INotifySnapshotProcess notifier;
        private ExclusionList exclusionList = new ExclusionList();
        private bool noClearFirstSnapshot;

        public SnapshotFacade(INotifySnapshotProcess notifier)
        {
            this.notifier = notifier;
        }

        public void SetExclusionList(ExclusionList exclusions)
        {
            exclusionList = exclusions;
        }

        public void SetNoClearFirstSnapshot(bool noClear)
        {
            noClearFirstSnapshot = noClear;
        }

        public void CreateSnapshot(string folder, int snapshotId)
        {
            var worker = NewWorker(w =>
            {
                Directory.CreateDirectory(folder);
                var data = SnapshotTaker.Take(folder, snapshotId, w);
                if (data != null)
                {
                    data.Save(SnapshotPath(folder, snapshotId));
                }
                return data != null;
            }, () => notifier.SnapshotCreated(snapshotId), () =>
            {
                if (snapshotId == 1 || !noClearFirstSnapshot)
                {
                    ClearFirstSnapshot(folder);
                }
            });
            notifier.SnapshotStarted(snapshotId);
            notifier.SnapshotStarted(snapshotId, worker);
            worker.RunWorkerAsync();
        }

        public void CompareSnapshots(string folder, string diffXmlPath)
        {
            Action clear = () =>
            {
                if (!noClearFirstSnapshot)
                {
                    ClearFirstSnapshot(folder);
                }
            };
            var worker = NewWorker(w =>
            {
                var diff = new SnapshotComparer(SnapshotData.Load(SnapshotPath(folder, 1)), SnapshotData.Load(SnapshotPath(folder, 2)),
                                                exclusionList, folder).Compare();
                if (w.CancellationPending)
                {
                    return false;
                }
                SnapshotComparer.Save(diff, diffXmlPath);
                return true;
            }, () =>
            {
                clear();
                notifier.CmeCreated();
                notifier.DiffFileCreated(diffXmlPath);
            }, clear);
            notifier.CompareStarted();
            notifier.CompareStarted(worker);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// A worker running work (false: canceled) whose own completion handler, hooked before the
        /// caller's, reports the end and runs done or, on a cancel or error, failed.
        /// </summary>
        private BackgroundWorker NewWorker(Func<BackgroundWorker, bool> work, Action done, Action failed)
        {
            var worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += (sender, e) => e.Cancel = !work(worker);
            worker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    Log.Error(e.Error.Message, e.Error);
                    failed();
                    notifier.ProcessError(e.Error);
                }
                else if (e.Cancelled)
                {
                    failed();
                    notifier.ProcessCanceled();
                }
                else
                {
                    done();
                }
            };
            return worker;
        }

        private static string SnapshotPath(string folder, int snapshotId)
        {
            return Path.Combine(folder, "snapshot" + snapshotId + ".xml");
        }

        private static void ClearFirstSnapshot(string folder)
        {
            try
            {
                File.Delete(SnapshotPath(folder, 1));
                var copies = Path.Combine(folder, "txt_files");
                if (Directory.Exists(copies))
                {
                    Directory.Delete(copies, true);
                }
            }
            catch (IOException ex)
            {
                Log.Debug(ex.Message, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.Debug(ex.Message, ex);
            }
        }
    }
}
