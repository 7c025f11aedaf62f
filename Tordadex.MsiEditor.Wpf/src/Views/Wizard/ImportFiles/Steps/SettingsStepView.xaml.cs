/*
 * Loads the markup of the file import wizard's settings step view, tied to SettingsStep through
 * ViewModelDataTemplate.
 */
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles;

namespace Tordadex.MsiEditor.Wpf.Views.Wizard.ImportFiles.Steps
{
	/// <summary>
	/// Interaction logic for SettingsStepView.xaml
	/// </summary>
	[ViewModelDataTemplate(typeof(SettingsStep))]
	public partial class SettingsStepView : UserControl
	{
		public SettingsStepView()
		{
			InitializeComponent();
		}
	}
}
