/*
 * Modal dialog that owns a NewUrlShortcutDialogViewModel and exposes its Url once closed, focusing
 * the URL text box first.
 */
using System;
using System.Windows;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// Interaction logic for NewUrlShortcutDialog.xaml
    /// </summary>
    public partial class NewUrlShortcutDialog : Window
    {
        public NewUrlShortcutDialog()
        {
            InitializeComponent();
            DataContext = new NewUrlShortcutDialogViewModel();
        }
        /// <summary>
        /// Reads Url from DataContext and returns null if DataContext was replaced by anything
        /// other than that view model.
        /// </summary>
        public String ShortcutUrl
        {
            get
            {
                NewUrlShortcutDialogViewModel vm = DataContext as NewUrlShortcutDialogViewModel;
                if (vm == null)
                    return null;
                return vm.Url;
            }
        }
        public new bool? ShowDialog()
        {
            this.UrlTexBox.Focus();
            return base.ShowDialog();
        }        
    }
}
