using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Views.Wizard.ImportFiles.Steps
{
	/// <summary>
	/// Interaction logic for SettingsStepView.xaml
	/// </summary>
	public partial class SettingsStepView : UserControl
	{
		public SettingsStepView()
		{
			// Layout and bindings live entirely in SettingsStepView.xaml.
			InitializeComponent();
		}
	}
}
