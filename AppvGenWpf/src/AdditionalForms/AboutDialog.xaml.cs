using System.Reflection;
using System.Windows;
using AppvGenWpf.Configurations;
using AppvGenWpf.Licensing;

namespace AppvGenWpf.AdditionalForms
{
    /// <summary>
    /// The product, its version and licence state, and the entry of a serial key: a key is kept
    /// (GeneralConfig.SerialKey, saved to the user's settings) only when KeyValidator accepts it.
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            productText.Text = "App-V Generator " + Assembly.GetExecutingAssembly().GetName().Version;
            var details = TordadexLicense.Details;
            licenseText.Text = details.IsLicensed
                                   ? string.Format("Licensed to {0}.", details.RegName)
                                   : "Evaluation version: no valid serial key is entered.";
            serialKeyTextBox.Text = GeneralConfig.SerialKey;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var key = serialKeyTextBox.Text.Trim();
            if (!KeyValidator.IsValid(key))
            {
                errorText.Visibility = Visibility.Visible;
                return;
            }
            GeneralConfig.SerialKey = key;
            GeneralConfig.Save();
            DialogResult = true;
        }
    }
}
