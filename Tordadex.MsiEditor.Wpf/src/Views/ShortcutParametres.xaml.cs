/*
 * Code-behind for several WPF views that passes user actions on to their view models. FiltersView
 * re-raises menu clicks as its own Click event. FindWindow keeps its table and column combo boxes
 * on a valid item, resets search state when input changes, hides instead of closing, and runs Find
 * on F3. ImportRegFileWindow connects the view model's close request, the Delete key and the grid
 * selection to commands, and runs an optional command after the first render.
 */
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.Controls;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
	public partial class ShortcutParametres : UserControl
	{
		public ShortcutParametres()
		{
			InitializeComponent();
		}
	}

	public partial class FiltersView
	{
		public delegate void ClickEventHandler(object sender, System.Windows.RoutedEventArgs e);
		public event ClickEventHandler Click;
		public FiltersView()
		{
			InitializeComponent();
		}

		private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			OnClickEvent(e);
		}

		private void OnClickEvent(System.Windows.RoutedEventArgs e)
		{
			if (Click != null)
			{
				// The sender is this view, not the clicked MenuItem, so subscribers cannot tell
				// which menu item was used.
				Click(this, e);
			}
		}
	}

	public partial class FindWindow
	{
		public FindWindow()
		{
			InitializeComponent();
		}

		private void ComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			var context = DataContext as FindViewModel;
			// A valid selection is left as it is; only a cleared selection, for example after the
			// item list is replaced, falls back to the first item.
			if (context != null && comboBoxTables.SelectedItem != null)
			{
				return;
			}

			// An empty list leaves the selection unset instead of forcing index 0 onto nothing.
			if (context != null && comboBoxTables.Items.Count > 0)
			{
				context.SelectionIndexTable = 0;
			}
		}

		private void ComboBoxColumnsSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			var context = DataContext as FindViewModel;
			if (context != null && comboBoxColumns.SelectedItem != null)
			{
				return;
			}

			if (context != null && comboBoxColumns.Items.Count > 0)
			{
				context.SelectionIndexColumn = 0;
			}
		}

		private void TextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			var context = DataContext as FindViewModel;
			if (context != null)
			{
				context.ResetSearchValues();
			}
		}

		private void ContextUpdateSizeEvent(bool isCollapsedStatus)
		{
		}

		private void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the close and collapsing the window keeps this instance and its view
			// model for the next show; IsWindowShowing false then stops F3 in WindowKeyDown.
			Visibility = Visibility.Collapsed;
			e.Cancel = true;
			var context = DataContext as FindViewModel;
			if (context != null)
			{
				context.IsWindowShowing = false;
			}

			if (Owner != null)
			{
				Owner.Focus();
			}
		}

		private void CheckBoxChecked(object sender, System.Windows.RoutedEventArgs e)
		{
			var context = DataContext as FindViewModel;
			// Search state is reset only while both a table and a column are selected.
			if (context == null || comboBoxTables.SelectedItem == null)
			{
				return;
			}

			ViewModels.Column selectedColumn = comboBoxColumns.SelectedItem as ViewModels.Column;
			if (selectedColumn == null)
			{
				return ;
			}

			context.ResetSearchValues();
		}

		private void WindowIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// This runs on every visibility change, including when the window hides.
			FindTextBox.Focus();
		}

		private void WindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Only a modifier state of exactly Shift is excluded, so F3, Ctrl+F3 and Ctrl+Shift+F3
			// all run Find.
			if (e.Key == System.Windows.Input.Key.F3 &&
				 System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Shift)
			{
				var context = DataContext as FindViewModel;
				if (context != null && context.IsWindowShowing)
				{
					context.Find();
				}
			}
		}

		public void UpdateEvents()
		{
			var context = DataContext as FindViewModel;
			if (context != null)
			{
				// Each call adds another subscription, so call it once after DataContext is set.
				context.UpdateSizeEvent += ContextUpdateSizeEvent;
			}
		}

		private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			var context = DataContext as FindViewModel;
			if (context != null)
			{
				context.UpdateReplaceState();
			}
		}
	}

	public partial class ImportRegFileWindow
	{
		public ImportRegFileWindow()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e1)
		{
			// A fixed size is applied on every load, replacing any size set in markup.
			Height = 280;
			Width = 800;

			// A direct cast, so a DataContext of another type throws here.
			var vm = (ImportRegFileViewModel)this.DataContext;

			vm.WindowClose += (s, e) => this.Close();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (Owner != null)
			{
				Owner.Focus();
			}

			// Clearing DataContext on close detaches bindings from the view model.
			if (this.DataContext != null)
			{
				this.DataContext = null;
			}

			base.OnClosing(e);
		}

		private void dgTable_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			var vm = (ImportRegFileViewModel)this.DataContext;

			if (e.Key == System.Windows.Input.Key.Delete)
			{
				// The command gets no parameter and works on the rows sent earlier by
				// dgTable_SelectionChanged.
				vm.DeleteSelectedRowsCommand.Execute(null);
			}
		}

		/// <summary>
		/// Hands the grid's selection to the view model, whose Delete removes it.
		/// </summary>
		private void dgTable_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			var vm = this.DataContext as ImportRegFileViewModel;
			if (vm != null)
			{
				vm.GrdSelectionChangedCommand.Execute(dgTable.SelectedItems);
			}
		}

		private void Window_ContentRendered(object sender, System.EventArgs e)
		{
			var vm = (ImportRegFileViewModel)this.DataContext;

			if (vm.ExecutedCommandOnShowForm != null)
			{
				// ContentRendered fires after the first render, so the window is already visible
				// when this command is scheduled on the UI dispatcher.
				Helpers.DispatcherHelper.CheckBeginInvokeOnUI(() => vm.ExecutedCommandOnShowForm.Execute(null));
			}
		}
	}

	public partial class MainWindowTabControl
	{
		public MainWindowTabControl()
		{
			InitializeComponent();
		}
	}

}
