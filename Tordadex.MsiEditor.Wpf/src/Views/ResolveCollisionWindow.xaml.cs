using System.Windows;
using System.Diagnostics.CodeAnalysis;
// ReSharper disable RedundantUsingDirective

namespace Tordadex.MsiEditor.Wpf.Views
{
	/// <summary>
	/// Interaction logic for ResolveCollisionWindow.xaml
	/// </summary>
	public partial class ResolveCollisionWindow : Window
	{
		public ResolveCollisionWindow()
		{
			// Only loads the XAML; all behaviour is defined there and by the data context.
			this.InitializeComponent();		
		}		
	}
}
