using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using AppvGenWpf.ActionsPoolWpf;
using AppvGenWpf.Configurations;
using AppvGenWpf.OptionsExplorer;
using AppvGenWpf.OptionsExplorer.AdditionalForms;
using AppvGenWpf.OptionsExplorer.SubClasses;
using AppvGenWpf.OptionsExplorer.SubClasses.Functional;
using BusinessLayer.Common.Messaging;
using Tordadex.Sft;
using Tordadex.Sft.ActionsPool.Classes;
using Tordadex.Sft.ActionsPool.XML;
using Tordadex.Sft.OptionsExplorer;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.WpfHelpers;

namespace AppvGenWpf
{
    /// <summary>
    /// The Properties tab (the search of the package for machine-specific values) and the Actions pool.
    /// </summary>
    public partial class FormMain
    {
        #region Properties search

        /// <summary>
        /// The registry search walks the whole package registry recursively; the registry
        /// exclusions that are recursive too apply to it.
        /// </summary>
        private static readonly SrchArea Inclusion = new SrchArea { InclusionType = AreaType.REG, Recursive = true };

        /// <summary>
        /// Reads a ruleset in the background (LoadOptExplorerBgWorker), then shows it. Called with
        /// GeneralConfig.AppSettingsRuleset at start, and by Browse and Edit.
        /// </summary>
        internal void LoadRuleset(string path, bool reload)
        {
            if (loadOptExplorerBgWorker != null && loadOptExplorerBgWorker.IsBusy)
                return;
            textBoxPropertiesRuleset.Text = path;
            GeneralConfig.AppSettingsRuleset = path;
            LoadOptExplorerBgWorker();
            loadOptExplorerBgWorker.RunWorkerAsync(new object[] { path, reload });
        }

        /// <summary>
        /// Shows the ruleset's sections (switched on when new; the tab lists BindingHelper's) and the
        /// hits of the last search.
        /// </summary>
        private void RefreshProperties()
        {
            if (SearchEntities.RuleMgr != null)
            {
                foreach (var ruleSection in SearchEntities.RuleMgr.Sections.Where(s => BindingHelper.Instance.FindSection(x => x.Id == s.Id) == null))
                {
                    var section = new Tordadex.Sft.OptionsExplorer.Section { Id = ruleSection.Id, Name = ruleSection.Name };
                    BindingHelper.Instance.AddSection(section);
                    section.Mode = true;
                }
            }
            // One row a hit: the rule, the text found, where (a file's folder or a key) and in what.
            dataGridPropertiesTypes.ItemsSource = SearchEntities.OptExplorer.FileCollection
                .Select(f => new { Rule = f.Match.MatchId, Found = f.Match.Value, f.Path, Name = f.File.Value, f.File.Line, Value = string.Empty })
                .Concat(SearchEntities.OptExplorer.RegCollection
                .Select(r => new { Rule = r.Match.MatchId, Found = r.Match.Value, r.Path, r.Name, Line = 0UL, r.Value })).ToList();
        }

        /// <summary>
        /// Keeps the user, computer and domain names of the package's history (CONT) for the
        /// %USERNAME%, %COMPUTERNAME% and %DOMAIN% of the ruleset's conditions.
        /// </summary>
        private void processHistoryList(List<Tordadex.Sft.Process.Section> sections)
        {
            foreach (var history in sections.OfType<CONT>().SelectMany(c => c.Histories))
            {
                string account = (history.AccountName ?? string.Empty).TrimEnd('\0');
                int slash = account.IndexOf('\\');
                AddHistoryName(historyDomainNames, slash > 0 ? account.Substring(0, slash) : null);
                AddHistoryName(historyUserNames, account.Substring(slash + 1));
                AddHistoryName(historyPcNames, (history.Hostname ?? string.Empty).TrimEnd('\0'));
            }
        }

        private static void AddHistoryName(List<string> names, string name)
        {
            if (!string.IsNullOrEmpty(name) && !names.Contains(Regex.Escape(name)))
                names.Add(Regex.Escape(name));
        }

