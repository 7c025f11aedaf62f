/*
 * Holds what an error dialog shows: a title, a button caption, a message and an optional list of
 * error lines, all fixed once the instance is built through Create. On construction it also finds
 * the most recently written file in the configured log folder. The open-log command shows that
 * file to the user, scrolled to its end, and any failure there becomes a warning notification. The
 * close command needs the dialog's Window as its parameter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Notifications;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public class ErrorViewModel : ViewModelBase
    {
        private readonly string buttonName;
        private readonly List<String> errors;
        private string logPath;
        private readonly string message;
        private readonly string title;
        private Command closeWindowCommand;
        private Command openLogFileCommand;

        /// <summary>
        /// Private, so instances come only from Create.
        /// </summary>
        private ErrorViewModel(string title, string buttonName, string message, List<string> errorList)
        {
            this.title = title;
            this.message = message;
            this.buttonName = buttonName;

            // True only for a null list; an empty but non-null list counts as not empty.
            IsEmptyErrorList = errorList == null;
            errors = errorList;

            LogPath = LastLogFilePath();
        }

        public string ButtonName
        {
            get { return buttonName; }
        }

        public Command CloseWindowCommand
        {
            get { return closeWindowCommand ?? (closeWindowCommand = new Command(CloseWindow)); }
        }

        public List<string> Errors
        {
            get { return errors; }
        }

        public bool IsEmptyErrorList { get; private set; }

        public string LogPath
        {
            get { return logPath; }
            set { logPath = value; }
        }

        public string Message
        {
            get { return message; }
        }

        public Command OpenLogFileCommand
        {
            get { return openLogFileCommand ?? (openLogFileCommand = new Command(OpenLog)); }
        }


        public string Title
        {
            get { return title; }
        }

        public static ErrorViewModel Create(string title, string buttonName, string message, List<string> errorList)
        {
            return new ErrorViewModel(title, buttonName, message, errorList);
        }

        private void CloseWindow(object param)
        {
            // Any parameter that is not a Window, including null, is ignored.
            var window = param as Window;
            if (window == null)
                return;
            window.Close();
        }

        private string LastLogFilePath()
        {
            // Lists only the files directly in the log folder, not those in subfolders.
            string[] loggFilesDirectoryPath = Directory.GetFiles(GeneralConfig.PathToLog);
            if (loggFilesDirectoryPath.Length == 0)
                return null;

            // Drops paths that no longer exist by the time they are checked.
            var fileLogInfoList = loggFilesDirectoryPath
                .Where(dir => File.Exists(dir))
                .Select(dir => new FileInfo(dir)).ToList();

            // Sorting by last write time in ascending order puts the newest file last. For files
            // written at times t1 < t2, the one written at t2 is returned.
            FileInfo lastLogFileInfo =
                (fileLogInfoList.OrderBy(x => x.LastWriteTime)).ToList().Last();

            return lastLogFileInfo.FullName;
        }

        private void OpenLog(object arg)
        {
            // There is nothing to open when no log file was found at construction.
            if (string.IsNullOrEmpty(LogPath))
                return;
            try
            {
                var initProcess = new Process
                    {
                        StartInfo =
                            {
                                FileName = LogPath
                            }
                    };


                // Starting a process whose file name is the log path lets the system open the file
                // with the program associated with its type.
                initProcess.Start();
                // Waits until the opened program is ready for input, so the following window and
                // key calls reach a running interface. If the program has no graphical interface,
                // this throws and control lands in the catch.
                initProcess.WaitForInputIdle();
                // Shows the program's main window with command 1, the normal show mode.
                NativeMethods.ShowWindow(initProcess.MainWindowHandle, 1);
                // Ctrl+End moves to the end of the text, so the view lands on the last lines of
                // the log.
                SendKeys.SendWait("^{END}");
            }
            catch (Exception)
            {
                NotificationSupervisor.ShowCommonNotification(ResxTranslationProvider.TranslateFromResource("MessageTitleError"), ResxTranslationProvider.TranslateFromResource("LogFileCannotBeOpened"), IconType.Warning);
            }
        }


        #region Nested type: NativeMethods

        /// <summary>
        /// Holds the user32 import used to show the log viewer's window.
        /// </summary>
        internal static class NativeMethods
        {
            [DllImport("user32.dll")]
            internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        }

        #endregion
    }
}
