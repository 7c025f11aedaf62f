/*
 * Two operation kinds: Parse is 0 and the default, Import is 1.
 */
namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public enum ImportOperationType
    {
        Parse,
        Import
    }
}
