/*
 * Displays the settings step of the registry import wizard and activates its view model each time
 * the control is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using System.Diagnostics.CodeAnalysis;
// ReSharper disable RedundantUsingDirective


namespace Tordadex.MsiEditor.Wpf.Views.Wizard.ImportRegFile.ImportRegFileSteps
{
    /// <summary>
    /// Interaction logic for ImportSettingsView.xaml
    /// </summary>
    [ViewModelDataTemplate(typeof(ViewModels.Wizard.ImportRegFile.ImportSettingsReg))]
    public partial class ImportSettingsView : UserControl
    {
        public ImportSettingsView()
        {
            InitializeComponent();
            // Activate is called only when the DataContext implements IActivateable; the view
            // model itself ignores repeated activations.
            this.Loaded += (s, e) => { if (this.DataContext is IActivateable) (this.DataContext as IActivateable).Activate(); };
        }

	    private void OnViewLoaded(object s, RoutedEventArgs e)
		{
			// Same activation check as the Loaded handler, written with the RoutedEventHandler
			// signature.
			if (this.DataContext is IActivateable) (this.DataContext as IActivateable).Activate();
		}
    }
}
