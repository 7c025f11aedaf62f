/*
 * Dialog for adding or editing an Active Scripting scriptlet through ActiveScriptingEditViewModel.
 * In edit mode the selected script is read and the model bound before InitializeComponent; in add
 * mode the path box is made read-only, browsing is enabled, the title is changed and the model is
 * bound afterwards. The model asks for validation through ValidateForm, and the window answers by
 * walking its visual tree for binding errors and storing the result in the model's IsValid.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.ViewModels;
using Microsoft.Win32;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ActiveScriptingEditWindow.xaml
    /// </summary>
    public partial class ActiveScriptingEditWindow : Window
    {
        public ActiveScriptingEditWindow(ActiveScriptingEditViewModel model)
        {
            if (!model.IsAddWindow)
            {
                model.ReadSelectedScript();
                this.DataContext = model;
            }
            this.InitializeComponent();

            
            model.RequestClose += (s, e) => this.Close();
            model.ValidateForm += (s, e) => IsFormValid();

            if (model.IsAddWindow)
            {
                this.tbPath.IsReadOnly = true;
                this.btBrowse.IsEnabled = true;
                this.Title = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ASWindowEditTitleAdd");
                this.DataContext = model;
            }
        }

        private void IsFormValid()
        {
            var vm = DataContext as ActiveScriptingEditViewModel;
            if (vm == null)
                return;
            vm.IsValid = IsValid(this);
        }

        /// <summary>
        /// Depth-first: returns false as soon as this element or any descendant reports a
        /// validation error, and true only when none does.
        /// </summary>
        private bool IsValid(DependencyObject parent)
        {
            var vm = DataContext as ActiveScriptingEditViewModel;
            if (vm == null)
                return false;

            if (Validation.GetHasError(parent))
                return false;

            for (int i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (!IsValid(child))
                    return false;
            }

            return true;
        }

        private void btBrowse_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ActiveScriptingEditViewModel;
            if (vm == null)
                return;

            SaveFileDialog fd = new SaveFileDialog();
            // The custom place and the starting folder both use the configured scriptlets path
            // made absolute.
            fd.CustomPlaces.Add(new FileDialogCustomPlace(Path.GetFullPath(GeneralConfig.ActiveScriptingScriptletsPath)));
            fd.InitialDirectory = Path.GetFullPath(GeneralConfig.ActiveScriptingScriptletsPath);
            fd.Title = "Choose a file, to save scriptlet";
            fd.Filter = "Scriptlets|*.xml|All Files|*.*";
            // With the prompt off, an existing scriptlet file can be picked without an overwrite
            // warning.
            fd.OverwritePrompt = false;
            if (fd.ShowDialog().GetValueOrDefault() == true)
                vm.ChangeSelectedScriptletFilePath(fd.FileName);
        }

        /// <summary>
        /// Returns focus to the owner window, if there is one, when the dialog closes.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            if (Owner != null)
                Owner.Focus();
        }
    }
}
