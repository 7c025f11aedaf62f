/*
 * Provides a find dialog for the file tree that does no searching itself. It passes the search
 * text and four checkbox flags to the FindNext delegate set by its owner. When the delegate
 * returns nothing, a warning panel is shown. A file match is stored in selectedFile, while a
 * directory match clears it. The window dims while another window is active.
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
	/// Interaction logic for FindFiles.xaml
	/// </summary>
	public partial class FindFiles : Window
	{
		public SftFileEntity selectedFile { get; set; }
		/// <summary>
		/// Must be assigned before Find is clicked or Enter is pressed, since btnFind_Click calls
		/// it directly.
		/// </summary>
		public FormMain.FindNextDeledate FindNext;

		public FindFiles()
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
			// Empty text never reaches FindNext, and the warning panel keeps its current state.
			if (String.IsNullOrEmpty(tbFindText.Text))
			{
				return;
			}
			SftFileSystemEntity resFileEntry = FindNext(tbFindText.Text
				, (bool)chkLockAtFiles.IsChecked
				, (bool)chkLockAtDirectories.IsChecked
				, (bool)chkMatchWhole.IsChecked
				, (bool)chkMatchCase.IsChecked);
			if (resFileEntry == null)
			{
				spWarning.Visibility = Visibility.Visible;
			}
			else
			{
				// selectedFile only ever holds a file, so a directory match leaves it null even
				// though the search succeeded.
				if (resFileEntry is SftFileEntity)
					selectedFile = resFileEntry as SftFileEntity;
				else
					selectedFile = null;
				spWarning.Visibility = Visibility.Hidden;
			}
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
			// Half opacity shows the dialog is inactive while it stays open beside the main
			// window.
			mainGrid.Opacity = .5;
		}


	}
}
