using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    /// <summary>
    /// The part of a window that holds the fields of a new row.
    /// </summary>
    public class MsiContentControl : ContentControl
    {
    }
}
