/*
 * Hosts a wizard and shows each step through a view that is found by its marking attribute. Once
 * the window has loaded, it links the view model's close request and disposal to the window and
 * then runs the Start command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using Tordadex.MsiEditor.Wpf;
using System.Windows.Threading;

namespace Tordadex.MsiEditor.Wpf.Views.Wizard
{
	/// <summary>
	/// Interaction logic for WizardWindow.xaml
	/// </summary>
	public partial class WizardWindow : DialogWindowBase
	{
		public WizardWindow()
		{
			InitializeComponent();
			// Each view marked with ViewModelDataTemplate shows its view model as CurrentStep.
			foreach (var view in GetType().Assembly.GetTypes())
			{
				foreach (ViewModelDataTemplateAttribute mark in view.GetCustomAttributes(typeof(ViewModelDataTemplateAttribute), false))
				{
					// Templates keyed by DataTemplateKey are picked implicitly for content of that
					// view model type inside this window.
					Resources.Add(new DataTemplateKey(mark.ViewModelType), new DataTemplate(mark.ViewModelType) { VisualTree = new FrameworkElementFactory(view) });
				}
			}
            // SourceInitialized is raised once the window's native handle exists.
            this.SourceInitialized += (x, y) => this.HideMinimizeAndMaximizeButtons(); 
		}

		private void WindowContentRendered(object sender, EventArgs e)
		{
		}

		private void WindowLoaded(object sender, RoutedEventArgs e1)
		{
			// DataContext must already hold a WizardViewModelBase when Loaded fires, or this cast
			// throws.
			var view_model = (WizardViewModelBase)this.DataContext;
			view_model.RequestClose += (s, e) =>
			{
				this.Close();
			};
			// The view model is disposed however the window closes.
			Closed += (s, e) => view_model.Dispose();

			// Start runs after the handlers are attached, so a close request made during start is
			// handled.
			view_model.Start.Execute(this);
		}
	}
}
