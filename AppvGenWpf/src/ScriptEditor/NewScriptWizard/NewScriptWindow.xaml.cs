using System;
using System.Windows;
using Tordadex.Sft.ActionsPool.Classes;
using Tordadex.Sft.Process.OSD;

namespace AppvGenWpf.ScriptEditor.NewScriptWizard
{
    /// <summary>
    /// Asks for a new OSD script: type, timing, event, wait, protect and its text. The answer is
    /// left in NewScriptModel.Instance.
    /// </summary>
    public partial class NewScriptWindow : Window, IDisposable
    {
        public NewScriptWindow(ActionsPoolResourceType? scriptType, string wait, string protect, ScriptTimings? timing, ScriptEvents? scriptEvent, string scriptText)
        {
            InitializeComponent();
            // The script languages of an OSD SCRIPTBODY, and a text resource.
            typeComboBox.ItemsSource = new[] { ActionsPoolResourceType.Batch, ActionsPoolResourceType.JScript, ActionsPoolResourceType.Perl, ActionsPoolResourceType.TextResource };
            timingComboBox.ItemsSource = Enum.GetValues(typeof(ScriptTimings));
            eventComboBox.ItemsSource = Enum.GetValues(typeof(ScriptEvents));

            var model = NewScriptModel.Instance;
            model.ScriptType = scriptType;
            model.Timing = timing;
            model.Event = scriptEvent;
            model.ScriptText = scriptText;
            waitCheckBox.IsChecked = "TRUE".Equals(wait, StringComparison.OrdinalIgnoreCase);
            protectCheckBox.IsChecked = "TRUE".Equals(protect, StringComparison.OrdinalIgnoreCase);
            DataContext = model;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            NewScriptModel.Instance.Wait = waitCheckBox.IsChecked == true ? "TRUE" : "FALSE";
            NewScriptModel.Instance.Protect = protectCheckBox.IsChecked == true ? "TRUE" : "FALSE";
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
