/*
 * Lists four MSI system tables by their exact names, underscores included.
 */
namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public enum ExcludedTables
    {
        _Columns,
        _Storages,
        _Streams,
        _Tables
    }
}
