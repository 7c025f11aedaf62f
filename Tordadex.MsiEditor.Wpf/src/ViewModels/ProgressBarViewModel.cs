/*
 * Applies one MSI transform on a BackgroundWorker while a progress window is shown, then updates
 * the open package's undo history, change flag, file name and table lookups. The view creates it
 * with the four-argument constructor and calls ApplyTransform. BwDoWork runs the transform
 * operation off the UI thread and packs the outcome into an object array. BwRunWorkerCompleted
 * runs back on the UI thread, unpacks that array, reports errors as a log entry plus a
 * notification, and records success. On every path that is not an early return it raises
 * CloseWindowEvent through Close so the window can close.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Exceptions;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Notifications;
using TranslationByMarkupExtension;


namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    [Obsolete]
    public class ProgressBarViewModel : ViewModelBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// The worker's DoWork and RunWorkerCompleted handlers are attached once, in the first
        /// constructor, so every instance reuses this one worker for its single run.
        /// </summary>
        private BackgroundWorker bw = new BackgroundWorker();

        private int _value;
        private bool enadleCancelButton;

        private string fileName;
        private bool isWait;
        private Msi msi;

        /// <summary>
        /// The fields msi, msiViewModel and CurrentTransform are set only by the four-argument
        /// constructor. With the two-argument one, applyTransform stays false, so ApplyTransform
        /// and CancelOperation do nothing and these fields are never dereferenced.
        /// </summary>
        private MsiViewModel msiViewModel;

        private TransformOperation CurrentTransform;
        private string text;
        private Command cancelCommand;
        public delegate void CloseWindowEventHandler();

        public event CloseWindowEventHandler CloseWindowEvent;

        #endregion

        #region C-tor

        /// <summary>
        /// Starts in the waiting state with the cancel button enabled and wires the worker; value
        /// and text are only shown by the bound view.
        /// </summary>
        public ProgressBarViewModel(int value, string text)
        {
            _value = value;
            isWait = true;
            this.text = text;
            EnableCancelButton = true;
            bw.DoWork += BwDoWork;
            bw.WorkerSupportsCancellation = true;
            bw.RunWorkerCompleted += BwRunWorkerCompleted;
        }

        public ProgressBarViewModel(int value, string text, MsiViewModel model, TransformOperation transformOpr)
            : this(value, text)
        {
            msi = model.Msi;

            msiViewModel = model;
            fileName = transformOpr.FileName;
            applyTransform = true;
            CurrentTransform = transformOpr;
        }

        #endregion

        #region Properties

        public bool EnableCancelButton
        {
            get { return enadleCancelButton; }
            set
            {
                enadleCancelButton = value;
                OnPropertyChanged("EnableCancelButton");
            }
        }

        public static bool? ScriptResult { get; set; }

        public bool ExecScript { get; set; }

        public bool IsWait
        {
            get { return isWait; }
            set
            {
                isWait = value;
                OnPropertyChanged("IsWait");
            }
        }

        public Command CancelCommand
        {
            get { return cancelCommand ?? new Command(param => CancelOperation(), null); }
        }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                OnPropertyChanged("Text");
            }
        }

        public int Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// This flag gates both ApplyTransform and CancelOperation. It is cleared when a run
        /// completes without cancellation, so a later ApplyTransform call on the same instance
        /// returns without starting anything.
        /// </summary>
        public bool applyTransform { get; set; }

        #endregion

        #region Methods
        public void CancelOperation()
        {
            if (applyTransform)
            {
                // CancelAsync only requests cancellation. The transform is applied by one call that
                // cannot be stopped and BwDoWork never sets e.Cancel, so the run completes and the
                // transform is kept and recorded.
                bw.CancelAsync();
                EnableCancelButton = false;
            }
        }

        public void ApplyTransform()
        {
            if (!applyTransform) return;

            // BwDoWork only checks that its argument is an object array; the operation it runs
            // comes from CurrentTransform, not from these values.
            var args = new object[] { fileName, msi };
            // Calling this again while a run is still in progress makes BackgroundWorker throw
            // InvalidOperationException.
            bw.RunWorkerAsync(args);
        }

        public void Close()
        {
            if (CloseWindowEvent != null)
            {
                CloseWindowEvent();
            }
        }

        /// <summary>
        /// Runs on a pool thread. Success yields {true, operation}, and a caught
        /// MsiApplyTransformException yields {false, fileName, exception}. Any other exception
        /// escapes and arrives in the completion handler as e.Error.
        /// </summary>
        void BwDoWork(object sender, DoWorkEventArgs e)
        {

            var pair = e.Argument as object[];
            if (pair == null) return;

            try
            {
                CurrentTransform.Do();
            }
            catch (MsiApplyTransformException ex)
            {
                e.Result = new object[] { false, CurrentTransform.FileName, ex };
                return;
            }

            e.Result = new object[] { true, CurrentTransform };
        }

        void BwRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The cancelled path reloads the package, rebuilds undo history from the current
            // tables and resets its zero index, then closes without recording the transform.
            if (e.Cancelled)
            {
                msi.IsReopening = false;
                msi.NeedReloadMsi();
                msi.UndoRedoHistory.ReloadHistory(msi.Tables);
                msi.UndoRedoHistory.SetsZeroIndex(0);
                Close();
                return;
            }

            applyTransform = false;
            // Only exceptions other than MsiApplyTransformException reach this branch; both error
            // branches log and show the same translated message formatted with the transform's
            // file name.
            if (e.Error != null)
            {
                Logger.Log(LogLevel.Info,
                           string.Format(ResxTranslationProvider.TranslateFromResource("ErrorApplyTransform"),
                                         fileName));
                NotificationSupervisor.ShowCommonNotification(ResxTranslationProvider.TranslateFromResource("MessageTitleError"),
                    string.Format(ResxTranslationProvider.TranslateFromResource("ErrorApplyTransform"),
                                  fileName), IconType.Warning, false);
                Close();
                return;
            }
            var result = e.Result as Object[];
            if (result == null)
                return;

            // After Close the code does not return. In the three-element result, element 1 is the
            // file name string, so the cast below yields null and the method returns there.
            if (result.Length == 3)
            {
                Logger.Log(LogLevel.Info,
                           string.Format(ResxTranslationProvider.TranslateFromResource("ErrorApplyTransform"),
                                         result[1]));

                NotificationSupervisor.ShowCommonNotification(ResxTranslationProvider.TranslateFromResource("MessageTitleError"),
                    string.Format(ResxTranslationProvider.TranslateFromResource("ErrorApplyTransform"),
                                  result[1]), IconType.Warning, false);
                Close();
            }

            var transformOp = result[1] as TransformOperation;
            if (transformOp == null) return;

            // There are three cases. If history is non-empty and lacks this operation, it is
            // recorded (unless the package is reopening) and the package is marked changed. If
            // history is empty, the package counts as changed only when a transform was already
            // applied and this one carries operations; otherwise it is marked unchanged. If
            // history already holds the operation, the flag is left alone.
            if (msi.UndoRedoHistory.Count > 0 && !msi.UndoRedoHistory.Exist(result[1] as TransformOperation))
            {
                if (!msi.IsReopening)
                    msi.UndoRedoHistory.Do(result[1] as TransformOperation);
                msiViewModel.SetIsMsiChanged(true);
            }
            else if (msi.UndoRedoHistory.Count == 0 && msiViewModel.IsTransformApplied && transformOp.Operations != null
                && transformOp.Operations.Count > 0)
            {
                msiViewModel.SetIsMsiChanged(true);
            }
            else if (msi.UndoRedoHistory.Count == 0)
            {
                msiViewModel.SetIsMsiChanged(false);
            }

            // Transforms whose file has a .tmp extension skip this block. For any other file, the
            // first such file name is kept once, and the shown file name becomes the bare name,
            // e.g. "C:\x\patch.mst" gives "patch.mst".
            if (!Path.GetExtension(transformOp.FileName).Equals(".tmp", StringComparison.InvariantCultureIgnoreCase))
            {
                if(string.IsNullOrEmpty(msiViewModel.FirstAppliedTransfrom))
                   msiViewModel.FirstAppliedTransfrom = transformOp.FileName;

                msiViewModel.FileName = Path.GetFileName(transformOp.FileName);
                msi.SetStatus(ResxTranslationProvider.TranslateFromResource("TransfromApplied"));
                msiViewModel.IsTransformApplied = true;
            }
            // Every table whose state is not Unchanged is passed to the operation's UpdateLookup;
            // a missing tab, list or table collection skips this step.
            if (msiViewModel.TablesTab != null && msiViewModel.TablesTab.TableList != null && msiViewModel.TablesTab.TableList.AllTables != null)
            {

                var data = msiViewModel.TablesTab.TableList.AllTables.Where(x => x.Table.TableState != MsiTableState.Unchanged)
                                        .Select(x => x.Table);
                foreach (var tb in data)
                {
                    transformOp.UpdateLookup(tb);
                }
            }
            // The reopening flag is cleared on both the success and the cancelled path before the
            // window is asked to close.
            msi.IsReopening = false;
            Close();
        }


        /// <summary>
        /// Releases only the worker; it does not stop a run in progress.
        /// </summary>
        public void Dispose()
        {
            bw.Dispose();
        }

        #endregion
    }
}
