/*
 * Opens a button's context menu just above it when the button is clicked in the select-files step,
 * and hides that menu on a right mouse click.
 */
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;
using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Tordadex.MsiEditor.Wpf.Views.Wizard.ImportFiles.Steps
{
	/// <summary>
	/// Interaction logic for SelectFilesStepView.xaml
	/// </summary>
	[ViewModelDataTemplate(typeof(SelectFilesStep))]
	public partial class SelectFilesStepView : UserControl
	{
		public SelectFilesStepView()
		{
			InitializeComponent();
		}

		private void MenuButton_OnClick(object sender, RoutedEventArgs e)
		{
			// Plain Click arguments are not mouse-button arguments, so me stays null and the menu
			// opens.
			var me = e as MouseButtonEventArgs;
			var button = sender as Button;

			if (button == null)
				return;

			var menu = button.ContextMenu;
			if (me != null && me.ChangedButton == MouseButton.Right)
			{
				// Collapsing the menu stops a right click from showing it.
				menu.Visibility = Visibility.Collapsed;
			}
			else
			{
				menu.Visibility = Visibility.Visible;
				menu.PlacementTarget = button;
				// Top places the menu above its target, shifted 2 units to the right.
				menu.Placement = PlacementMode.Top;
				menu.HorizontalOffset = 2;
				menu.VerticalOffset = 0;
				menu.IsOpen = true;
			}
		}
	}
}
