/*
 * Delete (0, the default) or Update; shares its name with WPF's SelectionMode.
 */
namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public enum SelectionMode
    {
        Delete,
        Update
    }
}
