/*
 * Shows the license prompt bound to the shared license details and decides, when it closes,
 * whether the main window opens. The buttons feed one flag: Continue, or becoming licensed through
 * the about dialog, sets it before closing, while Cancel closes with it unset. On closing, the
 * main window is created and sized only when that flag is set and the details ask for showing on
 * start. The buy button sends a configured link through a check that lets web and mail links
 * through as they are and turns other text into a full path that must exist.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using AppvGenWpf.Configurations;
using AppvGenWpf.Licensing;
using AppvGenWpf.Properties;

namespace AppvGenWpf.AdditionalForms
{
    /// <summary>
    /// Interaction logic for LicenseForm.xaml
    /// </summary>
    public partial class LicenseForm : Window
    {
        /// <summary>
        /// Read by Window_Closing; while false, closing does not open the main window, as after
        /// Cancel or closing the window directly.
        /// </summary>
        private bool IsEvaluate;

        public LicenseForm()
        {
            InitializeComponent();
            DataContext = AppvGenWpf.Licensing.TordadexLicense.Details;
            IsEvaluate = false;
        }

        public LicenseForm(string type)
        {
            InitializeComponent();
            DataContext = AppvGenWpf.Licensing.TordadexLicense.Details;
            // Colors red the text of the feature named by type; any other string leaves every text
            // unchanged, and IsEvaluate stays at its default false.
            switch (type)
            {
                case "Import Folder":
                    importFolderText.Foreground = new SolidColorBrush(Colors.Red);
                    break;
                case "Actions pool":
                    actionPoolText.Foreground = new SolidColorBrush(Colors.Red);
                    break;
                case "Import Export Files":
                    import_export_filesText.Foreground = new SolidColorBrush(Colors.Red);
                break;
                case "Properties":
                    propertiesText.Foreground = new SolidColorBrush(Colors.Red);
                    break;
                case "Registry":
                    registryText.Foreground = new SolidColorBrush(Colors.Red);
                    break;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (TordadexLicense.Details.IsShowingOnStart && IsEvaluate)
            {   
                var screen = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                FormMain mainWindow = new FormMain();

                // Default size for an 800 by 600 screen; the saved size below then replaces either
                // side only when it is positive and smaller than the screen, e.g. a saved height
                // of 700 on a 768-high screen is used, 900 is not.
                if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width == 800 && System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height == 600)
                {
                    mainWindow.Width = 772;
                    mainWindow.Height = 560;
                }

                if (Settings.Default.Heigth>0 && Settings.Default.Heigth< System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height)
                {
                    mainWindow.Height = Settings.Default.Heigth;
                }
                if (Settings.Default.Width > 0 && Settings.Default.Width < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
                {
                    mainWindow.Width = Settings.Default.Width;
                }

                mainWindow.Show();
            }
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            IsEvaluate = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnLicense_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new AboutDialog();
            dlg.Owner = this;
            dlg.ShowDialog();

            // ShowDialog is modal, so this check runs after the dialog closes; becoming licensed
            // there counts like Continue.
            if (TordadexLicense.Details.IsLicensed)
            {
                IsEvaluate = true;
                this.Close();
            }
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            var link = GeneralConfig.BuyNowLink;
            OpenLink(link);
        }

        private void OpenLink(string url)
        {
            if (!CheckUri(ref url))
            {
                return;
            }

            // Shell execute lets the system open the link or path with its default handler instead
            // of starting it as a program.
            var processStartInfo = new ProcessStartInfo(url)
            {
                UseShellExecute = true 
            };

            try
            {
                // Start can return null when no new process is started; Close only frees the
                // handle and leaves the opened program running.
                var process = Process.Start(processStartInfo);
                if (process != null)
                {
                    process.Close();
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                MessageBox.Show(e.Message + "\n" + url, "Install application");
            }
        }

        private bool CheckUri(ref string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;

            // Web and mail links pass unchanged; anything else is treated as a path relative to
            // the application folder, and the resolved path is written back through ref so
            // OpenLink starts that.
            if (url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("mailto:"))
                return true;

            url = NormilizePath(url, string.Empty, AppDomain.CurrentDomain.BaseDirectory);

            if (!System.IO.File.Exists(url) && !System.IO.Directory.Exists(url))
                return false;

            return true;
        }

        /// <summary>
        /// A relative, non-UNC path is resolved against defaultRoot by switching the process
        /// current directory for GetFullPath and then restoring it, e.g. "docs\a.pdf" with root
        /// "C:\App\" becomes "C:\App\docs\a.pdf"; an empty path becomes root plus defaultRelative,
        /// or the current directory when the root is not absolute.
        /// </summary>
        private string NormilizePath(string path, string defaultRelative, string defaultRoot)
        {
            if (string.IsNullOrEmpty(path))
            {
                if (!string.IsNullOrEmpty(defaultRoot) && (System.IO.Path.IsPathRooted(defaultRoot) || defaultRoot.StartsWith("\\\\")))
                    path = System.IO.Path.Combine(defaultRoot, defaultRelative);
                else
                    path = Environment.CurrentDirectory;
            }
            else if (!System.IO.Path.IsPathRooted(path) && !path.StartsWith("\\\\"))
            {
                var oldCur = Environment.CurrentDirectory;
                if (!string.IsNullOrEmpty(defaultRoot) && (System.IO.Path.IsPathRooted(defaultRoot) || defaultRoot.StartsWith("\\\\")))
                    Environment.CurrentDirectory = defaultRoot;

                path = System.IO.Path.GetFullPath(path);
                Environment.CurrentDirectory = oldCur;
            }
            return path;
        }
    }
}
