/*
 * Provides a find dialog for the registry view that passes the search text and five checkbox flags
 * (keys, values, data, whole match, case) to the FindNext delegate set by its owner. The result
 * only switches a not-found warning on or off and is not stored here. Escape closes the window,
 * Enter runs the search, and the window dims while inactive.
 */
using Tordadex.Sft.Process;
using Tordadex.Sft.WpfHelpers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

namespace AppvGenWpf.AdditionalForms
{
	/// <summary>
	/// Interaction logic for FindRegistry.xaml
	/// </summary>
	public partial class FindRegistry : Window
	{
		/// <summary>
		/// Must be set by the owner before the first search, since btnFind_Click calls it directly.
		/// </summary>
		public FormMain.FindNextRegDeledate FindNext;

		public FindRegistry()
		{
			this.InitializeComponent();
			PreviewKeyDown += CloseOnEsc;
			tbFindText.Focus();
		}

		void CloseOnEsc(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				this.Close();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void btnFind_Click(object sender, RoutedEventArgs e)
		{

			// Unlike the file search, empty text is not filtered and is passed to the delegate as
			// it is.
			SftRegisterEntity resRegEntry = FindNext(tbFindText.Text
				, (bool)chkLockAtKeys.IsChecked
				, (bool)chkLockAtValues.IsChecked
				, (bool)chkLockAtData.IsChecked
				, (bool)chkMatchWhole.IsChecked
				, (bool)chkMatchCase.IsChecked);
			if (resRegEntry == null)
				spWarning.Visibility = Visibility.Visible;
			else
				spWarning.Visibility = Visibility.Hidden;
		}

		private void tbFindText_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
				btnFind_Click(sender, e);
		}

		private void Window_Activated(object sender, EventArgs e)
		{
			mainGrid.Opacity = 1;
		}

		private void Window_Deactivated(object sender, EventArgs e)
		{
			mainGrid.Opacity = .5;
		}
	}
}
