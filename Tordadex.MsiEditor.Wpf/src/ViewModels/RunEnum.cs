namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// describes a view capability to run in one of the windows states
    /// </summary>
    public enum RunEnum
    {
        Unknown = 0,
        /// <summary>
        /// Values are explicit and gapped, so casting other integers gives unnamed values.
        /// </summary>
        Normal = 1,
        Maximized = 3,
        Minimized = 7
    }
}
