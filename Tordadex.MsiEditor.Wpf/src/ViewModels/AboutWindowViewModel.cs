/*
 * Supplies the data and commands of the shared About window from this application's license
 * details, GeneralConfig, assembly metadata and the main window view model. The constructor reads
 * the license state and the saved product key. RefreshRegInfo copies the license fields into
 * notifying properties, and Register calls it again after every registration attempt. Link and
 * file commands are created on first access and cached, and they log rather than throw on failure.
 * Properties with empty setters are computed on each read, so assignments to them have no effect.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.Licensing;
using AppvGenWpf.Licensing;
using VALVINEX.Common.AboutWindow;
using LogLevel = Tordadex.Common.Logging.LogLevel;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public sealed class AboutWindowViewModel : VALVINEX.Common.AboutWindow.AboutWindowViewModel
    {
        /// <summary>
        /// Source of the new-version flag and label shown in this window.
        /// </summary>
        private readonly MainWindowViewModel currentViewModel;
        private string buttonName;
        private ICommand buyNowCommand;
        private ICommand downloadNewVersionCommand;
        private ICommand exitCommand;
        private bool isRegistered;
        private ICommand openHomepageCommand;
        private ICommand openLicenseAgreementCommand;
        private ICommand openSupportPortalCommand;
        private string purchaseDate;
        private string regName;
        private ICommand registerCommand;
        private string serialKey;
        private uint userLicensesNumber;
        private string validTo;
        private bool isUnlimited;

        public AboutWindowViewModel(MainWindowViewModel mainWindowVm)
        {
            currentViewModel = mainWindowVm;
            // IsRegistered starts from the license, not from whether a key is stored.
            IsRegistered = TordadexLicense.Details.IsLicensed;
            // Unregistered users see the register label; licensed users see the change-key label.
            ButtonName = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource(!IsRegistered ? "AboutView.ButtonRegister" : "AboutView.ButtonChangeProductKey");
            SerialKey = GeneralConfig.SerialKey;
            RefreshRegInfo();
        }

        /// <summary>
        /// The setter raises PropertyChanged so the bound button text follows Register's changes.
        /// </summary>
        public override string ButtonName
        {
            get { return buttonName; }
            set
            {
                buttonName = value;
                OnPropertyChanged("ButtonName");
            }
        }

        public override ICommand BuyNowCommand
        {
            // Each command field is filled on first read and reused afterwards.
            get { return buyNowCommand ?? (buyNowCommand = new Command(param => OpenBuyNowPage(), null)); }
        }

        public override string CopyrightText
        {
            get
            {
                // Indexing [0] requires the executing assembly to carry an
                // AssemblyCopyrightAttribute.
                object[] customAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                string copyright = ((AssemblyCopyrightAttribute)customAttributes[0]).Copyright;
                return copyright;
            }
            protected set { }
        }

        public override ICommand DownloadNewVersionCommand
        {
            get { return downloadNewVersionCommand ?? (downloadNewVersionCommand = new Command(param => DownloadNewVersion(), null)); }
        }

        public override bool IsUnlimited
        {
            get { return isUnlimited; }
            protected set
            {
                isUnlimited = value; 
                OnPropertyChanged("IsUnlimited");
            }
        }

        public override ICommand EnterRegInfoCommand
        {
            get { return registerCommand ?? (registerCommand = new Command(param => Register(), param => true)); }
        }

        public override ICommand ExitCommand
        {
            get { return exitCommand ?? (exitCommand = new Command(CloseWindow, param => true)); }
        }

        public override string HomepageLink
        {
            get { return GeneralConfig.ProductPage; }
            protected set { }
        }

        public override bool IsNewVersionAvailable
        {
            // Read from the main view model on every get, so it reflects that model's current
            // state.
            get { return currentViewModel.NewVersionAvailable; }
            protected set { }
        }

        public override bool IsRegKeyNotValid { get; protected set; }

        public override bool IsRegistered
        {
            get { return isRegistered; }
            protected set
            {
                isRegistered = value;
                OnPropertyChanged("IsRegistered");
            }
        }

        public override string LicenseAgreementLink
        {
            get { return GeneralConfig.EditorLicenseFilePath; }
            protected set { }
        }

        public override string NewVersion
        {
            get { return currentViewModel.NewVersionMenuItem; }
            protected set { }
        }

        public override ICommand OpenHomepageCommand
        {
            get { return openHomepageCommand ?? (openHomepageCommand = new Command(param => OpenProductPage(), null)); }
        }

        public override ICommand OpenLicenseAgreementCommand
        {
            get { return openLicenseAgreementCommand ?? (openLicenseAgreementCommand = new Command(param => OpenLicense(), null)); }
        }

        public override ICommand OpenSupportPortalCommand
        {
            get { return openSupportPortalCommand ?? (openSupportPortalCommand = new Command(param => OpenLinkInBrowser(GeneralConfig.SupportPortalUrl), null)); }
        }

        public override ImageSource ProductImage
        {
            get
            {
                // A new BitmapImage is built from the relative pack URI on each read.
                return new BitmapImage(new Uri("/MSIEditor;component/Resources/Images/logo_msi-editor.png", UriKind.Relative));
            }
            set { }
        }

        public override string ProductName
        {
            get
            {
                FileVersionInfo productInformation = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
                return productInformation.ProductName;
            }
            protected set { }
        }

        public override string ProductVersion
        {
            // ToString(4) keeps all four version parts, for example 2.1.0.15.
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(4); }
            protected set { }
        }

        public override string PurchaseDate
        {
            get { return purchaseDate; }
            protected set
            {
                purchaseDate = value;
                OnPropertyChanged("PurchaseDate");
            }
        }

        public override string RegName
        {
            get { return regName; }
            protected set
            {
                regName = value;
                OnPropertyChanged("RegName");
            }
        }

        public override string SerialKey
        {
            get { return serialKey; }
            set
            {
                serialKey = value;
                OnPropertyChanged("SerialKey");
            }
        }

        public override uint UserLicensesNumber
        {
            get { return userLicensesNumber; }
            protected set
            {
                userLicensesNumber = value;
                OnPropertyChanged("UserLicensesNumber");
            }
        }

        public override string ValidTo
        {
            get { return validTo; }
            protected set
            {
                validTo = value;
                OnPropertyChanged("ValidTo");
            }
        }

        /// <summary>
        /// Starts explorer.exe with a path resolved under the application folder rather than the
        /// raw argument.
        /// </summary>
        private static void OpenInExplorer(string appFolderRelativePath)
        {
            var process = new Process
                              {
                                  StartInfo =
                                      {
                                          FileName = "explorer.exe",
                                          Arguments = GeneralConfig.GetPathInAppFolder(appFolderRelativePath)
                                      }
                              };
            process.Start();
        }

        private void CloseWindow(object param)
        {
            // The command parameter must be the Window itself; anything else is ignored.
            var window = param as Window;
            if (window == null)
                return;
            window.Close();
        }

        private void DownloadNewVersion()
        {
            OpenLinkInBrowser(GeneralConfig.DownloadProductUrl);
        }

        private void OpenBuyNowPage()
        {
            OpenLinkInBrowser(GeneralConfig.BuyNowLink);
        }

        private void OpenLicense()
        {
            // LicenseAgreementLink holds a path relative to the application folder, not a URL, so
            // it goes through Explorer.
            OpenInExplorer(LicenseAgreementLink);
        }

        private void OpenLinkInBrowser(string link)
        {
            try
            {
                // Any failure to start the link is logged as a warning and not rethrown.
                Process.Start(link);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Warning, ex, "Looks like there is problems with processing hyper links.");
            }
        }

        private void OpenProductPage()
        {
            OpenLinkInBrowser(HomepageLink);
        }

        private void RefreshRegInfo()
        {
            PurchaseDate = TordadexLicense.Details.PurchaseDate;
            // PurchaseId belongs to the base view model and is copied alongside the fields
            // declared here.
            PurchaseId = TordadexLicense.Details.PurchaseId;
            RegName = TordadexLicense.Details.RegName;
            UserLicensesNumber = TordadexLicense.Details.Quantity;
            // A DaysLeft of int.MaxValue is what marks the license as unlimited.
            IsUnlimited = TordadexLicense.Details.DaysLeft == int.MaxValue;

            // When licensed, ValidTo shows the subscription date followed, in parentheses, by the
            // DaysLeft count, the DayLeft text and "left"; otherwise it is empty.
            if (TordadexLicense.Details.IsLicensed)
                ValidTo = string.Format("{0} ({1} {2} left)", TordadexLicense.Details.SubscriptionDate, TordadexLicense.Details.DaysLeft, TordadexLicense.Details.DayLeft);
            else
                ValidTo = string.Empty;
        }

        private void Register()
        {
            // When already registered, the first press only flips IsRegistered to false so the key
            // can be edited; the license and the saved key stay unchanged.
            if (IsRegistered)
            {
                IsRegistered = !IsRegistered;
            }
            else
            {
                // A valid key is stored and saved. IsRegistered then follows the license's
                // IsLicensed rather than being set to true directly.
                if (KeyValidator.IsValid(SerialKey))
                {
                    GeneralConfig.SerialKey = SerialKey;
                    GeneralConfig.Save();
                    IsRegistered = TordadexLicense.Details.IsLicensed;
                    IsRegKeyNotValid = false;
                }
                else
                {
                    // An invalid key only raises the flag and shows a 300 by 150 information
                    // window; nothing is saved.
                    IsRegKeyNotValid = true;
                    Helper.ShowWindowInformation("Information", TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Close"), "Product Key is not valid.", 300, 150, null, false);
                }
            }
            // Both branches end by relabelling the button and reloading the license fields.
            SetButtonName();
            RefreshRegInfo();
        }

        private void SetButtonName()
        {
            // Uses the same choice of label as the constructor.
            ButtonName = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource(!IsRegistered ? "AboutView.ButtonRegister" : "AboutView.ButtonChangeProductKey");
            OnPropertyChanged("ButtonName");
        }
    }
}
