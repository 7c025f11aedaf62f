using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Views.Tabs
{
	/// <summary>
	/// Interaction logic for ShortcutTabView.xaml
	/// </summary>
	public partial class ShortcutTabView : UserControl
	{
		public ShortcutTabView()
		{
			// Must run first in the constructor so that named XAML elements exist.
			InitializeComponent();
		}

		/// <summary>
		/// Tells the view model which shortcut was selected last.
		/// </summary>
		private void ShortcutListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var viewModel = DataContext as ViewModels.Tabs.ShortcutTabViewModel;
			if (viewModel != null)
			{
				viewModel.SelectionChangedCommand.Execute(ShortcutListBox.SelectedItem);
			}
		}
	}
}
