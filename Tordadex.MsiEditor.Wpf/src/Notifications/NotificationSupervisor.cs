using Tordadex.MsiEditor.Wpf.Configuration;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.Notifications
{
    /// <summary>
    /// Shows the editor's messages over its main window.
    /// </summary>
    public static class NotificationSupervisor
    {
        /// <summary>
        /// A modal message waits for OK; the others stay open beside the editor until closed.
        /// </summary>
        public static void ShowCommonNotification(string title, string text, IconType iconType, bool isModal = true)
        {
            var window = new NotificationControl(title, text, iconType);
            var mainWindow = GeneralConfig.MainWindow;
            if (mainWindow != null && mainWindow.IsVisible)
            {
                window.Owner = mainWindow;
            }
            else
            {
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }

            if (isModal)
            {
                window.ShowDialog();
            }
            else
            {
                window.Show();
            }
        }

        /// <summary>
        /// Tells that a function needs a registered product key; textKey names the text in the
        /// translations.
        /// </summary>
        public static void ShowLicenseNotificationWindow(string title, string textKey)
        {
            ShowCommonNotification(title, ResxTranslationProvider.TranslateFromResource(textKey), IconType.Notification);
        }
    }
}
