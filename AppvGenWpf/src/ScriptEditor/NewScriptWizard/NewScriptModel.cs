using AppvGenWpf.ActionsPoolWpf;

namespace AppvGenWpf.ScriptEditor.NewScriptWizard
{
    /// <summary>
    /// Form state of the new-script window: the resource editor's script fields, with the script
    /// text kept as the command line, so OK is enabled once type, timing, event and text are
    /// given.
    /// </summary>
    public class NewScriptModel : ResourceEditorModel
    {
        private static NewScriptModel _instance;
        public static new NewScriptModel Instance { get { if (_instance == null) _instance = new NewScriptModel(); return _instance; } }

        public string ScriptText
        {
            get { return CmdLine; }
            set { CmdLine = value; }
        }
    }
}
