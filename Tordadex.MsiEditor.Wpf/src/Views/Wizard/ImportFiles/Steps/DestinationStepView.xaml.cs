/*
 * Loads the destination step view and, once loaded, activates its view model if that model
 * implements IActivateable.
 */
using System.Windows;
using System.Windows.Controls;

using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles;

namespace Tordadex.MsiEditor.Wpf.Views.Wizard.ImportFiles.Steps
{
	/// <summary>
	/// Interaction logic for DestinationStepView.xaml
	/// </summary>
	[ViewModelDataTemplate(typeof(DestinationStep))]
	public partial class DestinationStepView : UserControl
	{
		public DestinationStepView()
		{
			InitializeComponent();

			// Loaded fires again each time the view re-enters the visual tree, so Activate can run
			// more than once.
			Loaded += (s, e) =>
						{
							var stepVm = DataContext as IActivateable;
							if (stepVm != null)
								stepVm.Activate();
						};
		}
	}
}
