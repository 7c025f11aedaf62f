/*
 * Runs when the application starts: it sets the UI language, hooks logging for unhandled
 * exceptions, parses command-line arguments and then picks the first window. With no special
 * arguments the mode-selection view opens. A record request opens the recording view instead. A
 * convert request loads the given .dscn package, saves it and shuts the application down with an
 * exit code. This handler is attached to Startup inside the generated InitializeComponent and runs
 * during Run, so the StartupUri it assigns replaces the one set there.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Docu_Generator.Common;
using Docu_Generator.Common.Configuration;
using Docu_Generator.Common.Exceptions;
using Docu_Generator.Hook;
using TranslationByMarkupExtension;
using System.Globalization;
using System.Reflection;

namespace Docu_Generator
{
    public partial class App
    {
        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            // Runs first so that translated strings read later in this method, such as the
            // none-key text, come from the chosen language.
            this.SetCulture();

            // Dispatcher exceptions are those thrown on the UI thread. The domain event also
            // catches exceptions from other threads. Both handlers only log.
            Current.DispatcherUnhandledException += this.Current_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += this.CurrentDomain_UnhandledException;

            if (e.Args.Length > 0)
            {
                //parse parameters
                try
                {
                    // A malformed argument list surfaces as CommnadLineArgumentsException; any
                    // other exception type is not caught here.
                    CommandLineParser.Parse(e.Args);
                }
                catch (CommnadLineArgumentsException ex)
                {
                    // A windowed app has no console of its own, so the message is written to the
                    // console that launched it; -1 is the Windows value meaning the parent
                    // process's console. The leading newline moves the text below the shell
                    // prompt.
                    Win32Api.AttachConsole(-1);
                    Console.WriteLine('\n' + ex.Message);
                    Win32Api.FreeConsole();
                    // Shutdown does not leave this method, so the return keeps the lines below from
                    // running.
                    this.Shutdown(1);
                    return;
                }
            }

            // Default start window, replacing the one assigned in InitializeComponent.
            this.StartupUri = new Uri("View/SelectModeView.xaml", UriKind.Relative);

            // Recording takes precedence: when it is requested, any file to convert is ignored.
            if (SessionConfiguration.Instance.RecordNewScenarion)
            {
                this.StartupUri = new Uri("View/RecordScenarioView.xaml", UriKind.Relative);
                // With the none-key option, the snapshot hotkey label shows the translated "none"
                // text and the matching flag is switched on.
                if (SessionConfiguration.Instance.NoneKey)
                {
                    GeneralConfiguration.HotKeysMakeFreeSnapshot = TranslationManager.Instance["HotKeysView.NoneKeyText"];
                    GeneralConfiguration.IsNoneKeySnapshotOn = true;
                }
            }
            else if (!string.IsNullOrEmpty(SessionConfiguration.Instance.FileToConvert))
            {
                // If the file does not exist, nothing is logged and the mode-selection view opens
                // as usual.
                if (File.Exists(SessionConfiguration.Instance.FileToConvert))
                {
                    string extension = Path.GetExtension(SessionConfiguration.Instance.FileToConvert);
                    // The comparison is case-sensitive, so a name ending in ".DSCN" is rejected.
                    if (string.IsNullOrEmpty(extension) || extension != ".dscn")
                    {
                        Factory.Log.Error("Can not convert non dscn file");
                        this.Shutdown(1);
                    }
                    else
                    {
                        RecentFilesManager.Add(SessionConfiguration.Instance.FileToConvert);
                        DscnPackageManager.LoadDscnPackage(SessionConfiguration.Instance.FileToConvert);
                        // Save(true) returns false when the user cancels; exit code 0 means
                        // converted and 1 means cancelled or rejected.
                        if (SaveScenarioManager.Instance.Save(true))
                        {
                            Factory.Log.Info("File successfully converted");
                            this.Shutdown(0);
                        }
                        else
                        {
                            Factory.Log.Info("Convertion canceled by user");
                            this.Shutdown(1);
                        }
                    }
                }
            }

        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so it is cast before logging.
            Factory.Log.FatalException("Fatal domain unhandled exception!", (Exception) e.ExceptionObject);
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled is left false, so WPF still treats the exception as unhandled after it is
            // logged.
            Factory.Log.FatalException("Fatal dispatcher unhandled exception!", e.Exception);
        }

        private void SetCulture()
        {
            try
            {
                // An unknown culture name makes the CultureInfo constructor throw, and the catch
                // falls back to en-US.
                TranslationManager.Instance.CurrentLanguage = new CultureInfo(GeneralConfiguration.Language);
            }
            catch (Exception ex)
            {
                Factory.Log.ErrorException("Wrong Language parameter", ex);
                TranslationManager.Instance.CurrentLanguage = new CultureInfo("en-US");
            }

            // The base name has to match the embedded resource name in this assembly, or lookups
            // find no strings.
            TranslationManager.Instance.TranslationProvider = new ResxTranslationProvider("Docu_Generator.Localization.Resources",
                                                                                          Assembly.GetExecutingAssembly());
        }
    }
}
