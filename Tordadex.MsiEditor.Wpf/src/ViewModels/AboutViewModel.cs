using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// The About window's model: the product and registration page of the main window's model.
    /// </summary>
    public class AboutViewModel : ViewModelBase
    {
        public AboutViewModel()
        {
            About = new AboutWindowViewModel(GeneralConfig.MainWindowViewModel);
        }

        public AboutWindowViewModel About { get; private set; }
    }
}
