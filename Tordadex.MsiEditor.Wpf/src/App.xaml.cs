/*
 * Sets up the texts, the language and logging before it builds the main window, whose model
 * GeneralConfig keeps for the rest of the program; an error that reaches the dispatcher is logged
 * and shown, then ends the program.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.ViewModels;
using Tordadex.MsiEditor.Wpf.Views;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf
{
    /// <summary>
    /// The start: translations in the language of the settings, logging (Tordadex.Common.Logging, configured by
    /// App.config), then the main window; an error that reaches the dispatcher ends the program
    /// through the exit-error window.
    /// </summary>
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            DispatcherHelper.Initialize();
            // The provider is set before the language, so handlers of LanguageChanged already find
            // the texts.
            TranslationManager.Instance.TranslationProvider = new ResxTranslationProvider("Tordadex.MsiEditor.Wpf.Resources.Translations", typeof(App).Assembly);
            // The first read of GeneralConfig loads the settings; any language but German gives
            // en-US, and no event is raised when the thread already has that culture.
            TranslationManager.Instance.CurrentLanguage = new CultureInfo(GeneralConfig.Language == LanguageType.German ? "de-DE" : "en-US");
            Logger.Log(LogLevel.Info, "MSI Editor starts.");

            GeneralConfig.MainWindowViewModel = new MainWindowViewModel();
            MainWindow = new MainWindowView { DataContext = GeneralConfig.MainWindowViewModel };
            MainWindow.Show();
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Logger.Log(LogLevel.Fatal, e.Exception, "Unhandled error; the editor closes.");
            // Marking the error handled keeps the dispatcher running, so the error window can be
            // shown before Shutdown ends with exit code 1.
            e.Handled = true;
            var viewModel = new ExitErrorWindowViewModel(
                ResxTranslationProvider.TranslateFromResource("ExitErrorTitle"),
                string.Format(ResxTranslationProvider.TranslateFromResource("ExitErrorMessage"), e.Exception.Message));
            new ExitErrorWindow(viewModel).ShowDialog();
            Shutdown(1);
        }
    }
}
