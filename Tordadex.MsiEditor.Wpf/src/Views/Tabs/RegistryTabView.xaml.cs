using System.Windows.Controls;
using System.Windows.Input;

using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Wpf.Controls;
using Tordadex.MsiEditor.Wpf.Helpers;


namespace Tordadex.MsiEditor.Wpf.Views.Tabs
{
	/// <summary>
	/// Interaction logic for RegistryTabView.xaml
	/// </summary>
	public partial class RegistryTabView : UserControl
	{
		public RegistryTabView()
		{
			InitializeComponent();
			// The values are a view over the Registry table that does not report its changes: the
			// list is read again whenever the view's rows are.
			DataContextChanged += (sender, e) =>
			{
				var viewModel = DataContext as ViewModels.MsiViewModel;
				if (viewModel != null)
				{
					viewModel.RegistryCustomTable.Update += (table, args) => Dispatcher.BeginInvoke(new System.Action(ValuesGrid.Items.Refresh));
				}
			};
		}

		/// <summary>
		/// Opens the window that adds a value to the selected key.
		/// </summary>
		private void NewValueClick(object sender, System.Windows.RoutedEventArgs e)
		{
			new CreateRegValueWindow { DataContext = DataContext, Owner = System.Windows.Window.GetWindow(this) }.ShowDialog();
		}

		/// <summary>
		/// Commits an in-place rename on Return or Tab. Other keys, and items not in edit mode, are
		/// ignored.
		/// </summary>
		private void TextBox_KeyDown(object sender, KeyEventArgs e)
		{
			var contentControl = sender as ContentControl;
			if (contentControl == null)
				return;

			var treeItem = contentControl.DataContext as TreeItemBase;
			if (treeItem == null || !treeItem.IsInEdit)
				return;

			var validationControl =
				Helper.FindFirstChild<CustomValidationControl>(contentControl);

			if (e.Key == Key.Return || e.Key == Key.Tab)
			{
				// Edit mode ends even when validation fails. A name with an error is dropped, and
				// raising Name refreshes the display either way.
				treeItem.IsInEdit = false;

				if (!validationControl.HasError)
					treeItem.EditedName = validationControl.MainText;
				treeItem.OnPropertyChanged("Name");
			}
		}
	}
}
