using System;
using System.Linq;
using Tordadex.MsiEditor.Wpf.Commands;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// Adds a scriptlet, or edits the one selected in the scriptlets window. The properties are
    /// written one a line as Name=Value. Saving asks the window to validate its fields first
    /// (ValidateForm, which sets IsValid).
    /// </summary>
    public class ActiveScriptingEditViewModel : ViewModelBase
    {
        private readonly ActiveScriptingViewModel owner;

        public ActiveScriptingEditViewModel(ActiveScriptingViewModel owner, bool isAddWindow)
        {
            this.owner = owner;
            IsAddWindow = isAddWindow;
            // A new scriptlet starts with the first engine, VBScript.
            Language = Languages[0];
            SaveCommand = new Command(o => Save());
            CancelCommand = new Command(o => RaiseRequestClose(this, EventArgs.Empty));
        }

        public event System.EventHandler ValidateForm;

        public bool IsAddWindow { get; private set; }

        public bool IsValid { get; set; }

        public string[] Languages
        {
            // A new array on every read.
            get { return new[] { "VBScript", "JScript" }; }
        }

        public string Name { get; set; }

        public string Language { get; set; }

        public string Code { get; set; }

        public string PropertiesText { get; set; }

        public string FilePath { get; set; }

        public Command SaveCommand { get; private set; }

        public Command CancelCommand { get; private set; }

        public void ReadSelectedScript()
        {
            var script = owner.SelectedScript;
            Name = script.Name;
            Language = script.Language;
            Code = script.Code;
            PropertiesText = string.Join(Environment.NewLine, script.Properties.Select(p => p.Name + "=" + p.Value));
            FilePath = script.FilePath;
        }

        public void ChangeSelectedScriptletFilePath(string filePath)
        {
            FilePath = filePath;
            OnPropertyChanged("FilePath");
        }

        private void Save()
        {
            // The handler is copied first, so a handler removed between the check and the call is
            // still invoked.
            var handler = ValidateForm;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }

            // When nothing handles ValidateForm, IsValid keeps whatever value it last had.
            if (!IsValid)
            {
                return;
            }

            // One property a line, empty lines dropped; only the first '=' splits and the name
            // alone is trimmed. For example, " a = b=c" gives name "a" and value " b=c"; a line
            // without '=' gets an empty value.
            new Scriptlet
                {
                    FilePath = FilePath,
                    Name = Name,
                    Language = Language,
                    Code = Code,
                    Properties = (PropertiesText ?? string.Empty).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                                     .Select(line => line.Split(new[] { '=' }, 2))
                                     .Select(pair => new ScriptletProperty { Name = pair[0].Trim(), Value = pair.Length > 1 ? pair[1] : string.Empty })
                                     .ToList()
                }.Save();
            // The list is read again from the folder, so the saved file shows in it.
            owner.RefreshHandle();
            RaiseRequestClose(this, EventArgs.Empty);
        }
    }
}
