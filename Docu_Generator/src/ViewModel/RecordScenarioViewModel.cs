/*
 * Drives the recording window: it resets the shared screenshot repository, subscribes to the
 * Hook's start, stop, pause, continue, annotation and elevation events, and starts the hook. Each
 * of those events is then mirrored into RecordingState, which picks the translated title and
 * start-button caption. The buttons do not set the state themselves; they call Hook, and the state
 * changes only when Hook raises its events back. Screenshots added to or removed from the
 * repository are mirrored into the bound Screenshots collection. Stopping either returns to mode
 * selection when nothing was captured, or saves and shuts the application down, and two confirm
 * dialogs are wired here on demand.
 */
namespace Docu_Generator.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Input;
    using System.Threading;
    using System.Windows.Threading;

    using Common;
    using Common.Configuration;
    using Common.Enums;
    using Common.Interfaces;

    using Hook;

    using TranslationByMarkupExtension;

    using NLog;

    using Tools;

    using View;
    using System.Threading.Tasks;
    using System.Linq;

    [method: SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1516:ElementsMustBeSeparatedByBlankLine", Justification = "Unity Override.")]
    public class RecordScenarioViewModel : ViewModelBase
    {
        /// <summary>
        /// Both first-time strings are built by UpdateHead from translated format strings and the
        /// configured hot keys.
        /// </summary>
        private string firstTimeInfo;

        private string firstTimeInfoHead;

        /// <summary>
        /// Backing field only; assign through RecordingState so that the caption and title follow
        /// the state.
        /// </summary>
        private RecordingStateType recordingState;

        private string startButtonContent;

        private string title;

        private bool isShowDeleteScreenshot;

        private bool isShowCloseConfirm;

        /// <summary>
        /// Each command is created on the first read of its property and then reused for later
        /// reads.
        /// </summary>
        private RelayCommand startButtonClicked;

        private RelayCommand stopButtonClicked;

        private RelayCommand addAnnotationClicked;

        private RelayCommand hotKeyClicked;

        /// <summary>
        /// Handlers are attached to the repository and to Hook before Hook.StartHook runs, so any
        /// event Hook raises from then on reaches this instance.
        /// </summary>
        public RecordScenarioViewModel()
        {
            DeleteScreenshotViewModel = new DeleteScreenshotConfirmViewModel();
            CloseConfirmViewModel = new RecordScenarioCloseConfirmViewModel();
            // The repository is a singleton shared with the rest of the program, so clearing it
            // drops screenshots left from an earlier session before this view starts mirroring it.
            ScreenshotRepository.Instance.Clear();
            ScreenshotRepository.Instance.ScreenshotAdded += this.OnScreenshotAdded;
            ScreenshotRepository.Instance.ScreenshotRemoved += this.OnScreenshotRemoved;
            // Hook.ClearEvents runs before the subscriptions below so that it cannot remove them.
            Hook.ClearEvents();
            Hook.RecordStarted += (s, a) => this.RecordStarted();
            Hook.RecordStoped += (s, a) => this.RecordStoped();
            Hook.RecordPaused += (s, a) => this.RecordPaused();
            Hook.RecordContinued += (s, a) => this.RecordContinued();
            Hook.AddAnnotationHotKeyClicked += (s, a) => this.AddAnnotationHotKeyClicked();
            Hook.WindowElevationModeChanged += this.OnWindowElevationModeChanged;

            this.Screenshots = new ObservableCollection<ScreenshotItemViewModel>();
            // Assigning through the setter rather than the field also sets the Stopped caption and
            // title.
            this.RecordingState = RecordingStateType.Stopped;

            StorageManager.ClearCache();

            // A failure to start the hook is only logged and the window still opens; from the
            // Stopped state the Start button calls Hook.StartHook again.
            try
            {
                Hook.StartHook();
            }
            catch (Exception e)
            {
                Factory.Log.ErrorException("Error during hook starting..", e);
            }

            this.UpdateHead();

            // Auto close is set up only when the session configuration names a file path. When the
            // monitor raises Close, a save is attempted only if at least one screenshot exists,
            // because && short-circuits; in both branches the view is asked to close and the
            // process then ends with exit code 0.
            if (!string.IsNullOrEmpty(SessionConfiguration.Instance.AutoCloseFilePath))
            {
                Factory.Log.Info("Auto close monitor started");
                var am = AutoCloseMonitor.Instance;
                am.Close += () =>
                    {
                        if (ScreenshotRepository.Instance.Count > 0 && SaveScenarioManager.Instance.Save(false))
                        {
                            this.RaiseRequestClose(this, null);
                            Environment.Exit(0);
                        }
                        else
                        {
                            this.RaiseRequestClose(this, null);
                            Environment.Exit(0);
                        }
                    };

                // The monitor's Start runs on a thread-pool task, so the constructor does not wait
                // on it.
                Task.Factory.StartNew(() => AutoCloseMonitor.Instance.Start());
            }

            Factory.Log.Info("Record Scenario view model created!");
        }

        public string FirstTimeInfo
        {
            get
            {
                return this.firstTimeInfo;
            }

            set
            {
                this.firstTimeInfo = value;
                this.RaisePropertyChanged("FirstTimeInfo");
            }
        }

        public string FirstTimeInfoHead
        {
            get
            {
                return this.firstTimeInfoHead;
            }

            set
            {
                this.firstTimeInfoHead = value;
                this.RaisePropertyChanged("FirstTimeInfoHead");
            }
        }

        /// <summary>
        /// Filled and emptied only by OnScreenshotAdded and OnScreenshotRemoved, one item per
        /// repository screenshot.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Reviewed. Suppression is OK here.")]
        public ObservableCollection<ScreenshotItemViewModel> Screenshots { get; set; }

        public RecordingStateType RecordingState
        {
            get
            {
                return this.recordingState;
            }

            set
            {
                // Example: setting Paused shows the continue caption and the paused title. A value
                // outside the three cases still stores the value and notifies, but keeps the
                // previous caption and title.
                this.recordingState = value;
                switch (value)
                {
                    case RecordingStateType.Recording:
                        this.StartButtonContent = TranslationManager.Instance["RecordScenarioView.PauseButton"];
                        this.Title = TranslationManager.Instance["RecordScenarioView.TitleRecording"];
                        break;
                    case RecordingStateType.Paused:
                        this.StartButtonContent = TranslationManager.Instance["RecordScenarioView.ContinueButton"];
                        this.Title = TranslationManager.Instance["RecordScenarioView.TitlePaused"];
                        break;
                    case RecordingStateType.Stopped:
                        this.StartButtonContent = TranslationManager.Instance["RecordScenarioView.StartButton"];
                        this.Title = TranslationManager.Instance["RecordScenarioView.TitleStoped"];
                        break;
                }

                this.RaisePropertyChanged("RecordingState");
            }
        }

        public string StartButtonContent
        {
            get
            {
                return this.startButtonContent;
            }

            set
            {
                this.startButtonContent = value;
                this.RaisePropertyChanged("StartButtonContent");
            }
        }

        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.title = value;
                this.RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// The hot-key properties read straight from GeneralConfiguration and have no backing
        /// fields, so bindings see a change only when UpdateHotKeys raises their names.
        /// </summary>
        public string HotKeyStartBegin
        {
            get
            {
                return GeneralConfiguration.HotKeysBkStartRecord;
            }
        }

        public string HotKeyStartEnd
        {
            get
            {
                return GeneralConfiguration.HotKeysEkStartRecord;
            }
        }

        public string HotKeyStopBegin
        {
            get
            {
                return GeneralConfiguration.HotKeysBkStopRecord;
            }
        }

        public string HotKeyStopEnd
        {
            get
            {
                return GeneralConfiguration.HotKeysEkStopRecord;
            }
        }

        public string HotKeyPauseBegin
        {
            get
            {
                return GeneralConfiguration.HotKeysBkPauseRecord;
            }
        }

        public string HotKeyPauseEnd
        {
            get
            {
                return GeneralConfiguration.HotKeysEkPauseRecord;
            }
        }

        public string HotKeyFreeBegin
        {
            get
            {
                return GeneralConfiguration.HotKeysMakeFreeSnapshot;
            }
        }

        public string HotKeyManualBegin
        {
            get
            {
                return GeneralConfiguration.HotKeysBkScrn;
            }
        }

        public string HotKeyManualEnd
        {
            get
            {
                return GeneralConfiguration.HotKeysEkScrn;
            }
        }

        public string HotKeyAnnotationBegin
        {
            get
            {
                return GeneralConfiguration.HotKeysBkAnnotation;
            }
        }

        public string HotKeyAnnotationEnd
        {
            get
            {
                return GeneralConfiguration.HotKeysEkAnnotation;
            }
        }

        public bool IsShowCloseConfirm
        {
            get
            {
                return this.isShowCloseConfirm;
            }

            set
            {
                this.isShowCloseConfirm = value;
                this.RaisePropertyChanged("IsShowCloseConfirm");
            }
        }

        public bool IsShowDeleteScreenshot
        {
            get
            {
                return this.isShowDeleteScreenshot;
            }

            set
            {
                this.isShowDeleteScreenshot = value;
                this.RaisePropertyChanged("IsShowDeleteScreenshot");
            }
        }

        /// <summary>
        /// Read live from Hook; OnWindowElevationModeChanged raises the notification whenever Hook
        /// reports a change.
        /// </summary>
        public bool IsElevatedWindowActivated
        {
            get
            {
                return Hook.IsCurrentWindowElevated;
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance; it is created when the first new annotation
        /// window opens and gets one entry per window opened.
        /// </summary>
        public static List<EditAnnotationView> AnotationWindow { get; set; }

        /// <summary>
        /// Must be assigned before an annotation is requested, because AddAnnotationClickedExecute
        /// invokes through it.
        /// </summary>
        public Dispatcher MainDispatcher { get; set; }

        /// <summary>
        /// Becomes the Owner of each annotation window opened by AddAnnotationClickedExecute.
        /// </summary>
        public RecordScenarioView WindowObject { get; set; }

        public DeleteScreenshotConfirmViewModel DeleteScreenshotViewModel { get; set; }

        public RecordScenarioCloseConfirmViewModel CloseConfirmViewModel { get; set; }

        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Reviewed. Suppression is OK here.")]
        public ICommand StartButtonClicked
        {
            get
            {
                return this.startButtonClicked ?? (this.startButtonClicked = new RelayCommand(param => this.StartButtonClickedExecute(), param => true));
            }
        }

        public ICommand StopButtonClicked
        {
            get
            {
                // Stop can execute only while the state is Recording or Paused.
                return this.stopButtonClicked ?? (this.stopButtonClicked = new RelayCommand(param => this.StopButtonClickedExecute(), param => (this.RecordingState != RecordingStateType.Stopped)));
            }
        }

        public ICommand HotKeyClicked
        {
            get
            {
                return this.hotKeyClicked ?? (this.hotKeyClicked = new RelayCommand(param => this.HotKeyClickedClickedExecute(), param => true));
            }
        }

        public ICommand AddAnnotationClicked
        {
            get
            {
                // Enabled only while at least one screenshot is listed.
                return this.addAnnotationClicked ?? (this.addAnnotationClicked = new RelayCommand(param => this.AddAnnotationClickedExecute(), param => this.AddAnnotationClickedCanExecute()));
            }
        }

        public void CheckFirstTimeLaunch()
        {
            // The balloon is shown only when the configuration marks this as the first recording
            // start; nothing in this class resets that flag.
            if (GeneralConfiguration.IsRecordFirstStart)
            {
                TaskbarManager.Instance.ShowFirstTimeBalloon(5);
            }
        }

        /// <summary>
        /// Reuses one DeleteScreenshotConfirmViewModel. ClearEvents runs first, then each button
        /// gets the caller's action followed by HideDeleteScreenshotConfirmDialog, so the dialog
        /// closes after the caller's action has run.
        /// </summary>
        public void ShowDeleteScreenshotConfirmDialog(Action yesClickedAction, Action noClickeAction)
        {
            this.IsShowDeleteScreenshot = true;
            this.DeleteScreenshotViewModel.ClearEvents();
            this.DeleteScreenshotViewModel.YesClicked += yesClickedAction;
            this.DeleteScreenshotViewModel.YesClicked += this.HideDeleteScreenshotConfirmDialog;
            this.DeleteScreenshotViewModel.NoClicked += noClickeAction;
            this.DeleteScreenshotViewModel.NoClicked += this.HideDeleteScreenshotConfirmDialog;
        }

        public void HideDeleteScreenshotConfirmDialog()
        {
            this.IsShowDeleteScreenshot = false;
        }

        /// <summary>
        /// Cancel only hides the dialog. Save hides it, then closes the view and shuts the
        /// application down only if the save succeeds; when Save returns false the dialog is gone
        /// and recording stays open. Don't Save hides it and shuts down without saving.
        /// </summary>
        public void ShowCloseConfirmDialog()
        {
            this.IsShowCloseConfirm = true;
            this.CloseConfirmViewModel.ClearEvents();
            this.CloseConfirmViewModel.CancelClicked += this.HideCloseConfirmDialog;
            this.CloseConfirmViewModel.SaveClicked += this.HideCloseConfirmDialog;
            this.CloseConfirmViewModel.DontSaveClicked += this.HideCloseConfirmDialog;
            this.CloseConfirmViewModel.SaveClicked += () =>
            {
                if (SaveScenarioManager.Instance.Save(false))
                {
                    this.RaiseRequestClose(this, null);
                    Application.Current.Shutdown(0);
                }
            };
            this.CloseConfirmViewModel.DontSaveClicked += () =>
            {
                this.RaiseRequestClose(this, null);
                Application.Current.Shutdown(0);
            };
        }

        public void HideCloseConfirmDialog()
        {
            this.IsShowCloseConfirm = false;
        }

        private void HotKeyClickedClickedExecute()
        {
            var window = new HotKeysConfigurationView();
            // ShowDialog blocks until the dialog closes; only an explicit true result refreshes
            // the bindings, so closing it any other way leaves the displayed keys as they were.
            var result = window.ShowDialog();

            if (result.HasValue && result.Value)
            {
                this.UpdateHotKeys();
            }
        }

        /// <summary>
        /// Raises one notification per hot-key property, then rebuilds the first-time texts, which
        /// also embed hot keys.
        /// </summary>
        private void UpdateHotKeys()
        {
            this.RaisePropertyChanged("HotKeyStartBegin");
            this.RaisePropertyChanged("HotKeyStartEnd");
            this.RaisePropertyChanged("HotKeyStopBegin");
            this.RaisePropertyChanged("HotKeyStopEnd");
            this.RaisePropertyChanged("HotKeyPauseBegin");
            this.RaisePropertyChanged("HotKeyPauseEnd");
            this.RaisePropertyChanged("HotKeyFreeBegin");
            this.RaisePropertyChanged("HotKeyManualBegin");
            this.RaisePropertyChanged("HotKeyManualEnd");
            this.RaisePropertyChanged("HotKeyAnnotationBegin");
            this.RaisePropertyChanged("HotKeyAnnotationEnd");
            this.UpdateHead();
        }

        /// <summary>
        /// The hot-key handler returns at once; a new STA thread blocks in MainDispatcher.Invoke
        /// while the annotation window is found or opened on the dispatcher's thread.
        /// </summary>
        private void AddAnnotationHotKeyClicked()
        {
            var tsk = new Thread(this.ShowAddAnnotation);
            tsk.SetApartmentState(ApartmentState.STA);
            tsk.Start();
        }

        private void ShowAddAnnotation()
        {
            // Same guard as AddAnnotationClickedCanExecute, since the hot-key path does not go
            // through the command's can-execute check.
            if (this.Screenshots.Count > 0)
            {
                this.AddAnnotationClickedExecute();
            }
        }

        /// <summary>
        /// Targets only the most recent screenshot. If an annotation window for it is already open,
        /// that window is brought to the front; otherwise a new non-modal window is opened, so
        /// repeated requests for the same screenshot do not stack windows.
        /// </summary>
        private void AddAnnotationClickedExecute()
        {
            var screenshot = this.Screenshots.LastOrDefault();
            if (screenshot == null)
            {
                return;
            }

            this.MainDispatcher.Invoke(new Action(() =>
            {
                EditAnnotationView window = null;
                try
                {
                    // Windows are matched on the UniqeIdentifier of their view model's
                    // CurrentScreenshot; if several match, the last one found is used.
                    var windows = Application.Current.Windows.Cast<Window>().Where(item => item is EditAnnotationView);

                    foreach (var w in windows)
                    {
                        var view = w as EditAnnotationView;
                        if (view != null)
                        {
                            var viewModel = view.DataContext as EditAnnotationViewModel;
                            if (viewModel != null && viewModel.CurrentScreenshot.UniqeIdentifier == screenshot.UniqeIdentifier)
                            {
                                window = view;
                            }
                        }
                    }
                }
                catch
                {
                }

                // Any exception during the search is swallowed and leaves window null, which leads
                // to opening a new window.
                if (window != null)
                {
                    window.Activate();
                }
                else
                {
                    var eview = new EditAnnotationView(screenshot);
                    // The static list is created here on first use.
                    if (AnotationWindow == null)
                    {
                        AnotationWindow = new List<EditAnnotationView>();
                    }

                    AnotationWindow.Add(eview);
                    eview.Owner = this.WindowObject;
                    eview.Show();
                }
            }));
        }

        private bool AddAnnotationClickedCanExecute()
        {
            return this.Screenshots.Count > 0;
        }

        private void StartButtonClickedExecute()
        {
            // Acts only through Hook; RecordingState changes when Hook raises the matching event.
            // For example, Recording calls SetPaused(true), and the RecordPaused event then shows
            // the continue caption.
            switch (this.RecordingState)
            {
                case RecordingStateType.Stopped:
                    Hook.StartHook();
                    break;
                case RecordingStateType.Paused:
                    Hook.SetPaused(false);
                    break;
                case RecordingStateType.Recording:
                    Hook.SetPaused(true);
                    break;
            }
        }

        private void StopButtonClickedExecute()
        {
            // What happens after stopping is handled in RecordStoped, once Hook raises
            // RecordStoped.
            Hook.StopHook();
        }

        private void OnScreenshotAdded(object sender, EventArgs args)
        {
            // Events whose args are not ScreenshotArgs are ignored; the new item receives this
            // view model as its parent.
            var screenArgs = args as ScreenshotArgs;
            if (screenArgs != null)
            {
                this.Screenshots.Add(new ScreenshotItemViewModel(screenArgs.Item, this));
            }
        }

        private void OnScreenshotRemoved(object sender, EventArgs args)
        {
            var screenshot = args as ScreenshotArgs;
            if (screenshot != null)
            {
                // Matches on Source with == and removes only the first match.
                var item = this.Screenshots.FirstOrDefault(i => i.Source == screenshot.Item.Source);
                if (item != null)
                {
                    this.Screenshots.Remove(item);
                }
            }
        }

        private void OnWindowElevationModeChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged("IsElevatedWindowActivated");
        }

        private void RecordStarted()
        {
            this.RecordingState = RecordingStateType.Recording;
        }

        /// <summary>
        /// With nothing captured, the mode selection window opens and this view closes, without
        /// saving or shutting down. Otherwise a successful save closes the view and shuts down with
        /// code 0, while a save that returns false restarts the hook so the session and its
        /// screenshots remain.
        /// </summary>
        private void RecordStoped()
        {
            this.RecordingState = RecordingStateType.Stopped;

            if (ScreenshotRepository.Instance.Count == 0)
            {
                var mainWindow = new SelectModeView();
                mainWindow.Show();
                this.RaiseRequestClose(this, null);
                return;
            }

            if (SaveScenarioManager.Instance.Save(false))
            {
                this.RaiseRequestClose(this, null);
                Application.Current.Shutdown(0);
            }
            else
            {
                Hook.StartHook();
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "string", Justification = "function prototype generated by code template")]
        private void RecordPaused()
        {
            this.RecordingState = RecordingStateType.Paused;
        }

        private void RecordContinued()
        {
            this.RecordingState = RecordingStateType.Recording;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "False positive")]
        private void UpdateHead()
        {
            // Placeholders: in the head, {0} is the free-snapshot key; in the info text, {0} to
            // {5} are the start, stop and pause begin and end keys, in that order.
            this.FirstTimeInfoHead = string.Format(TranslationManager.Instance["RecordScenarioView.FirstTimeInfoHead"], GeneralConfiguration.HotKeysMakeFreeSnapshot);
            this.FirstTimeInfo = string.Format(TranslationManager.Instance["RecordScenarioView.FirstTimeInfo"], GeneralConfiguration.HotKeysBkStartRecord, GeneralConfiguration.HotKeysEkStartRecord, GeneralConfiguration.HotKeysBkStopRecord, GeneralConfiguration.HotKeysEkStopRecord, GeneralConfiguration.HotKeysBkPauseRecord, GeneralConfiguration.HotKeysEkPauseRecord);
        }
    }
}
