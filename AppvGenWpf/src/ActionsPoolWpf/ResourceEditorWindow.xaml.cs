using System;
using System.Windows;
using Tordadex.Sft.ActionsPool.Classes;
using Tordadex.Sft.ActionsPool.XML;
using Tordadex.Sft.Process.OSD;

namespace AppvGenWpf.ActionsPoolWpf
{
    /// <summary>
    /// Edits one resource of an Actions pool item through ResourceEditorModel.Instance: a new one,
    /// added to the item's resources on OK, or the one given, changed on OK.
    /// </summary>
    public partial class ResourceEditorWindow : Window, IDisposable
    {
        /// <summary>
        /// Null for a new resource, which OK then adds to the list; otherwise the resource that OK
        /// changes in place.
        /// </summary>
        private readonly ActionsPoolItemResource resource;

        public ResourceEditorWindow()
        {
            InitializeComponent();
            comboBoxType.ItemsSource = Enum.GetValues(typeof(ActionsPoolResourceType));
            comboBoxTiming.ItemsSource = Enum.GetValues(typeof(ScriptTimings));
            comboBoxEvent.ItemsSource = Enum.GetValues(typeof(ScriptEvents));
            // ResourceEditorModel.Instance is shared by every editor window, so each one first
            // resets it to these defaults: no type, timing or event, Wait and Protect "FALSE",
            // Parse true.
            Fill(null, null, null, "FALSE", "FALSE", true, null, null, null);
        }

        public ResourceEditorWindow(ActionsPoolItemResource item, ActionsPoolResourceType type, ScriptTimings timing, ScriptEvents scriptEvent,
            string wait, string protect, string source, string destination, string cmdLine)
            : this()
        {
            resource = item;
            // Runs after this() has reset the shared model, so these values replace the defaults.
            // Parse is taken from the item itself, not from a parameter.
            Fill(type, timing, scriptEvent, wait, protect, item.Parse, source, destination, cmdLine);
        }

        /// <summary>
        /// Writes every field of the shared model, so nothing from a previously shown editor stays
        /// behind.
        /// </summary>
        private static void Fill(ActionsPoolResourceType? type, ScriptTimings? timing, ScriptEvents? scriptEvent,
            string wait, string protect, bool parse, string source, string destination, string cmdLine)
        {
            var model = ResourceEditorModel.Instance;
            model.ScriptType = type;
            model.Timing = timing;
            model.Event = scriptEvent;
            model.Wait = wait;
            model.Protect = protect;
            model.Parse = parse;
            model.Source = source;
            model.Destination = destination;
            model.CmdLine = cmdLine;
        }

        public void Dispose()
        {
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            var model = ResourceEditorModel.Instance;
            var target = resource ?? new ActionsPoolItemResource();
            // Type, timing and event have no default, so they must be chosen before OK: Value
            // throws on a null.
            target.Type = model.ScriptType.Value;
            target.Timing = model.Timing.Value;
            target.Event = model.Event.Value;
            target.Wait = model.Wait;
            target.Protect = model.Protect;
            target.Parse = model.Parse;
            target.Source = model.Source;
            target.Destination = model.Destination;
            target.CmdLine = model.CmdLine;
            // Only a new resource is added; an edited one is already in the list and changes in
            // place.
            if (resource == null)
                ActionsPoolEditorBindingHelper.Instance.ResourceList.Add(target);

            // The owner is refreshed only when it is an ActionsPootEditorWindow; any other owner
            // is left alone.
            var editor = Owner as ActionsPootEditorWindow;
            if (editor != null)
                editor.Refresh();
            DialogResult = true;
        }
    }
}
