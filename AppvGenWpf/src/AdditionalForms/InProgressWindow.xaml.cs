/*
 * Shows background progress with a log list, and turns every close into a cancel request plus a
 * hide, so the same instance can be shown again. The window height follows the log expander, and
 * that state is saved in GeneralConfig so the next window opens the same way. The static
 * BindingHelper.ScrollLog event scrolls the list to its newest entry, and the title is rebuilt
 * whenever the window becomes visible.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using AppvGenWpf.Configurations;
using AppvGenWpf.Threading;
using Tordadex.Sft.WpfHelpers;

namespace AppvGenWpf.AdditionalForms
{
	/// <summary>
	/// Interaction logic for InProgressWindow.xaml
	/// </summary>
	public partial class InProgressWindow
	{
		#region setup
		public InProgressWindow()
		{
			InitializeComponent();
			// 300 with the log open and 130 without it, the same heights the expander handlers
			// use.
			if (GeneralConfig.IsLogExpanderShow)
			{
				Height = 300;
			}
			else
			{
				Height = 130;
			}
			BindingHelper.ScrollLog +=ScrollLogToEnd;
		}

		#endregion
		#region Events
		private void button1_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Only sets the cancel flag on the shared worker object and hides the window; nothing
			// here waits for the work to stop.
			BgWorkers.Instance.TreadCancel = true;
			Hide();
		}
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Passing null is harmless because the handler ignores its arguments; cancelling the
			// close keeps the window object alive for later Show calls.
			button1_Click(this, null);
			e.Cancel = true;
			Hide();

		}
		#endregion

		#region Log additional Logic
		public void ScrollLogToEnd()
		{
			// scroll log to end
			System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
				System.Windows.Threading.DispatcherPriority.Render, new Action(

					delegate()
					{
						// The guard skips an empty list, where Items[Count - 1] would be out of
						// range.
						if (ListView_1.Items.Count > 0)
						{
							ListView_1.ScrollIntoView(ListView_1.Items[ListView_1.Items.Count - 1]);
						}
					}
				)
			);
		}

		private void LogExpander_Collapsed(object sender, System.Windows.RoutedEventArgs e)
		{
			Height = 130;
			GeneralConfig.IsLogExpanderShow = false;
		}

		private void LogExpander_Expanded(object sender, System.Windows.RoutedEventArgs e)
		{
			Height = 300;
			GeneralConfig.IsLogExpanderShow = true;
		}

		private void LogClearButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			BindingHelper.Instance.ClearLog();
			// Refresh makes the list show the cleared log at once.
			ListView_1.Items.Refresh();
		}
		#endregion

		private void ListView_1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{

		}
		/// <summary>
		/// Read only when the window becomes visible, so SetAdditionalTitle must be called before
		/// Show for the title to include it.
		/// </summary>
		private string AdditionalTitle;

		public void SetAdditionalTitle(string title)
		{
			AdditionalTitle = title;
		}

		private void this_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (this.Visibility == System.Windows.Visibility.Visible)
			{
				// The title is the translated product name, then ": ", then the suffix; for
				// example, a suffix of "Extract" gives "<product name>: Extract".
				this.Title = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("FormMainProductName") +": "+ AdditionalTitle;
			}
		}

	}
}
