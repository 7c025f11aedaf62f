using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Views.Tabs
{
	/// <summary>
	/// Interaction logic for PropertyTabView.xaml
	/// </summary>
	public partial class PropertyTabView : UserControl
	{
		public PropertyTabView()
		{
			// Loads the XAML markup, so named elements exist only after this call.
			InitializeComponent();
		}
	}
}
