using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// The parameters of the feature selected in the features tab: the view edits the cells of
    /// its Feature row, found through MainWindow.CurrentView.
    /// </summary>
    public class FeatureParametersViewModel : ViewModelBase
    {
        public MainWindowViewModel MainWindow
        {
            get { return GeneralConfig.MainWindowViewModel; }
        }
    }
}
