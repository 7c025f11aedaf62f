/*
 * Closes the dialog window whenever a view model set as its data context raises RequestClose,
 * subscribing to that event each time the data context changes.
 */
using System;
using System.Windows;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;

namespace Tordadex.MsiEditor.Wpf.Views.Wizard
{
	/// <summary>
	/// Base window for dialogs.
	/// </summary>
	public class DialogWindowBase : Window
	{
		public DialogWindowBase()
		{
			DataContextChanged += OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			EventHandler handler = null;

			if (e.NewValue is IRequestCloseViewModel)
			{
				IRequestCloseViewModel requestCloseVm =
					(IRequestCloseViewModel) e.NewValue;

				// Any raise of RequestClose closes the window, whatever its sender or arguments.
				handler = (p1, p2) => Close();
				requestCloseVm.RequestClose += handler;
			}
		}
	}
}
