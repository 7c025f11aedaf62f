using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Docu_Generator.Common;
using Docu_Generator.Common.Configuration;
using Docu_Generator.Tools;
using Docu_Generator.View;

namespace Docu_Generator.ViewModel
{
    public class HelpButtonViewModel : ViewModelBase
    {
        private RelayCommand openAboutCommand;
        private RelayCommand openPurchaseCommand;
        private RelayCommand openLicenseCommand;
        private RelayCommand openUserGuideCommand;
        private RelayCommand openApsCommand;

        /// <summary>
        /// Returns bool, unlike the other flags, which return Visibility.
        /// </summary>
        public bool IsPurchaseVisible
        {
            get
            {
                return !string.IsNullOrEmpty(GeneralConfiguration.PurchaseLink) && (GeneralConfiguration.PurchaseLink.StartsWith("http://") || GeneralConfiguration.PurchaseLink.StartsWith("https://"));
            }
        }

        public Visibility IsApsVisible
        {
            get
            {
                // Same rule as IsPurchaseVisible, but it yields Collapsed, which also removes the
                // entry from layout.
                if (string.IsNullOrEmpty(GeneralConfiguration.ApsLink)
                    || (!GeneralConfiguration.ApsLink.StartsWith("http://") && !GeneralConfiguration.ApsLink.StartsWith("https://")))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility IsLicenseVisible
        {
            get
            {
                // An empty setting and a path to a missing file both collapse the entry; the file
                // is checked on each get.
                if (string.IsNullOrEmpty(GeneralConfiguration.LicenseAgreement) || !File.Exists(GeneralConfiguration.LicenseAgreement))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility IsUserGuideVisible
        {
            get
            {
                if (string.IsNullOrEmpty(GeneralConfiguration.UserGuide) || !File.Exists(GeneralConfiguration.UserGuide))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public ICommand OpenAboutCommand
        {
            get
            {
                if (openAboutCommand == null)
                {
                    // CanExecute always returns true and the parameter is ignored.
                    openAboutCommand = new RelayCommand(param => this.OpenAbout(), param => true);
                }

                return openAboutCommand;
            }
        }

        public ICommand OpenPurchaseCommand
        {
            get
            {
                if (openPurchaseCommand == null)
                {
                    // The link is read from configuration when the command runs, not when the
                    // command is created.
                    openPurchaseCommand = new RelayCommand(param => this.OpenLink(GeneralConfiguration.PurchaseLink), param => true);
                }

                return openPurchaseCommand;
            }
        }

        public ICommand OpenLicenseCommand
        {
            get
            {
                if (openLicenseCommand == null)
                {
                    openLicenseCommand = new RelayCommand(param => this.OpenFile(GeneralConfiguration.LicenseAgreement), param => true);
                }

                return openLicenseCommand;
            }
        }

        public ICommand OpenUserGuideCommand
        {
            get
            {
                if (openUserGuideCommand == null)
                {
                    // Runs through OpenFile, so the network-share copy applies to the user guide
                    // as well as to the license.
                    openUserGuideCommand = new RelayCommand(param => this.OpenFile(GeneralConfiguration.UserGuide), param => true);
                }

                return openUserGuideCommand;
            }
        }

        public ICommand OpenApsCommand
        {
            get
            {
                if (openApsCommand == null)
                {
                    openApsCommand = new RelayCommand(param => this.OpenLink(GeneralConfiguration.ApsLink), param => true);
                }

                return openApsCommand;
            }
        }

        private void OpenAbout()
        {
            AboutView view = new AboutView();
            // ShowDialog blocks until the about window is closed.
            view.ShowDialog();
        }

        private void OpenFile(string fileName)
        {
            // When running from a network share the file is copied
            // to the temp folder first and opened from there
            if (GeneralConfiguration.AssemblyDirectory.StartsWith("\\\\"))
            {
                // For example, with temp set to C:\Temp and fileName \\server\share\guide.pdf,
                // tempFileName becomes C:\Temp\guide.pdf.
                string temp = Environment.GetEnvironmentVariable("temp");
                string tempFileName = temp + "\\" + Path.GetFileName(fileName);
                // Overwrite is enabled, so opening the file again replaces an earlier copy instead
                // of failing on the existing name.
                File.Copy(fileName, tempFileName, true);
                fileName = tempFileName;
            }

            ProcessStartInfo info = new ProcessStartInfo(fileName);
            // Shell execution opens the file with the application associated with its extension
            // rather than running it as a program.
            info.UseShellExecute = true;
            Process.Start(info);
        } 

        private void OpenLink(string link)
        {
            // Passes the configured link string straight to Process.Start; unlike OpenFile, no
            // temp copy is made.
            Process.Start(link); 
        }
    }
}
