/*
 * Runs one step of an ImportRegFileOperation on a BackgroundWorker and backs a progress window
 * while it works. The caller sets SearchRegFileOperation and then calls OperationRun, which passes
 * that operation to BwDoWork as the worker argument. The type given to the constructor decides
 * whether the parse step or Do runs. When the worker finishes, any error is shown and Close raises
 * CloseWindowEvent. Cancelling sets the operation's isCanceled flag, which callers read after the
 * window closes.
 */
using System;
using System.ComponentModel;
using Tordadex.MsiEditor.UndoRedo;
using System.Windows;
using Tordadex.MsiEditor.Wpf.Views;
using Tordadex.MsiEditor.Wpf.Commands;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public class ImportProgressBarViewModel : ViewModelBase, IDisposable
    {
        public delegate void CloseWindowEventHandler();
        public event CloseWindowEventHandler CloseWindowEvent;

        Command cancelCommand;
        BackgroundWorker bw = new BackgroundWorker();
        private ImportOperationType operationType;
        private bool enableCancelButton;

        public ImportRegFileOperation SearchRegFileOperation { get; set; }

        public ImportOperationType OperationType
        {
            get
            {
                return operationType;
            }
        }

        public bool EnableCancelButton
        {
            get
            {
                return enableCancelButton;
            }
            set
            {
                enableCancelButton = value;
                OnPropertyChanged("EnableCancelButton");
            }
        }

        public Command CancelCommand
        {
            get
            {
                return cancelCommand ??
                       new Command(param => this.CancelOperation(), null);
            }
        }

        public string Text
        {
            get
            {
                return TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ImportRegFileApplying");
            }
            set { }
        }

        /// <summary>
        /// Constant 100, so a bound progress bar stays full instead of tracking progress; assigned
        /// values are discarded.
        /// </summary>
        public int Value
        {
            get
            {
                return 100;
            }
            set { }
        }
        
        public void Close()
        {     
            if (CloseWindowEvent != null)
            {
                CloseWindowEvent();
            }
        }

        /// <summary>
        /// BwDoWork never checks CancellationPending, so the only signal the running operation and
        /// the calling view model get is isCanceled on the operation.
        /// </summary>
        private void CancelOperation()
        {
            bw.CancelAsync();
            EnableCancelButton = false;
            SearchRegFileOperation.isCanceled = true;            
        }

      

        public ImportProgressBarViewModel(ImportOperationType type)
        {
            operationType = type;

            bw.DoWork += new DoWorkEventHandler(this.BwDoWork);
            // Runs after BwDoWork returns or throws, on the starting thread's synchronization
            // context when started from the UI thread. Close runs on both paths, so the window
            // also closes after an error.
            bw.RunWorkerCompleted += (sender, args) =>
            {                
                if (args.Error != null)
                {
                    MessageBox.Show(args.Error.Message);
                }
                this.Close();
            };

            bw.WorkerSupportsCancellation = true;
            bw.WorkerReportsProgress = true;
        }

        public void OperationRun()
        {
            // SearchRegFileOperation must be set first, because a null argument makes BwDoWork
            // return at once. Starting again while the worker is busy makes RunWorkerAsync throw.
            bw.RunWorkerAsync(this.SearchRegFileOperation);
        }

        private void BwDoWork(object sender, DoWorkEventArgs e)
        {
            var operation = e.Argument as ImportRegFileOperation;

            if (operation == null)
            {
                return;
            }

            // Parse only calls UpdateComponentFields; any other type runs the operation's Do.
            if (this.OperationType == ImportOperationType.Parse)
            {
                operation.UpdateComponentFields();
            }
            else
            {
                operation.Do();
            }

            
        }

        #region IDisposable Members

        public void Dispose()
        {
            bw.Dispose();
        }

        #endregion
    }
}
