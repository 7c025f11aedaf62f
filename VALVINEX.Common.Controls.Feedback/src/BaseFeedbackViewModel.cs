/*
 * Shared view model for a feedback dialog that gathers diagnostics into a time-stamped temp
 * folder, then either saves them as a zip the user places or posts them as a support ticket. The
 * constructor creates the folder, and derived constructors then call CollectFeedbackData, which
 * copies the newest log and a screenshot of the main window into it. SubmitCommand branches on
 * SelectedFeedbackOption: Save archives the folder and copies the zip to a chosen folder, while
 * Send archives it and posts it through ZendeskAdapter on a background task. ClearFeedbackData
 * deletes the folder and the zip when the window closes or the view model asks to close. Derived
 * classes supply the texts, the image and the archive file name.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using VALVINEX.Common.Adapters;
using Tordadex.Common.Logging;
using VALVINEX.Common.Controls.Core;
using TranslationByMarkupExtension;
using Clipboard = System.Windows.Clipboard;
using MessageBox = System.Windows.MessageBox;

namespace VALVINEX.Common.Controls.Feedback
{
    public abstract class BaseFeedbackViewModel
        : ViewModelBase
    {
        /// <summary>
        /// Name of the capture inside the feedback folder. MakeScreenShots writes it,
        /// EditScreenshot watches it, OnChanged reloads it and RemoveScreenshot deletes it, so all
        /// four must agree on it.
        /// </summary>
        const string ScreenshotFileName = "screenshot.jpg";
        /// <summary>
        /// Set once in the constructor to the local time: year, two-digit month and day, a dash,
        /// then two-digit hour, minute and second (month 3 gives "03"). It names the feedback
        /// folder and, in derived classes, the archive.
        /// </summary>
        protected readonly string FeedbackTimeStamp;
        readonly ZendeskCredentials _zendeskCredentials;
        /// <summary>
        /// Ends with a backslash, as "&lt;temp&gt;\feedback\&lt;stamp&gt;\". It holds latest.log
        /// and the screenshot, and it is the folder that gets archived.
        /// </summary>
        readonly string _feedbackFolder;
        readonly string _pathToLog;
        readonly string _supportEmailAddress;
        /// <summary>
        /// Holds the "feedback" subfolder of the path given to the constructor. The zip is written
        /// here, beside the time-stamped folder and not inside it.
        /// </summary>
        readonly string _tempMsiFilePath;
        ICommand _copyHyperlinkCommand;
        ICommand _editScreenshotCommand;
        bool _isBusy;
        string _logText;
        ICommand _removeScreenshotCommand;
        ICommand _saveFeedbackOptionClickCommand;
        BitmapSource _screenshotImage;
        FeedbackOptoions _selectedFeedbackOption;
        ICommand _sendEmailCommand;
        ICommand _sendFeedbackOptionClickCommand;
        ICommand _submitCommand;

        /// <summary>
        /// Raised by OnRequestClose only after the feedback data has been cleared.
        /// </summary>
        public event EventHandler RequestClose;

        public ICommand CopyHyperlinkCommand
        {
            get
            {
                // Each command is created on first get and the same instance is returned
                // afterwards.
                return _copyHyperlinkCommand ??
                       (_copyHyperlinkCommand = new Command(CopyEmailToClipboard));
            }
        }

        public string Description { get; set; }

        public ICommand EditScreenshotCommand
        {
            get { return _editScreenshotCommand ?? (_editScreenshotCommand = new Command(EditScreenshot)); }
        }

        public string Email { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public string LogText
        {
            get { return _logText; }
            set
            {
                _logText = value;
                OnPropertyChanged("LogText");
            }
        }

        public string ProgressMessage
        {
            // Looked up on every get, so it reflects the translation active at read time.
            get { return ResxTranslationProvider.TranslateFromResource("SendingFeedback"); }
        }

        public ICommand RemoveScreenshotCommand
        {
            get { return _removeScreenshotCommand ?? (_removeScreenshotCommand = new Command(RemoveScreenshot)); }
        }


        public ICommand SaveFeedbackOptionClickCommand
        {
            get
            {
                return _saveFeedbackOptionClickCommand ??
                       (_saveFeedbackOptionClickCommand = new Command(SaveFeedbackOptionClick));
            }
        }

        public BitmapSource ScreenshotImage
        {
            get { return _screenshotImage; }
            set
            {
                _screenshotImage = value;
                OnPropertyChanged("ScreenshotImage");
            }
        }

        public abstract string DisplayedImage { get; }

        public abstract string MainMessage1 { get; }

        public abstract string MainMessage2 { get; }

        public FeedbackOptoions SelectedFeedbackOption
        {
            get { return _selectedFeedbackOption; }
            set
            {
                // Returning early on an unchanged value keeps bindings from being notified again.
                if (_selectedFeedbackOption == value)
                {
                    return;
                }

                _selectedFeedbackOption = value;
                OnPropertyChanged("SelectedFeedbackOption");
                // The caption is derived from the option, so its change must be announced together
                // with it.
                OnPropertyChanged("SubmitButtonCaption");
            }
        }

        public ICommand SendEmailCommand
        {
            get { return _sendEmailCommand ?? (_sendEmailCommand = new Command(SendEmailFeedback)); }
        }

        public ICommand SendFeedbackOptionClickCommand
        {
            get
            {
                return _sendFeedbackOptionClickCommand ??
                       (_sendFeedbackOptionClickCommand = new Command(SendFeedbackOptionClick));
            }
        }

        public abstract string SaveOptionDescription1 { get; }

        public abstract string SaveOptionDescription2 { get; }

        public abstract string SaveOptionTitle { get; }

        public abstract string SendOptionDescription { get; }

        public abstract string SendOptionTitle { get; }

        public string Subject { get; set; }

        public string SubmitButtonCaption
        {
            get
            {
                switch (SelectedFeedbackOption)
                {
                    case FeedbackOptoions.Save:
                        return ResxTranslationProvider.TranslateFromResource("FeedbackSaveButton");
                    case FeedbackOptoions.Send:
                        return ResxTranslationProvider.TranslateFromResource("FeedbackSendButton");
                    default:
                        // Untranslated fallback for any option other than Save or Send.
                        return "Submit";
                }
            }
        }

        public ICommand SubmitCommand
        {
            get
            {
                // CanSubmitFeedback gates this command, so with Send selected it stays disabled
                // until Email and Subject pass.
                return _submitCommand ?? (_submitCommand = new Command(SubmitFeedback, CanSubmitFeedback));
            }
        }

        public string SupportEmail
        {
            get { return _supportEmailAddress; }
        }

        public string SupportEmailUri
        {
            // Builds "mailto:" followed by the address, the same string SendEmailFeedback starts.
            get { return String.Format("mailto:{0}", SupportEmail); }
        }

        public string Username { get; set; }

        public abstract string WindowTitle { get; }

        protected string FeedbackFile
        {
            // Placed in the "feedback" folder next to the time-stamped folder, so the archive is
            // written outside the folder it packs.
            get { return Path.Combine(_tempMsiFilePath, FeedbackFileName); }
        }

        private bool IsEmailValid
        {
            get
            {
                // A null or empty address fails before the regex runs.
                if (String.IsNullOrEmpty(Email))
                {
                    return false;
                }
                return Regex.IsMatch(Email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
            }
        }

        protected abstract string FeedbackFileName { get; }

        static BaseFeedbackViewModel()
        {
            // The dialogs' own texts (Properties/Resources.resx) answer every key that the program's
            // translation provider lacks, or all keys when the program sets none.
            TranslationManager.Instance.FallbackProviders.Add(new ResxTranslationProvider(
                "VALVINEX.Common.Controls.Feedback.Properties.Resources", typeof(BaseFeedbackViewModel).Assembly));
        }

        /// <summary>
        /// Only prepares the paths and the folder; derived constructors call CollectFeedbackData
        /// afterwards. Any exception is logged and swallowed, so fields assigned after the failing
        /// step keep their defaults.
        /// </summary>
        protected BaseFeedbackViewModel(string tempMsiFilePath, string pathToLog, string supportEmailAddress, ZendeskCredentials credentials)
        {
            try
            {
                var now = DateTime.Now;
                _pathToLog = pathToLog;
                _supportEmailAddress = supportEmailAddress;
                _zendeskCredentials = credentials;
                _logText = String.Empty;
                _screenshotImage = null;

                // Every other path the class uses hangs off this subfolder.
                _tempMsiFilePath = Path.Combine(tempMsiFilePath, "feedback");

                FeedbackTimeStamp = String.Format("{0}{1}{2}-{3}{4}{5}", now.Year, now.Month.ToString("D2"), now.Day.ToString("D2"),
                                                  now.Hour.ToString("D2"), now.Minute.ToString("D2"), now.Second.ToString("D2"));
                // For example, "<temp>\feedback" and a stamp give "<temp>\feedback\<stamp>\".
                _feedbackFolder = String.Format("{0}\\{1}\\",
                                                    _tempMsiFilePath,
                                                    FeedbackTimeStamp);

                // A folder with the same stamp, left by an instance created in the same second, is
                // wiped so the new one starts empty.
                if (Directory.Exists(_feedbackFolder))
                {
                    Directory.Delete(_feedbackFolder, true);
                }
                Directory.CreateDirectory(_feedbackFolder);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "BaseFeedbackViewModel failed");
            }
        }

        /// <summary>
        /// Hooked to the window's Closing event, so the temp data is removed however the window
        /// closes.
        /// </summary>
        public void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ClearFeedbackData();
        }

        /// <summary>
        /// The log copy and the screenshot share one try block, so a failure while copying the log
        /// also skips the screenshot and is only logged.
        /// </summary>
        protected void CollectFeedbackData()
        {
            try
            {
                var lastLogFilePath = LastLogFilePath();
                // File.Exists(null) is false, so an empty log folder skips the copy.
                if (File.Exists(lastLogFilePath))
                {
                    // Has no overwrite flag, so it depends on the constructor having just created
                    // an empty folder.
                    File.Copy(lastLogFilePath, Path.Combine(_feedbackFolder, "latest.log"));
                    // The displayed text is read back from the copy, not from the live log.
                    LogText = File.ReadAllText(Path.Combine(_feedbackFolder, "latest.log"));
                }
                MakeScreenShots();
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "CollectFeedbackData failed");
            }
        }

        /// <summary>
        /// Returns null when the folder holds no files. Directory.GetFiles throws if the folder is
        /// missing, and CollectFeedbackData catches that.
        /// </summary>
        protected string LastLogFilePath()
        {
            var files = Directory.GetFiles(_pathToLog);
            if (files.Length == 0)
            {
                return null;
            }
            var existFiles = files.Where(dir => File.Exists(dir)).Select(dir => new FileInfo(dir)).ToList();
            // Sorted ascending by last write time, so Last is the most recently written file.
            var lastLogFile = existFiles.OrderBy(x => x.LastWriteTime).ToList().Last();
            return lastLogFile.FullName;
        }

        protected void OnRequestClose()
        {
            // Cleanup runs before the handlers. When the window then closes, OnWindowClosing calls
            // ClearFeedbackData again, and its Exists checks make that second pass do nothing.
            ClearFeedbackData();
            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from causing a null call.
            var handler = RequestClose;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts the action as a task and runs the continuation on the caller's synchronization
        /// context, so the continuation may set bound properties and show dialogs. It must be
        /// called on the UI thread, where FromCurrentSynchronizationContext has a context to
        /// capture.
        /// </summary>
        private void AsyncActionWithProgress(Action action, Action<Task> onFinishedAction = null)
        {
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            Task.Factory.StartNew(action)
                .ContinueWith(t =>
                {
                    IsBusy = false;
                    if (onFinishedAction != null)
                    {
                        onFinishedAction(t);
                    }
                }, scheduler);
        }

        private bool CanSubmitFeedback(object obj)
        {
            // Save is always allowed. Send needs a valid email and a non-empty subject. Any other
            // option value returns false.
            return SelectedFeedbackOption == FeedbackOptoions.Save ||
                (SelectedFeedbackOption == FeedbackOptoions.Send && IsEmailValid
                && !String.IsNullOrEmpty(Subject));
        }

        /// <summary>
        /// Grabs the screen pixels under the process's main window rectangle, so anything
        /// overlapping that window is captured too.
        /// </summary>
        private BitmapSource CaptureApplication()
        {
            var process = Process.GetCurrentProcess();
            var rect = new User32.Rect();
            User32.GetWindowRect(process.MainWindowHandle, ref rect);

            int screenX = rect.left, screenY = rect.top;
            // In screen coordinates, left 100 and right 900 give a width of 800, with the capture
            // starting at x 100.
            int screenWidth = rect.right - rect.left, screenHeight = rect.bottom - rect.top;

            using (var bmp = new Bitmap(screenWidth, screenHeight, PixelFormat.Format32bppArgb))
            using (var graphics = Graphics.FromImage(bmp))
            {
                // Copies from the window's screen origin to the bitmap's top-left corner.
                graphics.CopyFromScreen(screenX, screenY, 0, 0, new System.Drawing.Size(screenWidth, screenHeight));
                // Int32Rect.Empty converts the whole bitmap.
                // WPF copies the GDI bitmap, which is then freed.
                var hBitmap = bmp.GetHbitmap();
                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(
                                   hBitmap,
                                   IntPtr.Zero,
                                   System.Windows.Int32Rect.Empty,
                                   BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    Gdi32.DeleteObject(hBitmap);
                }
            }
        }

        /// <summary>
        /// Removes both the working folder and the zip. Errors are only logged, so closing the
        /// window is not interrupted.
        /// </summary>
        private void ClearFeedbackData()
        {   
            try
            {
                if (Directory.Exists(_feedbackFolder))
                {
                    Directory.Delete(_feedbackFolder, true);
                }
                if (File.Exists(FeedbackFile))
                {
                    File.Delete(FeedbackFile);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "ClearFeedbackData failed");
            }
        }

        private void CopyEmailToClipboard(object obj)
        {
            Clipboard.SetText(SupportEmail);
        }

        /// <summary>
        /// Opens the screenshot with the shell "edit" verb and watches the file, so a save in the
        /// external editor reloads the preview through OnChanged.
        /// </summary>
        private void EditScreenshot(object obj)
        {
            try
            {
                var fileName = Path.Combine(_feedbackFolder, ScreenshotFileName);
                var startInfo = new ProcessStartInfo(fileName) {Verb = "edit"};

                // Filtering on the exact file name keeps other files in the folder from triggering
                // a reload.
                var watcher = new FileSystemWatcher {Path = _feedbackFolder, Filter = ScreenshotFileName};
                watcher.Changed += OnChanged;
                // Enabled before the editor starts, so an early save is not missed.
                watcher.EnableRaisingEvents = true;

                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "Failed to edit screenshot");
            }
        }

        /// <summary>
        /// Captures once, saves a JPEG at quality 90 for the archive, and shows the in-memory
        /// capture rather than the saved file.
        /// </summary>
        private void MakeScreenShots()
        {
            var image = CaptureApplication();

            // FileMode.Create overwrites any earlier screenshot.
            using (var fileStream = new FileStream(Path.Combine(_feedbackFolder, ScreenshotFileName), FileMode.Create))
            {
                var encoder = new JpegBitmapEncoder() {QualityLevel = 90};
                encoder.Frames.Add(BitmapFrame.Create(image));
                encoder.Save(fileStream);
            }
            ScreenshotImage = image;
        }

        /// <summary>
        /// FileSystemWatcher raises events off the UI thread, so the reload is marshalled to the
        /// application dispatcher before the bound property changes.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    var fileName = Path.Combine(_feedbackFolder, ScreenshotFileName);
                    // The file may have been deleted by RemoveScreenshot after the event was
                    // raised.
                    if (File.Exists(fileName))
                    {
                        var uri = new Uri(fileName, System.UriKind.Absolute);
                        var bitmap = new BitmapImage();
                        bitmap.BeginInit();
                        // OnLoad reads the whole file at EndInit and releases it, so the editor
                        // can save again and RemoveScreenshot can delete it.
                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                        // Bypasses WPF's image cache, which could otherwise return the earlier
                        // image for the same URI.
                        bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        bitmap.UriSource = uri;
                        bitmap.EndInit();

                        ScreenshotImage = bitmap;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(LogLevel.Error, ex, "Failed to reload screenshot");
                }
            }));
        }

        private void RemoveScreenshot(object obj)
        {
            try
            {
                // The preview is cleared first, so it disappears even if the delete fails.
                // Deleting the file keeps it out of a later archive.
                ScreenshotImage = null;
                var fileName = Path.Combine(_feedbackFolder, ScreenshotFileName);
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "RemoveScreenshot failed");
            }
        }

        /// <summary>
        /// Archives first, then asks for a target folder. If the user cancels, the zip stays only
        /// in the temp folder until ClearFeedbackData removes it.
        /// </summary>
        private void SaveFeedback()
        {
            try
            {
                ArchiveHelper.ArchiveFolder(_feedbackFolder, FeedbackFile, _tempMsiFilePath);
                var folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                var folderDialogResult = folderDialog.ShowDialog();
                // Ends here without copying on cancel, or when the selected path does not exist.
                if (folderDialogResult != System.Windows.Forms.DialogResult.OK || !Directory.Exists(folderDialog.SelectedPath))
                {
                    return;
                }
                
                var pathToFile = Path.Combine(folderDialog.SelectedPath, FeedbackFileName);
                // Overwrites a zip with the same name already in the chosen folder.
                File.Copy(FeedbackFile, pathToFile, true);

                var fi = new FileInfo(pathToFile);

                var windows = System.Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                // Adds a separator so "explorer.exe" is appended as a file inside the Windows
                // folder.
                if (!windows.EndsWith("\\"))
                {
                    windows += "\\";
                }
                // Explorer with "/select," opens the folder with the copied zip highlighted.
                var info = new ProcessStartInfo(
                    string.Format("{0}explorer.exe", windows))
                {
                    Arguments = string.Format("/select, \"{0}\"", fi.FullName),
                    WindowStyle = ProcessWindowStyle.Normal,
                    WorkingDirectory = windows
                };

                Process.Start(info);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "Failed to save copy feedbcak file");
                // Any failure closes the dialog, which also clears the temp data.
                OnRequestClose();
            }
        }

        private void SaveFeedbackOptionClick(object obj)
        {
            SelectedFeedbackOption = FeedbackOptoions.Save;
        }

        private void SendEmailFeedback(object arg)
        {
            // Starting a mailto URI through the shell opens the user's default mail handler.
            var emailUrl = String.Format("mailto:{0}", _supportEmailAddress);
            try
            {
                Process.Start(new ProcessStartInfo(emailUrl));
            }
            catch (Exception ex)
            {
                // A failure to start the mail handler is only logged as a warning.
                Logger.Log(LogLevel.Warn, ex, ex.Message);
            }
        }

        private void SendFeedbackOptionClick(object obj)
        {
            SelectedFeedbackOption = FeedbackOptoions.Send;
        }

        /// <summary>
        /// Archiving and building the ticket run on the UI thread. Only PostTicket runs on a
        /// background task, and its outcome decides whether the window closes.
        /// </summary>
        private void SendFeedbackToZendesk()
        {
            try
            {
                // Set before archiving, so the busy state covers the whole send. The continuation
                // or the catch resets it.
                IsBusy = true;
                Logger.Log(LogLevel.Debug, "SendFeedbackToZendesk started");
                ArchiveHelper.ArchiveFolder(_feedbackFolder, FeedbackFile, _tempMsiFilePath);
                Logger.Log(LogLevel.Debug, "Folder archived");

                var zendeskAdapter = new ZendeskAdapter(_zendeskCredentials);
                Logger.Log(LogLevel.Debug, "Adapter created");
                // Description falls back to Subject only when null; an empty description is passed
                // as it is.
                zendeskAdapter.CreateTicket(Username, Email, Subject, Description ?? Subject, FeedbackFile);
                Logger.Log(LogLevel.Debug, "Ticket prepared");
                AsyncActionWithProgress(zendeskAdapter.PostTicket, t =>
                {
                    IsBusy = false;

                    // On failure the window stays open with its data, so the user can submit again
                    // or switch to Save.
                    if (t.IsFaulted)
                    {
                        Logger.Log(LogLevel.Error, t.Exception, String.Format("Failed to post a ticket, email:{0}, subject:{1}", Email, Subject));
                        MessageBox.Show(ResxTranslationProvider.TranslateFromResource("FeedbackFailedCreateTicket"));
                        return;
                    }
                    Logger.Log(LogLevel.Info, "Ticket posted, email:{0}, subject:{1}", Email, Subject);
                    MessageBox.Show(ResxTranslationProvider.TranslateFromResource("FeedbackTicketSubmitted"));
                    // Closing after success also deletes the folder and the zip.
                    OnRequestClose();
                });
            }
            catch (Exception ex)
            {
                // Handles failures before posting starts, such as archiving, creating the adapter
                // or building the ticket. Failures of PostTicket itself arrive in the continuation
                // instead.
                Logger.Log(LogLevel.Error, ex, ex.Message);
                IsBusy = false;
                MessageBox.Show(ResxTranslationProvider.TranslateFromResource("FeedbackFailedCreateTicket"));
            }
        }

        /// <summary>
        /// Dispatches on SelectedFeedbackOption. Both branches catch their own errors, and the
        /// outer catch logs anything that still escapes.
        /// </summary>
        private void SubmitFeedback(object arg)
        {
            try
            {
                switch (SelectedFeedbackOption)
                {
                    case FeedbackOptoions.Save:
                        SaveFeedback();
                        break;
                    case FeedbackOptoions.Send:
                        SendFeedbackToZendesk();
                        break;
                    default:
                        Logger.Log(LogLevel.Warn,
                                                 String.Format("Unknown SelectedFeedbackOption: {0} ",
                                                               SelectedFeedbackOption));
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "SubmitFeedback failed");
            }
        }
    }
}
