using System.Windows;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
	/// <summary>
	/// Interaction logic for SelectIconWindow.xaml
	/// </summary>
	public partial class SelectIconWindow : Window
	{
		public SelectIconWindow(string filePath, string msiTempFolder)
		{
			this.InitializeComponent();
			// Both paths go to the view model exactly as given; nothing here checks them.
			SelectIconViewModel vm = new SelectIconViewModel(filePath, msiTempFolder);
			DataContext = vm;
			// The icons of the file given are read once the window is shown.
			Loaded += (s, e) => vm.LoadCommand.Execute(null);
		}
	}
}
