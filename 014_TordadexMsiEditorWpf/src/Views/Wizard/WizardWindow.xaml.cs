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
            // Deferred to SourceInitialized, the first point at which the window's native handle
            // exists.
            this.SourceInitialized += (x, y) => this.HideMinimizeAndMaximizeButtons(); 
		}

		private void WindowContentRendered(object sender, EventArgs e)
		{
		}

		private void WindowLoaded(object sender, RoutedEventArgs e1)
		{
			// Loaded expects a WizardViewModelBase as DataContext; any other type makes this cast
			// throw.
			var view_model = (WizardViewModelBase)this.DataContext;
			view_model.RequestClose += (s, e) =>
			{
				this.Close();
			};

			// Start runs only after RequestClose is hooked, so a close requested while starting
			// still closes the window.
			view_model.Start.Execute(this);
		}
	}
}
