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
}
