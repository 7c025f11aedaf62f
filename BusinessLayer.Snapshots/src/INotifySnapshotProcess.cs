using System;
using System.ComponentModel;

namespace BusinessLayer.Snapshots
{
    /// <summary>
    /// What SnapshotFacade tells its caller about a snapshot or a compare. The worker is handed on
    /// before it starts, so the caller can cancel it and hook its completion; the other calls come
    /// on the caller's thread when the worker has ended, before the caller's own completion handlers.
    /// </summary>
    public interface INotifySnapshotProcess
    {
        void SnapshotStarted(int snapshotId);
        void SnapshotStarted(int snapshotId, BackgroundWorker snapshotWorker);
        void SnapshotCreated(int snapshotId);
        void CompareStarted();
        void CompareStarted(BackgroundWorker compareWorker);
        void CmeCreated();
        void DiffFileCreated(string diffFilePath);
        void ProcessCanceled();
        void ProcessError(Exception error);
    }
}
