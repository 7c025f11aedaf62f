using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Configuration
{
    public static partial class GeneralConfig
    {
        /// <summary>
        /// The main window's model, set by the start (App).
        /// </summary>
        public static MainWindowViewModel MainWindowViewModel { get; set; }
    }
}
