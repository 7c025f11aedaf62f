/*
 * Matches the contents of an extracted package against the loaded search rules and runs the
 * background loads behind the main form. The file search keeps a file for a rule only when it lies
 * in one of the rule's areas and has one of that rule's enabled extensions; it then scans the file
 * text by exact substring or by regex. The registry search walks the key tree from the root,
 * skipping excluded keys. It tests each key path, value name and string value against every rule.
 * All hits are appended to SearchEntities.OptExplorer collections, and long loops poll
 * BgWorkersSft.ThreadCancel to stop optExplorerBgWorker. Each Load…BgWorker method must run before
 * its worker is started, and the load handlers set the running flags and UI state that other code
 * checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AppvGenWpf.OptionsExplorer;
using AppvGenWpf.OptionsExplorer.SubClasses;
using AppvGenWpf.OptionsExplorer.SubClasses.Functional;
using AppvGenWpf.Threading;
using BusinessLayer.Common.Messaging;
using Tordadex.Sft;
using Tordadex.Sft.Helpers;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.Threading;
using Tordadex.Sft.Utils;
using Tordadex.Sft.WpfHelpers;

namespace AppvGenWpf
{
    public partial class FormMain
    {
        #region Search in files

        private void ParseFsFile(string name, string fullName, string fullDir)
        {
            // Declare global file processing attributes
            bool dirMatch = false;
            bool extMatch = false;

            // Each rule is checked on its own, so one file can yield results under several rules,
            // and the file text is read again for every rule that passes the filters.
            foreach (ParsedRule.RuleItem item in rules.RuleCollection)
            {
                // When cancellation is requested, the options explorer worker is asked to cancel
                // and the rest of this file is abandoned; later checks in these methods follow the
                // same pattern.
                if (BgWorkersSft.ThreadCancel.Invoke())
                {
                    this.optExplorerBgWorker.CancelAsync();
                    return;
                }

                // Declare local file processing attributes
                dirMatch = false;
                // The match flags are reset for every rule so that a previous rule's area or
                // extension hit cannot carry over.
                extMatch = false;

                // The extension list gathers the enabled extensions of every area of the rule, so
                // extMatch, recomputed after each area, ends up judged against all of them.
                List<string> extList = new List<string>();
                // dirMatch is ORed over the areas. A recursive area matches when its path appears
                // anywhere in fullName or fullDir as a substring. A non-recursive area needs the
                // parent directory of either one to equal its path, ignoring case. Example: area
                // C:\App, file C:\App\a.ini gives parent C:\App, a match.
                foreach (SrchArea area in item.AreaList)
                {
                    if (BgWorkersSft.ThreadCancel.Invoke())
                    {
                        this.optExplorerBgWorker.CancelAsync();
                        return;
                    }

                    // Only extensions whose State is true take part in the filter.
                    foreach(Extension ext in area.Extensions.Where(x=>x.State))
                    {
                        // A dot is prepended so entries compare directly with Path.GetExtension,
                        // which includes the dot: "ini" becomes ".ini", the wildcard "*" becomes
                        // ".*" (any extension), and "." becomes ".." (files without an extension).
                        extList.Add("." + ext.Value);
                    }

                    // Checks if the path equals to the source directory
                    if (area.Recursive)
                        dirMatch = dirMatch || fullName.Contains(area.Path) || fullDir.Contains(area.Path);
                    else
                        dirMatch = dirMatch || Path.GetDirectoryName(fullDir).Equals(area.Path, StringComparison.CurrentCultureIgnoreCase) ||
                                   Path.GetDirectoryName(fullName).Equals(area.Path, StringComparison.CurrentCultureIgnoreCase);

                    // Checks if the path is the specified one
                    if (extList.IndexOf(".*") != -1)
                    {
                        // The file has every extension so can be true
                        extMatch = true;
                    }
                    else
                    {
                        // Check if it has associated extension
                        extMatch = extList.Contains(Path.GetExtension(name));

                        // Checks if the item has undefined extension
                        if (Path.GetExtension(name) == String.Empty && extList.IndexOf("..") != -1)
                        {
                            // A file with no extension passes only when the rule lists the ".."
                            // entry.
                            extMatch = true;
                        }
                    }

                }

                // Checks if the item matches all requirements
                if (!dirMatch || !extMatch)
                    continue;

                // _counter counts rule and file pairs that passed both filters and are about to be
                // scanned.
                _counter++;
                // Open the file for parsing
                String content = new StreamReader(fullName, Encoding.Default).ReadToEnd();
                // Cancellation is checked again right after the whole file has been read, because
                // reading can take a while.
                if (BgWorkersSft.ThreadCancel.Invoke())
                {
                    this.optExplorerBgWorker.CancelAsync();
                    return;
                }

                string[] strings;

                // Parse data for exact string
                if (item.Inclusion.ExpressionType == SrchType.ExactMatch)
                {
                    bool strMatch = false;
                    // Line numbers are one-based; rowNr stays 0 only when nothing matched, and
                    // then no result is added.
                    ulong line = 1;
                    String value = String.Empty;
                    ulong rowNr = 0;

                    // Splitting on CRLF first and falling back to LF handles both line-ending
                    // styles; if the file has neither, the single element is the whole text.
                    strings = content.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    if (strings.Length == 1)
                        strings = content.Split(new[] { "\n" }, StringSplitOptions.None);

                    // Iterate every line in the file
                    foreach (string line1 in strings)
                    {
                        value = line1;
                        if (BgWorkersSft.ThreadCancel.Invoke())
                        {
                            this.optExplorerBgWorker.CancelAsync();
                            return;
                        }

                        // With IgnoreCase the search ignores case under the current culture;
                        // otherwise it compares case-sensitively under the invariant culture.
                        if (value.IndexOf(item.Inclusion.Needle, item.Inclusion.IgnoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.InvariantCulture) != -1)
                        {
                            strMatch = true;
                            rowNr = line;
                        }

                        // Increase the line counter
                        line++;
                    }

                    if (strMatch)
                    {
                        AddFsToResults(Path.GetDirectoryName(fullName), item.Id, item.Inclusion.Needle, rowNr, name);
                    }
                }
                else // Parse line with regex
                {
                    // The flags are combined with XOR from None. Each flag is toggled once, so XOR
                    // acts as OR here.
                    RegexOptions option = RegexOptions.None;
                    option ^= RegexOptions.CultureInvariant;
                    option ^= RegexOptions.ExplicitCapture;
                    if (item.Inclusion.IgnoreCase)
                    {
                        option ^= RegexOptions.IgnoreCase;
                    }
                    
                    // Exactly one of Multiline (^ and $ per line) or Singleline (dot also matches
                    // newlines) is added, chosen by the rule's MultiLine flag.
                    option = option ^ (item.Inclusion.MultiLine ? RegexOptions.Multiline : RegexOptions.Singleline);

                    Regex rgxMatch = new Regex(item.Inclusion.Needle, option);
                    // The regex runs over the text with every CRLF replaced by a space, so a
                    // pattern can span Windows line breaks; LF-only breaks are left as they are.
                    var matches = rgxMatch.Matches(content.Replace("\r\n", " "));


                    // The line array is used only to find the row of each regex match; the
                    // matching itself ran on the whole text above.
                    strings = content.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    if (strings.Length == 1)
                        strings = content.Split(new[] { "\n" }, StringSplitOptions.None);

                    foreach (Match match in matches.Cast<Match>().Where(match => !string.IsNullOrEmpty(match.Value)))
                    {
                        var line = string.Empty;
                        // rowNr stays 0 when no single line contains the match text, for example
                        // when the match spanned a CRLF and so contains a space where the break
                        // was.
                        ulong rowNr = 0;
                        ulong lineNr = 1;
                        
                        foreach (var s in strings)
                        {
                            line = s;
                            if (BgWorkersSft.ThreadCancel.Invoke())
                            {
                                this.optExplorerBgWorker.CancelAsync();
                                return;
                            }

                            if (line.Contains(match.Value))
                            {
                                rowNr = lineNr;
                                // Replace removes every occurrence on that line, so a second match
                                // of the same text on the same line moves on to a later line or
                                // gets row 0.
                                strings[lineNr - 1] = line.Replace(match.Value, " ");
                                break;
                            }
                            lineNr++;
                        }
                        
                        // The result is recorded even when rowNr is 0.
                        AddFsToResults(Path.GetDirectoryName(fullName), item.Id, match.Value, rowNr, name);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one active file result and appends it to the shared file collection. Path
        /// receives the file's directory, while the file name and row go into the FileEntity.
        /// </summary>
        private void AddFsToResults(string path, ulong id, String matchText, ulong line, string value)
        {
            FileItems col = new FileItems
            {
                Active = true,
                Match = new MatchList
                {
                    MatchId = id,
                    Value = matchText
                },
                Path = path,
                File = new FileEntity
                {
                    Line = line,
                    Value = value
                }
            };
            SearchEntities.OptExplorer.FileCollection.Add(col);
        }

        #endregion

        #region Search in registry

        /// <summary>
        /// Starts Parsing PlanEntities
        /// </summary>
        private void ParseRegistryEntries()
        {
            // The previous registry results are cleared before the walk. The register root stays
            // locked for the whole recursion, so other code that locks the same object waits until
            // the search ends.
            Log.Info(Messages.GetText("REG_SEA_STA"));
            SearchEntities.OptExplorer.RegCollection.Clear();
            lock (EntitiesContainer.Entities.Register)
            {
                ProcessKey(EntitiesContainer.Entities.Register);
            }

            Log.Info(Messages.GetText("REG_SEA_FIN"));
        }

        /// <summary>
        /// Tests the key's own path first and then visits its children, recursing into sub-keys and
        /// testing the names and data of values.
        /// </summary>
        private void ProcessKey(SftKeyEntity key)
        {
            // Parse the path
            ParseRegPath(key.Name, key.ShortName);

            // A key with no children ends the recursion after its path has been tested.
            if (key.RegisterEntities.Count <= 0) return;

            // Check the SubItems
            foreach (SftRegisterEntity item in key.RegisterEntities)
            {
                if (BgWorkersSft.ThreadCancel.Invoke())
                {
                    this.optExplorerBgWorker.CancelAsync();
                    return;
                }

                // Base value must be key to iterate more
                if (item is SftKeyEntity)
                {
                    // DataItem exists
                    if (item == null) continue;

                    // An exclusion applies when it is enabled, its path equals the child key's
                    // full name ignoring case, its type equals Inclusion.InclusionType (XOR is
                    // zero only for equal values), and its Recursive flag equals
                    // Inclusion.Recursive.
                    var exclusion = rules.ExclusionCollection.Find(x => x.Path.Equals(item.Name, StringComparison.CurrentCultureIgnoreCase) &&
                                x.State &&
                                ((x.ExclusionType ^ Inclusion.InclusionType) == 0 &&
                                 x.Recursive == Inclusion.Recursive));

                    // != Null && Flase =>  process further
                    // != Null && True  =>  Not process, childnotes also not processed
                    // == Null          =>  process further
                    if (exclusion != null)
                    {
                        // Process for potential recurse key
                        if (!exclusion.Recursive)
                        {
                            // Under a non-recursive exclusion, the excluded key's own path and its
                            // values are not tested, but each of its sub-keys is processed
                            // normally. A recursive exclusion skips the whole subtree.
                            foreach (SftRegisterEntity subItem in ((SftKeyEntity)item).RegisterEntities)
                            {
                                if (BgWorkersSft.ThreadCancel.Invoke())
                                {
                                    this.optExplorerBgWorker.CancelAsync();
                                    return;
                                }
                                
                                if (subItem is SftKeyEntity)
                                    ProcessKey((SftKeyEntity)subItem);
                            }
                        }
                    }
                    else
                        ProcessKey((SftKeyEntity)item);
                }
                // Remaining values
                else if (item is SftValueEntity)
                {
                    // Parse RegistryEntry's name
                    ParseRegName(key.Name, item.Name);

                    // Every value name is tested. The data is tested only for REG_SZ and
                    // REG_EXPAND_SZ values with non-empty text.
                    if ((((SftValueEntity)item).ValueType == RegistryDataType.REG_SZ || ((SftValueEntity)item).ValueType == RegistryDataType.REG_EXPAND_SZ) &&
                        !string.IsNullOrEmpty((string)((SftValueEntity)item).Value))
                    {
                        // Parse RegistryEntry's value
                        ParseRegValue(key.Name, item.Name, (string)((SftValueEntity)item).Value);
                    }

                    // Handle multi sz
                    if (((SftValueEntity)item).ValueType == RegistryDataType.REG_MULTI_SZ &&
                        ((SftValueEntity)item).Value != null)
                    {
                        // The REG_MULTI_SZ data is flattened into one string, so the rules see it
                        // like a single value.
                        var sb = new StringBuilder();

                        // In case of MultiSZ value, value is a string
                        if (((SftValueEntity)item).Value is string)
                        {
                            sb.AppendFormat("{0}", ((SftValueEntity)item).Value);
                        }
                        // Otherwise it is an array of strings
                        else
                        {
                            // Array parts are joined with no separator and empty parts are
                            // dropped, so {"a", "", "b"} becomes "ab".
                            foreach (string str in (string[])((SftValueEntity)item).Value)
                            {
                                if (!String.IsNullOrEmpty(str))
                                {
                                    sb.AppendFormat("{0}", str);
                                }
                            }
                        }

                        ParseRegValue(key.Name, item.Name, sb.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Tests a value's data against every rule, with no area filter. An exact rule needs the
        /// whole value to equal the needle, not just contain it. A regex rule yields one result per
        /// match. Results carry the value name and the full data.
        /// </summary>
        private void ParseRegValue(string path, string name, string value)
        {

            // Foreach registry variety in the RuleCollection
            foreach (ParsedRule.RuleItem entry in rules.RuleCollection)
            {

                if (BgWorkersSft.ThreadCancel.Invoke())
                {
                    this.optExplorerBgWorker.CancelAsync();
                    return;
                }

                if (entry.Inclusion.ExpressionType == SrchType.ExactMatch)
                {
                    bool strMatch = entry.Inclusion.Needle.Equals(value, entry.Inclusion.IgnoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.InvariantCulture);

                    if (strMatch)
                    {
                        AddRegToResults(path, entry.Id, value, name, value);
                    }
                }
                else
                {
                    // _counter is raised here only for regex rules; exact comparisons on values
                    // are not counted.
                    _counter++;
                    // Declare option for regex
                    RegexOptions option = RegexOptions.None;
                    option ^= RegexOptions.CultureInvariant;
                    option ^= RegexOptions.ExplicitCapture;
                    if (entry.Inclusion.IgnoreCase)
                    {
                        option ^= RegexOptions.IgnoreCase;
                    }
                    
                    option = option ^ (entry.Inclusion.MultiLine ? RegexOptions.Multiline : RegexOptions.Singleline);

                    Regex rgxMatch = new Regex(entry.Inclusion.Needle, option);
                    var matches = rgxMatch.Matches(value);

                    // Add results to the result collection
                    foreach (Match match in matches)
                    {
                        AddRegToResults(path, entry.Id, match.Value, name, value);
                    }
                }
            }
        }

        /// <summary>
        /// Tests a value name against every rule in the same way as ParseRegValue. _counter is
        /// raised for each rule, and the results carry an empty value.
        /// </summary>
        private void ParseRegName(string path, string name)
        {

            // Foreach registry variety in the RuleCollection
            foreach (ParsedRule.RuleItem entry in rules.RuleCollection)
            {

                if (BgWorkersSft.ThreadCancel.Invoke())
                {
                    this.optExplorerBgWorker.CancelAsync();
                    return;
                }
                
                _counter++;
                if (entry.Inclusion.ExpressionType == SrchType.ExactMatch)
                {
                    bool strMatch = entry.Inclusion.Needle.Equals(name, entry.Inclusion.IgnoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.InvariantCulture);

                    if (strMatch)
                    {
                        AddRegToResults(path, entry.Id, name, name, string.Empty);
                    }
                }
                else
                {
                    // Declare option for regex
                    RegexOptions option = RegexOptions.None;
                    option ^= RegexOptions.CultureInvariant;
                    option ^= RegexOptions.ExplicitCapture;
                    if (entry.Inclusion.IgnoreCase)
                    {
                        option ^= RegexOptions.IgnoreCase;
                    }
                    
                    option = option ^ (entry.Inclusion.MultiLine ? RegexOptions.Multiline : RegexOptions.Singleline);

                    Regex rgxMatch = new Regex(entry.Inclusion.Needle, option);
                    var matches = rgxMatch.Matches(name);

                    // Add results to the result collection
                    foreach (Match match in matches)
                    {
                        AddRegToResults(path, entry.Id, match.Value, name, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Tests the key's short path only against rules with an area whose path equals the key's
        /// full path, ignoring case. The area's Recursive flag plays no part here, so only keys at
        /// an area root are tested. Results carry an empty name and value.
        /// </summary>
        private void ParseRegPath(string path, string shortPath)
        {
            SrchArea area = null;

            // Searching area match
            foreach (ParsedRule.RuleItem entry in rules.RuleCollection)
            {
                if (BgWorkersSft.ThreadCancel.Invoke())
                {
                    this.optExplorerBgWorker.CancelAsync();
                    return;
                }

                area = entry.AreaList.Find(x => x.Path.Equals(path, StringComparison.CurrentCultureIgnoreCase));
                if (area == null)
                {
                    continue;
                }

                _counter++;
                if (entry.Inclusion.ExpressionType == SrchType.ExactMatch)
                {
                    bool strMatch = entry.Inclusion.Needle.Equals(shortPath, entry.Inclusion.IgnoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.InvariantCulture);

                    if (strMatch)
                    {
                        AddRegToResults(path, entry.Id, shortPath, string.Empty, string.Empty);
                    }
                }
                else
                {
                    // Declare option for regex
                    RegexOptions option = RegexOptions.None;
                    option ^= RegexOptions.CultureInvariant;
                    option ^= RegexOptions.ExplicitCapture;
                    if (entry.Inclusion.IgnoreCase)
                    {
                        option ^= RegexOptions.IgnoreCase;
                    }
                    
                    option = option ^ (entry.Inclusion.MultiLine ? RegexOptions.Multiline : RegexOptions.Singleline);

                    Regex rgxMatch = new Regex(entry.Inclusion.Needle, option);
                    var matches = rgxMatch.Matches(shortPath);

                    // Add results to the result collection
                    foreach (Match match in matches)
                    {
                        AddRegToResults(path, entry.Id, match.Value, string.Empty, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one active registry result and appends it to the shared registry collection.
        /// Every NUL character is stripped from the value first, so "a\0b\0" is stored as "ab".
        /// </summary>
        private void AddRegToResults(string path, ulong id, string matchText, string name, string value)
        {
            RegistryItems item = new RegistryItems
            {
                Active = true,
                Match = new MatchList
                {
                    MatchId = id,
                    Value = matchText
                },
                Name = name,
                Path = path,
                Value = value.Replace(Convert.ToChar(0).ToString(), String.Empty)
            };
            SearchEntities.OptExplorer.RegCollection.Add(item);
        }

        #endregion

        #region Load Diff BackgroundWorker

        /// <summary>
        /// A new worker is created on each call, and loadDiffBgWorker is replaced; this must run
        /// before the worker is started. Cancellation is allowed and progress is not reported.
        /// </summary>
        public void LoadDiffBgWorker()
        {
            this.loadDiffBgWorker = new System.ComponentModel.BackgroundWorker();
            this.loadDiffBgWorker.DoWork +=
                new System.ComponentModel.DoWorkEventHandler(this.DiffBgW_DoWork);
            this.loadDiffBgWorker.RunWorkerCompleted +=
                new System.ComponentModel.RunWorkerCompletedEventHandler(
                    this.DiffBgW_RunWorkerCompleted);
            this.loadDiffBgWorker.WorkerReportsProgress = false;
            this.loadDiffBgWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// The argument must be a string array holding the directory, the package name and the
        /// file, in that order. Until completion, the form is marked not opened, Cancel is disabled
        /// and registry NormalMode is off.
        /// </summary>
        private void DiffBgW_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            IsOpened = false;
            BindingHelper.Instance.CancelEnabled = false;
            RegistryHelper.NormalMode = false;
            BgWorkers.Instance.LoadDiffBgwRunning = true;

            String dir = ((String[])e.Argument)[0];
            String pckg = ((String[])e.Argument)[1];
            String file = ((String[])e.Argument)[2];

            Log.Info(string.Format(Messages.GetText("PAR"), file));

            BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;

            try
            {
                // An empty package name is taken from the file name without its extension, for
                // example C:\pkg\App.sft gives App, and is published to the binding helper.
                if (string.IsNullOrEmpty(pckg))
                {
                    pckg = Path.GetFileNameWithoutExtension(file);
                    BindingHelper.Instance.PackageName = pckg;
                }
                // Process input directory
                EntitiesContainer.Entities = SftContentGenerator.GetContent(dir, file);
                // The OSD generator works on the entities just loaded, so it must come after
                // GetContent. Its icon list is copied into a new list for the form.
                OsdGenerator osdGen = new OsdGenerator(EntitiesContainer.Entities, pckg, dir);
                EntitiesContainer.OsdFiles = osdGen.GetOsdFiles(file, true);

                iconsArray = new List<LnkIcons>(osdGen.iconsArray);
            }
            catch (InvalidOperationException ioex)
            {
                Log.Error(Messages.GetText("CAN_PAR_DIF_FIL"));
                RegistryHelper.NormalMode = true;

                // On a parse or missing-file error, the load is reported as cancelled. The
                // completion handler then logs, restores NormalMode and clears the running flag.
                e.Cancel = true;
                // On these two failures the worker is disposed and the running flag is cleared
                // here already. Any other exception reaches the completion handler as e.Error.
                loadDiffBgWorker.Dispose();
                BgWorkers.Instance.LoadDiffBgwRunning = false;
            }
            catch (FileNotFoundException fnfex)
            {
                Log.Error(Messages.GetText("DIF_FIL_NOT_FOU"));
                RegistryHelper.NormalMode = true;

                e.Cancel = true;
                loadDiffBgWorker.Dispose();
                BgWorkers.Instance.LoadDiffBgwRunning = false;
            }

            // A global cancel request marks the run as cancelled even when loading succeeded, so
            // the success branch of the completion handler is skipped.
            if (BgWorkers.Instance.TreadCancel)
            {
                RegistryHelper.NormalMode = true;
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The error and cancel branches only log and restore the flags. On success the file system
        /// and registry views are filled when present, and the OSD controls are enabled while the
        /// asset directory controls are locked. The form is then marked opened and unsaved.
        /// </summary>
        private void DiffBgW_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.Error(e.Error.Message + "\r\n" + e.Error.InnerException + "\r\n" + e.Error);
                RegistryHelper.NormalMode = true;
                BgWorkers.Instance.LoadDiffBgwRunning = false;
            }
            else if (e.Cancelled)
            {
                Log.Info(Messages.GetText("LOA_THR_STO"));
                RegistryHelper.NormalMode = true;
                BgWorkers.Instance.LoadDiffBgwRunning = false;
            }
            else
            {
                if (EntitiesContainer.Entities != null)
                {
                    // OSD - FileSystem Tab
                    if (EntitiesContainer.Entities.FileSystem != null)
                    {
                        DisplayDirectoriesAndFiles();
                    }

                    // OSD - Registry Tab
                    if (EntitiesContainer.Entities.Register.RegisterEntities != null &&
                        EntitiesContainer.Entities.Register.RegisterEntities.Count > 0)
                    {
                        DisplayVirtualRegistry();
                        DisplayVirtualServices();
                    }
                }
                OsdTabControl.IsEnabled = true;
                OsdTabUserMode.IsEnabled = true;
                OsdContentPresenterTabControl.IsEnabled = true;
                assetDirTB.IsEnabled = false;
                browseAssetDirBtn.IsEnabled = false;
                addOsdBtn.IsEnabled = true;
                expertModeOSDToggleButton.IsEnabled = true;
                userModeOSDToggleButton.IsEnabled = true;

                if (EntitiesContainer.OsdFiles != null)
                {
                    if (EntitiesContainer.OsdFiles.Count > 0)
                    {
                        // Removing an OSD is allowed only when at least one OSD file exists, but
                        // the list is bound to the tab control whenever it is non-null.
                        removeOsdBtn.IsEnabled = true;
                        ChangeEnableOSDGeneralAdvanced(true);
                    }
                    OsdTabControl.ItemsSource = EntitiesContainer.OsdFiles;
                }

                BindingHelper.Instance.CancelEnabled = true;

                Log.Info(Messages.GetText("DIF_FIL_SUC_PAR"));
                diffLoaded = true;
                RegistryHelper.NormalMode = true;

                // The properties search button is enabled only when the options explorer loader is
                // absent or idle, so it stays off while options are still loading.
                if (loadOptExplorerBgWorker == null || !loadOptExplorerBgWorker.IsBusy)
                {
                    btStartPropertiesSearch.IsEnabled = true;
                }

                updateStatistics(string.Empty);

                // The worker is disposed here on success; the running flag is cleared on every
                // outcome.
                loadDiffBgWorker.Dispose();
                BgWorkers.Instance.LoadDiffBgwRunning = false;

                saveIfArgumentSpec();
                IsOpened = true;
                IsSaved = false;
            }
        }

        #endregion
        #region Search in Properties

        /// <summary>
        /// Background worker for loading options explorer file
        /// </summary>
        public void LoadOptExplorerBgWorker()
        {
            this.loadOptExplorerBgWorker = new System.ComponentModel.BackgroundWorker();
            this.loadOptExplorerBgWorker.DoWork +=
                new System.ComponentModel.DoWorkEventHandler(this.OptExBgW_DoWork);
            this.loadOptExplorerBgWorker.RunWorkerCompleted +=
                new System.ComponentModel.RunWorkerCompletedEventHandler(this.OptExBgW_RunWorkerCompleted);
            this.loadOptExplorerBgWorker.WorkerReportsProgress = false;
            this.loadOptExplorerBgWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// The argument is an object array holding the properties file path and a reload flag. A
        /// flag that fails to parse counts as false, and a reload skips the start message.
        /// </summary>
        private void OptExBgW_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Boolean.TryParse(((object[])e.Argument)[1].ToString(), out isReloadOptExplorer);

            BgWorkers.Instance.LoadOptExplorerBgwRunning = true;
            if (!isReloadOptExplorer) Log.Info(string.Format(Messages.GetText("PAR"), ((object[])e.Argument)[0]));
            BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
            PropertiesInspector deserializedProperty = null;
            try
            {
                deserializedProperty = PropertiesInspector.Deserialize(
                    ((object[])e.Argument)[0].ToString());
            }
            catch (InvalidOperationException ioex)
            {
                // A deserialization failure of this type is only logged. The result stays null,
                // and the completion handler reports that as a failed load; other exceptions reach
                // it as e.Error.
                Log.Error(Messages.GetText("CAN_PAR_PRO_EXP_FIL"));
            }

            if (deserializedProperty == null || deserializedProperty.RuleMgr == null ||
                deserializedProperty.RuleMgr.Conditions == null)
            {
                e.Result = null;
            }
            // The result is the deserialized object or null, and the completion handler assigns it
            // to SearchEntities.
            e.Result = deserializedProperty;

            if (BgWorkers.Instance.TreadCancel)
            {
                e.Cancel = true;
            }
        }

        private void OptExBgW_RunWorkerCompleted(object sender,
            System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.Error(e.Error.Message);
            }
            else if (e.Cancelled)
            {
                Log.Info(Messages.GetText("PAR_THR_STO"));
            }
            else
            {
                // SearchEntities is replaced by the new result, or set to null on a failed load.
                SearchEntities = (PropertiesInspector)e.Result;

                if (SearchEntities != null)
                {

                    // Placeholders are expanded only when the loadSftBgWorker worker is absent or
                    // idle and domain history exists; the user and computer name substitutions
                    // share that same condition.
                    if (loadSftBgWorker == null || !loadSftBgWorker.IsBusy)
                    {
                        btStartPropertiesSearch.IsEnabled = true;
                        if (this.historyDomainNames.Count > 0)
                        {
                            try
                            {
                                // Each placeholder becomes a word-bounded alternation of the
                                // remembered names. Domains CORP and LAB turn %DOMAIN% into
                                // (\b(CORP|LAB)\b), so the condition matches either whole word.
                                for (int i = SearchEntities.RuleMgr.Conditions.Count, j = 0; j < i; j++)
                                {
                                    if (SearchEntities.RuleMgr.Conditions[j].Expression.ToUpper().Contains("%DOMAIN%"))
                                    {
                                        SearchEntities.RuleMgr.Conditions[j].Expression = SearchEntities.RuleMgr.Conditions[j].Expression.Replace("%DOMAIN%", String.Format(@"(\b({0})\b)", String.Join("|", this.historyDomainNames.ToArray())));
                                    }
                                    if (SearchEntities.RuleMgr.Conditions[j].Expression.ToUpper().Contains("%USERNAME%"))
                                    {
                                        SearchEntities.RuleMgr.Conditions[j].Expression = SearchEntities.RuleMgr.Conditions[j].Expression.Replace("%USERNAME%", String.Format(@"(\b({0})\b)", String.Join("|", this.historyUserNames.ToArray())));
                                    }
                                    if (SearchEntities.RuleMgr.Conditions[j].Expression.ToUpper().Contains("%COMPUTERNAME%"))
                                    {
                                        SearchEntities.RuleMgr.Conditions[j].Expression = SearchEntities.RuleMgr.Conditions[j].Expression.Replace("%COMPUTERNAME%", String.Format(@"(\b({0})\b)", String.Join("|", this.historyPcNames.ToArray())));
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure during substitution is logged, and the loaded entities
                                // are still used below.
                                Log.Error(ex.Message);
                            }
                        }
                    }
                }
                //option exp
                if (SearchEntities != null)
                {
                    RefreshProperties();
                    
                    if (!isReloadOptExplorer) Log.Info(Messages.GetText("OPT_ITE_SUC_PAR"));
                }
                else
                {
                    Log.Error(Messages.GetText("OPT_ITE_SUC_PAR_Error"));
                }
            }
            // The worker is disposed and its running flag cleared after every outcome, including
            // errors and cancellation.
            loadOptExplorerBgWorker.Dispose();
            BgWorkers.Instance.LoadOptExplorerBgwRunning = false;
        }
        #endregion

        #region Load Osd BackgroundWorker
        /// <summary>
        /// Background Worker for Advanced Option, Workaround option
        /// </summary>
        private void LoadOsdBgWorker()
        {
            // Replaces loadOsdBgWorker with a new cancellable worker that reports no progress;
            // this must run before the worker is started.
            this.loadOsdBgWorker = new System.ComponentModel.BackgroundWorker();
            this.loadOsdBgWorker.DoWork +=
                new System.ComponentModel.DoWorkEventHandler(this.OsdBgW_DoWork);
            this.loadOsdBgWorker.RunWorkerCompleted +=
                new System.ComponentModel.RunWorkerCompletedEventHandler(this.OsdBgW_RunWorkerCompleted);
            this.loadOsdBgWorker.WorkerReportsProgress = false;
            this.loadOsdBgWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// The argument is an object array holding the OSD path, the icon folder and a reload flag.
        /// The form is marked not opened while loading, and a reload skips the start message.
        /// </summary>
        private void OsdBgW_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Boolean.TryParse(((object[])e.Argument)[2].ToString(), out isReloadOsdBg);

            IsOpened = false;

            BgWorkers.Instance.LoadOsdBgwRunning = true;
            if (!isReloadOsdBg) Log.Info(string.Format(Messages.GetText("PAR"), ((object[])e.Argument)[0]));
            string osdPath = ((object[])e.Argument)[0].ToString();
            string osdFilename = Path.GetFileName(osdPath);
            string iconFolder = ((object[])e.Argument)[1].ToString();

            SoftPkg sp = null;
            BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;

            try
            {
                // Any deserialization failure is logged with the file name. The run is marked
                // cancelled, and the worker is disposed with its running flag cleared before
                // returning early.
                sp = SoftPkg.Deserialize(osdPath);
            }
            catch (Exception ex)
            {
                string text = string.Format(Messages.GetText("OSD_FIL_CORUPTED"), Path.GetFileName(osdPath));
                Log.Error(text);
                e.Cancel = true;
                loadOsdBgWorker.Dispose();
                BgWorkers.Instance.LoadOsdBgwRunning = false;
                return;
            }
            // The deserialized package records the icon folder, and its current and old file names
            // both start as the OSD file name.
            sp.IconsFolder = iconFolder;
            BindingHelper.Instance.IconExtractedPath = iconFolder;
            sp.FileName = osdFilename;
            sp.OldFilename = osdFilename;
            e.Result = sp;

            // A global cancel request marks the run as cancelled even after a successful load.
            if (BgWorkers.Instance.TreadCancel)
            {
                e.Cancel = true;
            }
        }
        #endregion
    }
}
