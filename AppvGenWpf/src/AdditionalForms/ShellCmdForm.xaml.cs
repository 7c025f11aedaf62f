using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Tordadex.Sft.Process.OSD;

namespace AppvGenWpf.AdditionalForms
{
    /// <summary>
    /// Edits the shell commands of a ProgID (verb, name, parameters and DDE settings) in place in
    /// the list it is given; rows can be added and deleted.
    /// </summary>
    public partial class ShellCmdForm : Window, IDisposable
    {
        public ShellCmdForm(List<ShellCommand> shellCommands)
        {
            InitializeComponent();
            ShCmdList = shellCommands;
            shellCommandsGrid.ItemsSource = ShCmdList;
        }

        public List<ShellCommand> ShCmdList { get; private set; }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            shellCommandsGrid.CommitEdit(DataGridEditingUnit.Row, true);
            DialogResult = true;
        }

        /// <summary>
        /// Nothing to release: ShowDialog has closed the window. Callers scope the dialog with
        /// using.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
