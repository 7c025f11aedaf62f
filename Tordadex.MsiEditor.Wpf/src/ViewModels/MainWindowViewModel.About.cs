using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Views;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public partial class MainWindowViewModel
    {
        private Command aboutCommand;

        /// <summary>
        /// Help, About: the product, its licence and the product key (AboutView).
        /// </summary>
        public Command AboutCommand
        {
            get { return aboutCommand ?? (aboutCommand = new Command(param => new AboutView { Owner = GeneralConfig.MainWindow }.ShowDialog())); }
        }
    }
}
