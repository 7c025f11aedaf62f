/*
 * Two severities: Error is 0 and the default, Warning is 1.
 */
namespace Tordadex.MsiEditor.Wpf.Controls
{
    public enum CustomActionErrorType
    {
        Error,
        Warning
    }

}
