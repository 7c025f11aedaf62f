/*
 * Code-behind for a link menu control that shows or hides a license message panel and, on clicks,
 * opens the license agreement document or a purchase link through the shell, silently ignoring any
 * failure to launch.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using AppvGenWpf.Configurations;

namespace AppvGenWpf.AdditionalControls
{
    public partial class LinkMenu
    {
        public LinkMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads as true only when spLicMessage is Visible; setting false collapses the panel, so
        /// it stops taking layout space.
        /// </summary>
        public bool ShowLicenseInfo
        {
            get { return (spLicMessage.Visibility == Visibility.Visible); }
            set
            {
                if (value)
                {
                    spLicMessage.Visibility = Visibility.Visible;
                }
                else
                {
                    spLicMessage.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void licNameLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                openFile(GeneralConfig.LicenseAgreement);
            }
            catch
            { }
        }

        private void openFile(string fileName)
        {
            // A directory starting with two backslashes is a UNC network share; the file is then
            // copied into the temp folder, replacing any earlier copy with the same name, and that
            // local copy is what gets opened.
            if (GeneralConfig.AssemblyDirectory.StartsWith("\\\\"))
            {
                string tempFolder = Environment.GetEnvironmentVariable("temp");
                string tempFile = tempFolder + "\\" + Path.GetFileName(fileName);
                File.Copy(fileName, tempFile, true);
                fileName = tempFile;
            }
            // UseShellExecute lets the shell choose the program registered for the file's type.
            Process.Start(new ProcessStartInfo(fileName)
            {
                UseShellExecute = true
            });
        }

        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(GeneralConfig.BuyNowLink);
            }
            catch (System.Exception)
            { }
        }
    }
}
