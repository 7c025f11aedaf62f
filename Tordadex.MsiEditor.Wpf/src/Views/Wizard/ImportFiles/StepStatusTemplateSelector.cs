/*
 * Picks the data template for one wizard step in the navigation list from that step's Done, Failed
 * and Current flags, returning one of the four templates set on its properties.
 */
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;

namespace Tordadex.MsiEditor.Wpf.Views.Wizard.ImportFiles
{	/// <summary>
	/// DataTemplateSelector for steps navigation.
	/// </summary>
	public class StepStatusTemplateSelector : DataTemplateSelector
	{
		#region Properties

		// - public properties ------------------------------------------------
		public DataTemplate StepCompleteDataTemplate { get; set; }
		public DataTemplate StepCurrentDataTemplate { get; set; }
		public DataTemplate StepDefaultDataTemplate { get; set; }
		public DataTemplate StepFailedDataTemplate { get; set; }

		// - overriden public methods -----------------------------------------
		public override DataTemplate SelectTemplate(object item,
													DependencyObject container)
		{
			// Every item must be a WizardStepViemModelInfo, or this cast throws.
			var viewStep = (WizardStepViemModelInfo) item;
			// Done is tested before Current, so a step that is both done and current gets the
			// complete or failed template; Failed counts only when Done is true.
			if (viewStep.Done)
			{
				if (viewStep.Failed)
				{
					return StepFailedDataTemplate;
				}
				return StepCompleteDataTemplate;
			}
			else if (viewStep.Current)
			{
				return StepCurrentDataTemplate;
			}

			return StepDefaultDataTemplate;
		}

		#endregion Properties
	}
}
