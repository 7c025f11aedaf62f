/*
 * A window whose ShowDialog moves keyboard focus to the folder-name text box before opening the
 * window modally.
 */
using System.Windows;
using System.Diagnostics.CodeAnalysis;
// ReSharper disable RedundantUsingDirective

namespace Tordadex.MsiEditor.Wpf.Views
{
	/// <summary>
	/// Interaction logic for NewCustomFolderWindow.xaml
	/// </summary>
	public partial class NewCustomFolderWindow : Window
	{
		public NewCustomFolderWindow()
		{
			this.InitializeComponent();
            
		}



        
		public void ShowDialog()
		{
            this.CurrentFolderNameText.Focus();
            base.ShowDialog();			
		}
	}
}
