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
