/*
 * Starts the application by setting culture and translations, configuring logging and the message
 * provider, and parsing any command-line arguments. It then opens either the license window or the
 * main window. A bad argument ends the process with its message printed to the launching console
 * instead of opening a window. Any exception while opening the first window is logged as fatal and
 * rethrown.
 */
using System;
using System.Globalization;
using AppvGenWpf.Configurations;
using System.Reflection;
using System.Windows;
using AppvGenWpf.Messaging;
using System.Runtime.InteropServices;
using BusinessLayer.Common.Messaging;
using TranslationByMarkupExtension;
using log4net;
using log4net.Config;
using System.Threading;
using AppvGenWpf.log4netConfigurations;

namespace AppvGenWpf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Logger named after App, used for argument errors and startup failures.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        static extern bool FreeConsole();

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Culture and the translation provider are set first, so every window created below
            // loads its text in that language.
            SetCulture();

            log4netConfig.Initialize();
            Messages.SetMessageProvider(new AppVGeneratorMessageProvider());

            if (e.Args.Length > 0)
            {
                try
                {
                    AppvGenWpf.Configurations.CommandLineArguments.Fill(e.Args);
                }
                catch (AppvGenWpf.Configurations.CommnadLineArgumentsException ex)
                {
                    // A GUI process has no console. Passing -1 attaches to the parent process's
                    // console so the message appears in the terminal that ran the command, and
                    // FreeConsole detaches again afterwards.
                    AttachConsole(-1);
                    Console.WriteLine("\n" + ex.Message);
                    FreeConsole();

                    Log.Error(ex.Message);

                    // Shutdown followed by return keeps any window from opening after a bad
                    // argument.
                    Shutdown();
                    return;
                }
            }


            Licensing.TordadexLicense.Details.IsShowingOnStart = true;
            try
            {
                if (!Licensing.TordadexLicense.Details.IsLicensed)
                {
                    // Without a license only the license form opens, and the main window is not
                    // created.
                    var form = new AdditionalForms.LicenseForm();
                    form.Show();
                }
                else
                {
                    FormMain form = new FormMain();
                    // On an 800x600 screen the window is sized to 772x560 to fit. The saved sizes
                    // below can still override this.
                    if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width == 800 && System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height == 600)
                    {
                        form.Width = 772;
                        form.Height = 560;
                    }

                    // A saved size is used only if it is positive and smaller than the screen, so
                    // a stored height of 900 on a 768-pixel-high screen is ignored.
                    if (AppvGenWpf.Properties.Settings.Default.Heigth > 0 && AppvGenWpf.Properties.Settings.Default.Heigth < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height)
                    {
                        form.Height = AppvGenWpf.Properties.Settings.Default.Heigth;
                    }

                    if (AppvGenWpf.Properties.Settings.Default.Width > 0 && AppvGenWpf.Properties.Settings.Default.Width < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
                    {
                        form.Width = AppvGenWpf.Properties.Settings.Default.Width;
                    }
                    
                    form.Show();
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Set Culture.
        /// </summary>
        private void SetCulture()
        {
            CultureInfo culture = null;

            // Both branches pick en-US, so every Language value gets the same culture.
            switch (GeneralConfig.Language)
            {
                    case LanguageType.English:
                        culture = new CultureInfo("en-US");
                        break;
                default:
                    culture = new CultureInfo("en-US");
                    break;
            }

            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // Translations come from the AppvGenWpf.Properties.Resources resources of the
            // executing assembly. The provider is set before CurrentLanguage.
            TranslationManager.Instance.TranslationProvider = new ResxTranslationProvider("AppvGenWpf.Properties.Resources",
                                                                                          Assembly.GetExecutingAssembly());

            TranslationManager.Instance.CurrentLanguage = culture;
        }
    }
}
