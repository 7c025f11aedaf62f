using System.Drawing;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using Docu_Generator.Common.Configuration;
using TranslationByMarkupExtension;

namespace Docu_Generator.Common
{
    /// <summary>
    /// The notification-area icon of the recording window: a double-click brings the window to the
    /// front, and the first recording shows a hint balloon once.
    /// </summary>
    public class TaskbarManager
    {
        private static readonly TaskbarManager instance = new TaskbarManager();

        private readonly NotifyIcon notifyIcon;

        private Window window;

        private TaskbarManager()
        {
            this.notifyIcon = new NotifyIcon
            {
                Icon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location),
                Text = "Docu Generator",
                Visible = true
            };
            this.notifyIcon.DoubleClick += (s, a) =>
            {
                if (this.window != null)
                {
                    this.window.Show();
                    this.window.Activate();
                }
            };
        }

        public static TaskbarManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Ties the icon to the window; it leaves the notification area when the window closes.
        /// </summary>
        public void SetWindow(Window window)
        {
            this.window = window;
            this.notifyIcon.Visible = true;
            window.Closed += (s, a) => this.notifyIcon.Visible = false;
        }

        /// <summary>
        /// Shows the hint for the first recording and notes that it was shown.
        /// </summary>
        public void ShowFirstTimeBalloon(int seconds)
        {
            this.notifyIcon.ShowBalloonTip(seconds * 1000, TranslationManager.Instance["TaskbarManager.FirstTimeTitle"], TranslationManager.Instance["TaskbarManager.FirstTimeText"], ToolTipIcon.Info);
            GeneralConfiguration.IsRecordFirstStart = false;
            GeneralConfiguration.Save();
        }
    }
}