        private void ButtonPropertiesRulesetBrowseClick(object sender, RoutedEventArgs e)
        {
            if (openRuleFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                LoadRuleset(openRuleFileDialog.FileName, false);
        }

        /// <summary>
        /// Opens the ruleset in the system's editor and reads it again when the editor closes.
        /// </summary>
        private void ButtonPropertiesRulesetEditClick(object sender, RoutedEventArgs e)
        {
            string path = textBoxPropertiesRuleset.Text;
            try
            {
                var editor = Process.Start(new ProcessStartInfo(path) { Verb = "edit" });
                if (editor != null)
                {
                    editor.EnableRaisingEvents = true;
                    editor.Exited += (s, a) => Dispatcher.BeginInvoke(new Action(() => LoadRuleset(path, true)));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// The Exclusions button: one more folder or registry key to leave out of the next searches.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            AddExclusionModel.Instance.ExcType = null;
            AddExclusionModel.Instance.ExcValue = null;
            using (var window = new AddExclusionWindow { Owner = this })
            {
                if (window.ShowDialog() == true)
                    BindingHelper.Instance.PropertiesInspectorExclusions.Add(new ExclusionItem(AddExclusionModel.Instance.ExcType.Value, AddExclusionModel.Instance.ExcValue));
            }
        }

        /// <summary>
        /// Searches the files and the registry of the package with the rules of the sections that
        /// are on, leaving out the ruleset's exclusions and the user's.
        /// </summary>
        private void BtStartPropertiesSearchClick(object sender, RoutedEventArgs e)
        {
            if (SearchEntities == null || SearchEntities.RuleMgr == null || EntitiesContainer.Entities == null ||
                (optExplorerBgWorker != null && optExplorerBgWorker.IsBusy))
                return;

            var userExclusions = BindingHelper.Instance.PropertiesInspectorExclusions.Select(x => new Exclusion
            {
                ExclusionType = (AreaType)Enum.Parse(typeof(AreaType), x.Type.ToString()),
                Path = x.Value,
                Recursive = true,
                State = true
            });
            rules = new ParsedRule.SectionCollection(SearchEntities.RuleMgr, id =>
            {
                var section = BindingHelper.Instance.FindSection(s => s.Id == id);
                return section == null || section.Mode;
            }, userExclusions);

            optExplorerBgWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            optExplorerBgWorker.DoWork += OptExplorerBgW_DoWork;
            optExplorerBgWorker.RunWorkerCompleted += OptExplorerBgW_RunWorkerCompleted;
            btStartPropertiesSearch.IsEnabled = false;
            optExplorerBgWorker.RunWorkerAsync();
        }

        private void OptExplorerBgW_DoWork(object sender, DoWorkEventArgs e)
        {
            _counter = 0;
            SearchEntities.OptExplorer.FileCollection.Clear();
            lock (EntitiesContainer.Entities)
            {
                foreach (var file in EntitiesContainer.GetAllSubFiles(EntitiesContainer.Entities.FileSystem).OfType<SftFileEntity>())
                {
                    if (optExplorerBgWorker.CancellationPending)
                        break;
                    string mapped = file.MapTo ?? file.FullName;
                    if (File.Exists(file.FullName) && !rules.ExclusionCollection.Any(x => x.ExclusionType == AreaType.FS &&
                        (x.Recursive ? mapped.StartsWith(x.Path, StringComparison.CurrentCultureIgnoreCase)
                                     : string.Equals(Path.GetDirectoryName(mapped), x.Path, StringComparison.CurrentCultureIgnoreCase))))
                        ParseFsFile(file.Name, file.FullName, mapped);
                }
                if (!optExplorerBgWorker.CancellationPending)
                    ParseRegistryEntries();
            }
            e.Cancel = optExplorerBgWorker.CancellationPending;
        }

        private void OptExplorerBgW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                Log.Error(e.Error.Message);
            else if (e.Cancelled)
                Log.Info(Messages.GetText("PAR_THR_STO"));
            RefreshProperties();
            btStartPropertiesSearch.IsEnabled = true;
            optExplorerBgWorker.Dispose();
        }

        #endregion

        #region Actions pool

        /// <summary>
        /// %NAME|Text% in a resource that is parsed: the user gives its value before the resource is used.
        /// </summary>
        private static readonly Regex ActionsPoolParameter = new Regex(@"%[^%|\s]+\|[^%]+%");

        private void actionsPoolToolStripMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowActionsPool();
        }

        /// <summary>
        /// Adds the resources of the pool items the user ticks to the selected OSD as scripts.
        /// </summary>
        private void buttonOsdActionsPool_Click(object sender, RoutedEventArgs e)
        {
            var osd = OsdTabControl.SelectedItem as SoftPkg;
            if (osd == null || !ShowActionsPool())
                return;

            var resources = ActionsPoolBindingHelper.Instance.Pool.ItemsList.Where(i => i.IsSelected).SelectMany(i => i.ResourcesList).ToList();
            // An EXE is run by a command line: its place in the package (or its source) and its arguments.
            var texts = resources.Select(r => r.Type != ActionsPoolResourceType.EXE ? r.Source
                : ("\"" + (string.IsNullOrEmpty(r.Destination) ? r.Source : r.Destination) + "\" " + r.CmdLine).Trim()).ToList();
            var parameters = texts.Where((t, i) => resources[i].Parse && t != null)
                .SelectMany(t => ActionsPoolParameter.Matches(t).Cast<Match>().Select(m => m.Value)).Distinct().ToList();
            if (parameters.Count > 0)
            {
                ParametersModel.Instance.Parameters = new ObservableCollection<ReplaceParametersClass>(parameters.Select(p => new ReplaceParametersClass(p)));
                using (var window = new ParametersWindow { Owner = this })
                {
                    if (window.ShowDialog() != true)
                        return;
                }
            }

            for (int i = 0; i < resources.Count; i++)
            {
                string text = texts[i];
                if (resources[i].Parse && parameters.Count > 0)
                {
                    foreach (var parameter in ParametersModel.Instance.Parameters)
                        text = text.Replace(parameter.Parameter, parameter.ParameterValue ?? string.Empty);
                }
                var script = new Script
                {
                    Event = resources[i].Event,
                    Timing = resources[i].Timing,
                    Wait = resources[i].Wait,
                    Protect = resources[i].Protect,
                    ScriptType = resources[i].Type == ActionsPoolResourceType.EXE ? ActionsPoolResourceType.CommandLine : resources[i].Type
                };
                script.BindingContent = text;
                ScriptBodyLanguage language;
                if (Enum.TryParse(script.ScriptType.ToString(), out language))
                    script.ScriptBody.Language = language;
                osd.Dependency.AddScript(script);
            }
            this.IsSaved = false;
        }

        /// <summary>
        /// Opens the pool kept in the user's folder (the one shipped beside the program until the
        /// first save) and saves it when the window closes with OK, which the licence refuses in
        /// evaluation mode.
        /// </summary>
        private bool ShowActionsPool()
        {
            string path = Path.Combine(GeneralConfig.LocalAppData, GeneralConfig.ActionsPoolFolder, GeneralConfig.ActionsPoolXml);
            string shipped = Path.Combine(GeneralConfig.AssemblyDirectory, GeneralConfig.ActionsPoolFolder, GeneralConfig.ActionsPoolXml);
            ActionsPoolBindingHelper.Instance.Pool = ActionsPool.Deserialize(File.Exists(path) ? path : shipped) ?? new ActionsPool();
            using (var window = new ActionsPoolWindow { Owner = this })
            {
                if (window.ShowDialog() != true)
                    return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            ActionsPoolBindingHelper.Instance.Pool.Serialize(path);
            return true;
        }

        #endregion
    }
}
