/*
 * Shows a modal prompt about a registry entry that already exists. The caller sets Message, calls
 * ShowDialog, then reads Mode, which each button sets to one ApplyMode value before closing.
 * Cancel returns false and every other button returns true.
 */
using System.Windows;
using System.Windows.Controls;
using Tordadex.Sft.Process.HelperEnums;

namespace Tordadex.Sft.Helpers.HelperForms
{
    /// <summary>
    /// Interaction logic for RegistryExistDialog.xaml
    /// </summary>
    public partial class RegistryExistDialog : Window
    {
        //---------Fields----------
        private ApplyMode _mode;

        /// <summary>
        /// Assigned only through the Message setter and copied into the text block when the dialog
        /// is shown.
        /// </summary>
        private string _message;

        //---------------Properties-----------------
        public ApplyMode Mode
        {
            // Keeps the enum's default value if the window is closed without pressing a button.
            get { return _mode; }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                // Write-once: a later assignment is ignored once a non-empty message is stored, so
                // setting "A" then "B" leaves "A".
                if (string.IsNullOrEmpty(_message))
                {
                    _message = value;
                }
            }
        }

        public RegistryExistDialog()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Hides Window.ShowDialog, so the message is copied only when called through a
        /// RegistryExistDialog reference. Setting Message after this call does not change the shown
        /// text.
        /// </summary>
        public new bool? ShowDialog()
        {
            textBlock1.Text = Message;
            return base.ShowDialog();
        }

        //Events
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // A false result means either Cancel or the window closing without a button press.
            this.DialogResult = false;
            _mode = ApplyMode.Cancel;
            this.Close();
        }

        private void buttonSkipAll_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            _mode = ApplyMode.SkipAll;
            this.Close();
        }

        private void buttonSkip_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            _mode = ApplyMode.Skip;
            this.Close();
        }

        private void buttonReplaceAll_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            _mode = ApplyMode.ReplaceAll;
            this.Close();
        }

        private void buttonReplace_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            _mode = ApplyMode.Replace;
            this.Close();
        }

        private void buttonRenameAll_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            _mode = ApplyMode.RenameAll;
            this.Close();
        }

        private void buttonRename_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            _mode = ApplyMode.Rename;
            this.Close();
        }
    }
}
