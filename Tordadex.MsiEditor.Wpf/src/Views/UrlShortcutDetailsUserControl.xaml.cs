/*
 * Loads the markup of the URL shortcut details user control.
 */
using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Views
{
	public partial class UrlShortcutDetails : UserControl
	{
		public UrlShortcutDetails()
		{
			InitializeComponent();
		}
	}
}
