/*
 * Code-behind for a modal dialog whose OK and Cancel buttons report the user's choice through
 * DialogResult and then close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tordadex.Sft.ActionsPool.Classes;

namespace AppvGenWpf.ActionsPoolWpf
{
    /// <summary>
    /// Interaction logic for ParametersWindow.xaml
    /// </summary>
    public partial class ParametersWindow : Window, IDisposable
    {
        public ParametersWindow()
        {
            InitializeComponent();
        }

        public void Dispose()
        {
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult becomes the value ShowDialog returns; WPF rejects setting it unless the
            // window was opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
