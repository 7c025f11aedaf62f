using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Views
{
	/// <summary>
	/// Interaction logic for TopLevelMenuView.xaml
	/// </summary>
	public partial class TopLevelMenuView
	{
		public TopLevelMenuView()
		{
			// The base class comes from the root element of the XAML.
			InitializeComponent();
		}
	}
}
