/*
 * Loads the detected COM step view and activates its view model on Loaded when the model
 * implements IActivateable.
 */
using System.Windows;
using System.Windows.Controls;

using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles;

namespace Tordadex.MsiEditor.Wpf.Views.Wizard.ImportFiles.Steps
{
	/// <summary>
	/// Interaction logic for DetectedComStepView.xaml
	/// </summary>
	[ViewModelDataTemplate(typeof(DetectedComStep))]
	public partial class DetectedComStepView : UserControl
	{
		public DetectedComStepView()
		{
			InitializeComponent();

			Loaded += (s, e) =>
			{
				// A data context without IActivateable is left alone; nothing is activated.
				var stepVm = DataContext as IActivateable;
				if (stepVm != null)
					stepVm.Activate();
			};
		}
	}
}
