/*
 * Backs the window shown when the application exits on an error. It offers a bindable title and
 * message, a support email address with its mailto link, and commands to open the latest log file
 * and to start an email to support. The log path is looked up again on every open request, so it
 * always targets the newest file at click time. The file is only started, without bringing its
 * window forward or scrolling it. A failure in either command ends in a notification, and an email
 * failure is also logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Documents;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Notifications;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public class ExitErrorWindowViewModel : ViewModelBase
    {
        private string title;
        private string message;

        public ExitErrorWindowViewModel(string title, string message)
        {
            this.title = title;
            this.message = message;
        }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        private string supportEmailAddress;

        /// <summary>
        /// Built as the mailto scheme followed by the configured support address, which gives a URI
        /// that a hyperlink can navigate to.
        /// </summary>
        public string SupportNavigateEmailAddress
        {
            get
            {
                return string.Format("{0}:{1}", "mailto", GeneralConfig.SupportEmailAddress);
            }
            set
            {
                supportEmailAddress = value;
                OnPropertyChanged("SupportNavigateEmailAddress");
            }
        }

        public string SupportEmailAddress
        {
            get
            {
                // A null or empty value falls back to the configured address, so setting an empty
                // string restores the default on the next read.
                if (string.IsNullOrEmpty(supportEmailAddress))
                {
                    supportEmailAddress = GeneralConfig.SupportEmailAddress;
                }
                return supportEmailAddress;
            }
            set
            {
                supportEmailAddress = value;
                OnPropertyChanged("SupportEmailAddress");
            }
        }

        private Command openLogFileCommand;
        public Command OpenLogFileCommand
        {
            // Created once and reused on every later read.
            get { return openLogFileCommand ?? (openLogFileCommand = new Command(OpenLog)); }
        }
        

        private Command requestHyperLinkCommand;
        public Command EmailHyperLinkClickCommand
        {
            get
            {
                return requestHyperLinkCommand ?? (requestHyperLinkCommand = new Command
                    (EmailHyperlinkClick));
            }
        }

        /// <summary>
        /// Public, so it can also be called directly and not only through OpenLogFileCommand.
        /// </summary>
        public void OpenLog(object arg)
        {
            string logPath = LastLogFilePath();
            // Returns quietly when the log folder has no files.
            if (string.IsNullOrEmpty(logPath))
                return;
            try
            {
                var initProcess = new Process
                    {
                        StartInfo =
                            {
                                FileName = logPath
                            }
                    };


                // Starting the log path as a process lets the system open the file with the
                // program associated with its type.
                initProcess.Start();
            }
            catch (Exception)
            {
                NotificationSupervisor.ShowCommonNotification(ResxTranslationProvider.TranslateFromResource("MessageTitleError"), ResxTranslationProvider.TranslateFromResource("LogFileCannotBeOpened"), IconType.Warning);
            }
        }

        public void EmailHyperlinkClick(object arg)
        {
            // A null parameter is ignored. Any other value must be a Hyperlink, because the cast
            // sits outside the try.
            if (arg == null)
                return;
            var link = (Hyperlink)arg;
            try
            {
                // A link without a NavigateUri throws here, and the catch below handles it.
                if (!string.IsNullOrEmpty(link.NavigateUri.ToString()))
                {
                    // Handing the URI to Process.Start lets the system start the handler for its
                    // scheme, such as the mail client for a mailto link.
                    System.Diagnostics.Process.Start(new ProcessStartInfo(link.NavigateUri.ToString()));
                }
            }
            catch (Exception ex)
            {
                // The full exception is logged before the user sees the short translated
                // notification.
                Logger.Log(LogLevel.Error, ex, ex.Message);
                NotificationSupervisor.ShowCommonNotification(ResxTranslationProvider.TranslateFromResource("MessageTitleError"), ResxTranslationProvider.TranslateFromResource("CannotSendEmailToSupport"), IconType.Error);
            }
        }

        /// <summary>
        /// Returns the full path of the file with the latest last write time directly in the log
        /// folder, or null when the folder is empty. Paths that have disappeared by the time they
        /// are checked are skipped.
        /// </summary>
        private string LastLogFilePath()
        {
            string[] loggFilesDirectoryPath = Directory.GetFiles(GeneralConfig.PathToLog);
            if (loggFilesDirectoryPath.Length == 0)
                return null;

            var fileLogInfoList = loggFilesDirectoryPath
                .Where(dir => File.Exists(dir))
                .Select(dir => new FileInfo(dir)).ToList();

            FileInfo lastLogFileInfo =
                (fileLogInfoList.OrderBy(x => x.LastWriteTime)).ToList().Last();

            return lastLogFileInfo.FullName;
        }
    }
}
