/*
 * Dialog for choosing an exclusion type from a combo box. OK sets DialogResult to true; Cancel
 * only closes, so ShowDialog returns false.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AppvGenWpf.OptionsExplorer.AdditionalForms
{
    /// <summary>
    /// Interaction logic for AddExclusionWindow.xaml
    /// </summary>
    public partial class AddExclusionWindow : Window, IDisposable
    {
        public AddExclusionWindow()
        {
            InitializeComponent();
            // Offers every member of the ExclusionType enum, in declaration order, as the combo
            // box items.
            ExclusionTypeCB.ItemsSource = Enum.GetValues(typeof(Tordadex.Sft.OptionsExplorer.ExclusionType));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        void IDisposable.Dispose()
        {
        }
    }
}
