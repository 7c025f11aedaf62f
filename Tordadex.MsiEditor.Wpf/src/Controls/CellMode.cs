/*
 * Lists the modes a grid cell can take: display, edit or insert.
 */
namespace Tordadex.MsiEditor.Wpf.Controls
{
    public enum CellMode
    {
        Display,
        Edit,
        Insert
    }
}
