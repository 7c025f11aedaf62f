/*
 * Mirrors System.EventHandler; unqualified EventHandler in this namespace binds to this one.
 */
namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public delegate void EventHandler(object sender, System.EventArgs e);
}
