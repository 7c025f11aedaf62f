using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.PluginHost;
using Tordadex.MsiEditor.Wpf.Views;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// The scriptlets of the scriptlets folder (GeneralConfig.ActiveScriptingScriptletsPath),
    /// run against the open package by Windows Script Host (cscript, so on Windows only): the
    /// script gets a writable copy of the package as its first argument and the scriptlet's
    /// properties as named arguments (/Name:Value); when it ends without error, the copy it
    /// changed becomes the package the editor works on. What it writes is shown in Messages.
    /// </summary>
    public class ActiveScriptingViewModel : ViewModelBase
    {
        private readonly EditorPluginHost host;

        private ActiveScriptingWindow window;

        public ActiveScriptingViewModel(EditorPluginHost host)
        {
            this.host = host;
            Scripts = new ObservableCollection<Scriptlet>();
            Messages = new ObservableCollection<string>();
            ShowWindowCommand = new Command(o => ShowWindow());
            ExecuteCommand = new Command(o => Execute(SelectedScript), o => SelectedScript != null);
            AddCommand = new Command(o => Edit(true));
            EditCommand = new Command(o => Edit(false), o => SelectedScript != null);
            DeleteCommand = new Command(o => Delete(SelectedScript), o => SelectedScript != null);
        }

        public ObservableCollection<Scriptlet> Scripts { get; private set; }

        public Scriptlet SelectedScript { get; set; }

        public ObservableCollection<string> Messages { get; private set; }

        public bool IsWindowShowing { get; set; }

        public Command ShowWindowCommand { get; private set; }

        public Command ExecuteCommand { get; private set; }

        public Command AddCommand { get; private set; }

        public Command EditCommand { get; private set; }

        public Command DeleteCommand { get; private set; }

        /// <summary>
        /// Reads the scriptlets of the folder; a file that cannot be read is named in Messages.
        /// </summary>
        public void CreateHandle()
        {
            // Without the folder the list stays empty and no message is added.
            if (!Directory.Exists(GeneralConfig.ActiveScriptingScriptletsPath))
            {
                return;
            }

            // Ordinal order keeps the list in the same order under every culture.
            foreach (var file in Directory.GetFiles(GeneralConfig.ActiveScriptingScriptletsPath, "*.xml").OrderBy(name => name, StringComparer.Ordinal))
            {
                try
                {
                    // A file that fails to load is skipped; the files after it still load.
                    Scripts.Add(Scriptlet.Load(file));
                }
                catch (Exception e)
                {
                    Messages.Add(string.Format("{0}: {1}", Path.GetFileName(file), e.Message));
                }
            }
        }

        public void ReleaseHandle()
        {
            // The selection is cleared with the list, so no scriptlet outside the list stays
            // selected.
            SelectedScript = null;
            Scripts.Clear();
        }

        public void RefreshHandle()
        {
            ReleaseHandle();
            CreateHandle();
        }

        private void ShowWindow()
        {
            // One window is created and shown again on later calls.
            if (window == null)
            {
                window = new ActiveScriptingWindow { Owner = GeneralConfig.MainWindow, DataContext = this };
            }

            IsWindowShowing = true;
            window.Show();
            window.Activate();
        }

        private void Execute(Scriptlet script)
        {
            string copy = host.MakeWritableCopy();
            // The code goes next to the writable copy, named after the scriptlet file plus ".txt"
            // (for example "a.xml" gives "a.xml.txt"); //E: names the engine because this
            // extension does not.
            string code = Path.Combine(Path.GetDirectoryName(copy), Path.GetFileName(script.FilePath) + ".txt");
            File.WriteAllText(code, script.Code);
            // For example: //NoLogo //E:VBScript "<dir>\a.xml.txt" "<copy>" "/Level:2". The copy
            // path is the script's first unnamed argument.
            var arguments = string.Format("//NoLogo //E:{0} \"{1}\" \"{2}\"", script.Language, code, copy) + string.Concat(script.Properties.Select(p => string.Format(" \"/{0}:{1}\"", p.Name, p.Value)));
            var output = new List<string>();
            try
            {
                using (var process = new Process { StartInfo = new ProcessStartInfo("cscript.exe", arguments) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true } })
                {
                    // Output and error lines arrive on other threads, hence the lock; a null Data
                    // marks the end of a stream.
                    DataReceivedEventHandler collect = (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
                    process.OutputDataReceived += collect;
                    process.ErrorDataReceived += collect;
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // WaitForExit without a timeout blocks this thread until the script ends and
                    // the redirected streams are read to the end.
                    process.WaitForExit();
                    output.ForEach(Messages.Add);
                    // A script that exits with a nonzero code leaves the package as it was.
                    if (process.ExitCode == 0)
                    {
                        host.TakeInWritableCopy();
                    }
                }
            }
            catch (Exception e)
            {
                // Failures such as a missing cscript.exe are logged and shown in Messages instead
                // of thrown.
                Logger.Log(LogLevel.Error, e, "The scriptlet cannot be run.");
                Messages.Add(string.Format("{0}: {1}", script.Name, e.Message));
            }
        }

        private void Edit(bool isAddWindow)
        {
            new ActiveScriptingEditWindow(new ActiveScriptingEditViewModel(this, isAddWindow)) { Owner = window }.ShowDialog();
        }

        private void Delete(Scriptlet script)
        {
            // The file is deleted and the list is read again.
            File.Delete(script.FilePath);
            RefreshHandle();
        }
    }

    /// <summary>
    /// A scriptlet file: &lt;Scriptlet Name="..." Language="VBScript"&gt;&lt;Property Name="..."
    /// Value="..."/&gt;...&lt;Code&gt;...&lt;/Code&gt;&lt;/Scriptlet&gt;.
    /// </summary>
    public class Scriptlet
    {
        public string FilePath { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The script engine: VBScript or JScript.
        /// </summary>
        public string Language { get; set; }

        public string Code { get; set; }

        public List<ScriptletProperty> Properties { get; set; }

        public static Scriptlet Load(string filePath)
        {
            // Missing attributes fall back to defaults: the file name without extension, VBScript,
            // empty code. A Property without Name or Value gets null.
            var root = XDocument.Load(filePath).Root;
            return new Scriptlet
                {
                    FilePath = filePath,
                    Name = (string)root.Attribute("Name") ?? Path.GetFileNameWithoutExtension(filePath),
                    Language = (string)root.Attribute("Language") ?? "VBScript",
                    Code = (string)root.Element("Code") ?? string.Empty,
                    Properties = root.Elements("Property").Select(p => new ScriptletProperty { Name = (string)p.Attribute("Name"), Value = (string)p.Attribute("Value") }).ToList()
                };
        }

        public void Save()
        {
            // Name, Language and each property name must not be null, because XAttribute rejects a
            // null value. CDATA keeps the code text as written.
            new XElement(
                "Scriptlet",
                new XAttribute("Name", Name),
                new XAttribute("Language", Language),
                Properties.Select(p => new XElement("Property", new XAttribute("Name", p.Name), new XAttribute("Value", p.Value ?? string.Empty))),
                new XElement("Code", new XCData(Code ?? string.Empty))).Save(FilePath);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ScriptletProperty
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return string.Format("{0} = {1}", Name, Value);
        }
    }
}
