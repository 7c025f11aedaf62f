/*
 * Asks what to do about a directory that already exists and reports the answer through the shared
 * DirectoryExistsDialogModel.Instance rather than through a return value, so callers read the
 * model's Action after the dialog closes. The constructors reset Action to ActionNone and put the
 * message text on the same model. Each button stores its choice and closes. Closing without a
 * button, or choosing Cancel, ends in ActionCancel and also sets
 * BgWorkers.Instance.ExtractFilesTerminated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using AppvGenWpf;
using AppvGenWpf.Threading;

namespace AppvGenWpf.AdditionalForms
{
	/// <summary>
	/// Interaction logic for DirectoryExistDialog.xaml
	/// </summary>
	public partial class DirectoryExistDialog : Window
	{

		#region Constructor
		public DirectoryExistDialog()
		{
			InitializeComponent();
			WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
			// The model outlives each dialog, so without this reset an answer left by an earlier
			// dialog would be read as this one's.
			DirectoryExistsDialogModel.Instance.Action = DirExistAction.ActionNone;
		}

		public DirectoryExistDialog(string path)
			: this()
		{
			// The text goes to the model, not to this window, so the XAML presumably binds to the
			// model to show it.
			DirectoryExistsDialogModel.Instance.MessageContent = "Directory \"" + path + "\" already exists. ";
		}

		#endregion

		#region Event Handlers

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
			DirectoryExistsDialogModel.Instance.Action = DirExistAction.ActionCancel;
			DialogResult = false;
			this.Close();
		}
		private void buttonOverride_Click(object sender, RoutedEventArgs e)
		{
			DirectoryExistsDialogModel.Instance.Action = DirExistAction.ActionOverride;
			DialogResult = true;
			this.Close();
		}
		private void buttonMerge_Click(object sender, RoutedEventArgs e)
		{
			DirectoryExistsDialogModel.Instance.Action = DirExistAction.ActionMerge;
			DialogResult = true;
			this.Close();
		}
		private void buttonChange_Click(object sender, RoutedEventArgs e)
		{
			DirectoryExistsDialogModel.Instance.Action = DirExistAction.ActionChange;
			DialogResult = true;
			this.Close();
		}

		private void buttonIgnore_Click(object sender, RoutedEventArgs e)
		{
			DirectoryExistsDialogModel.Instance.Action = DirExistAction.ActionIgnore;
			DialogResult = true;
			this.Close();
		}
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// A missing DialogResult means no button set a choice; that case and the Cancel button
			// both lead here, so either one flags the extraction to stop.
			if (!DialogResult.HasValue || DirectoryExistsDialogModel.Instance.Action == DirExistAction.ActionCancel)
			{
				DirectoryExistsDialogModel.Instance.Action = DirExistAction.ActionCancel;
				DialogResult = false;
				BgWorkers.Instance.ExtractFilesTerminated = true;
			}
		}
		#endregion
	}
}
