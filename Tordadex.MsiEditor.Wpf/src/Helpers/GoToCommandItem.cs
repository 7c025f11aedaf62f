/*
 * Pairs a display text with the command it runs.
 */
using System.Windows.Input;

namespace Tordadex.MsiEditor.Wpf.Helpers
{
    public class GoToCommandItem
    {
        public string UIText { get; set; }
        public ICommand Command { get; set; }
    }
}
