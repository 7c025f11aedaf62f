using System.Windows;
using System.Windows.Controls;

namespace AppvGenWpf.AdditionalForms
{
	/// <summary>
	/// Interaction logic for FileExistsDialog.xaml
	/// </summary>
	public partial class FileExistsDialog : Window
	{
		public FileExistsDialog()
		{
			InitializeComponent();
			// Binding to itself lets the XAML read MessageContent and CollisionCount; set both
			// before showing, since the properties raise no change notification.
			DataContext = this;
			ReturnState = ReturnStates.Cancel;
		}

		public enum ReturnStates
		{
			Replace = 0,
			ReplaceAll = 1,
			Ignore = 2,
			IgnoreAll = 3,
			Cancel = 4
		}

		public int		CollisionCount	{ get; set; }
		public string	MessageContent	{ get; set; }
		/// <summary>
		/// Stays Cancel if the window is closed without a button, for example by the
		/// title bar close box.
		/// </summary>
		public ReturnStates ReturnState { get; private set; }

		private void	ButtonReplaceClick		(object sender, RoutedEventArgs e)
		{
			ReturnState = ReturnStates.Replace;
			Close();
		}
		private void	ButtonReplaceAllClick	(object sender, RoutedEventArgs e)
		{
			ReturnState = ReturnStates.ReplaceAll;
			Close();
		}
		private void	ButtonIgnoreClick		(object sender, RoutedEventArgs e)
		{
			ReturnState = ReturnStates.Ignore;
			Close();
		}
		private void	ButtonIgnoreAllClick	(object sender, RoutedEventArgs e)
		{
			ReturnState = ReturnStates.IgnoreAll;
			Close();
		}
		private void	ButtonCancelClick		(object sender, RoutedEventArgs e)
		{
			ReturnState = ReturnStates.Cancel;
			Close();
		}
	}
}
