namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core
{
    /// <summary>
    /// Marks class with the capability of becoming active
    /// </summary>
    public interface IActivateable
    {
        /// <summary>
        /// A step view calls this from its Loaded handler when its DataContext implements this
        /// interface.
        /// </summary>
        void Activate();
    }
}
