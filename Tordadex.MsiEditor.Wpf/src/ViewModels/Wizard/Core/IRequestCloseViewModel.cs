namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core
{
    /// <summary>
    /// Marks a view model that can ask its view to close
    /// </summary>
    public interface IRequestCloseViewModel
    {
        /// <summary>
        /// Written as System.EventHandler on purpose, because the unqualified name would resolve to
        /// the ViewModels EventHandler delegate.
        /// </summary>
        event System.EventHandler RequestClose;
    }
}
