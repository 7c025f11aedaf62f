using System.Windows;
using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Notifications
{
    public enum IconType
    {
        /// <summary>
        /// Error is 0, so a default IconType value is Error.
        /// </summary>
        Error,
        Warning,
        Notification
    }

    /// <summary>
    /// A message with the icon of its kind and an OK button (NotificationSupervisor shows it).
    /// </summary>
    public partial class NotificationControl : Window
    {
        public NotificationControl(string title, string text, IconType iconType)
        {
            InitializeComponent();
            Title = title;
            messageText.Text = text;
            iconText.Text = iconType == IconType.Error ? "\u26D4" : iconType == IconType.Warning ? "\u26A0" : "\u2139";
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
