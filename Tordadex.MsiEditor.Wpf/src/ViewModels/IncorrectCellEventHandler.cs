/*
 * Declares a cell handler that takes only the event data and no sender.
 */
using Tordadex.MsiEditor.Wpf.Controls;


namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public delegate void IncorrectCellEventHandler(IncorrectCellTypeEventArgs e);
}
