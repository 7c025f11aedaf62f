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
	}
}
