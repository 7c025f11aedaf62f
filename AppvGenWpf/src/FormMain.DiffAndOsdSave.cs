/*
 * Converts the loaded package's virtual registry and file system into the diff-settings model, and
 * handles the end of the background package save and the background single-OSD save.
 * BuildDiffRegistry maps the top-level USER and MACHINE entities to hive roots and hands the
 * recursion to processSubKeys. parseFolderPath fills a sorted list with every ancestor directory.
 * findSubDirs then consumes that list, removing each path as it nests it and calling findFiles for
 * each level, which also writes APPROOT shortcuts to disk as .lnk files. SaveSingleOsdBgWorker
 * wires the OSD worker, whose DoWork and completion handlers share state flags through
 * BgWorkers.Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BusinessLayer.Common.Configurations;
using BusinessLayer.Common.Messaging;
using BusinessLayer.Snapshots;
using Tordadex.Sft;
using Tordadex.Sft.Utils;
using System.ComponentModel;
using Tordadex.Sft.Debug;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.WpfHelpers;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Security.Principal;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using System.Windows.Media;
using AppvGenWpf.Configurations;
using Tordadex.Sft.DiffSettings;
using Tordadex.Sft.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Linq;
using TAFactory.IconPack;
using AppvGenWpf.Threading;
using Application = System.Windows.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using log4net;
using Regex = System.Text.RegularExpressions.Regex;
using Image = System.Windows.Controls.Image;
using ComboBox = System.Windows.Controls.ComboBox;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using File = System.IO.File;
using Registry = Tordadex.Sft.DiffSettings.Registry;
using RegKey = Tordadex.Sft.DiffSettings.RegKey;
using RegValue = Tordadex.Sft.DiffSettings.RegValue;
using ZetaLongPaths;
using System.Linq.Expressions;


namespace AppvGenWpf
{
    public partial class FormMain
    {
        /// <summary>
        /// Replaces diffFile.Registry with a new tree whose roots are hive keys. Only top-level
        /// entities named USER or MACHINE produce output, and any other short name is skipped. Both
        /// branches cast the entity to SftKeyEntity, so they assume those entities are keys.
        /// </summary>
        private void BuildDiffRegistry(DiffFile diffFile, List<SftRegisterEntity> registry)
        {
            diffFile.Registry = new Registry();
            diffFile.Registry.Keys = new List<RegKey>();
            foreach (var reg in registry)
            {
                string keyName = reg.ShortName;

                // Under USER, a child named %SFT_SID% becomes HKEY_CURRENT_USER, and that child's
                // own children are nested beneath it.
                if (reg.ShortName == "USER")
                {
                    var userKey = ((SftKeyEntity)reg).RegisterEntities.Find(r => r.ShortName == "%SFT_SID%");
                    if (userKey != null)
                    {
                        var hkeyCurrentUser = new RegKey { Si = 3, ID = "hkey_current_user", Include = 1, Keys = new List<RegKey>(), Path = "HKEY_CURRENT_USER", Values = new List<RegValue>() };
                        diffFile.Registry.Keys.Add(hkeyCurrentUser);
                        processSubKeys(hkeyCurrentUser, ((SftKeyEntity)userKey).RegisterEntities);
                    }

                    // HKEY_USERS is added when USER has no %SFT_SID% child, or when it has other
                    // children besides it. For example, USER holding %SFT_SID% and one other key
                    // gives both roots, with only that other key under HKEY_USERS.
                    if ((userKey == null) || (userKey != null && ((SftKeyEntity)reg).RegisterEntities.Count > 1))
                    {
                        var hkeyUser = new RegKey { Si = 3, ID = "hkey_users", Include = 1, Keys = new List<RegKey>(), Path = "HKEY_USERS", Values = new List<RegValue>() };
                        diffFile.Registry.Keys.Add(hkeyUser);
                        // The filter keeps %SFT_SID% out of HKEY_USERS, since its content was
                        // already placed under HKEY_CURRENT_USER.
                        processSubKeys(hkeyUser, ((SftKeyEntity)reg).RegisterEntities.Where(r => r.ShortName != "%SFT_SID%"));
                    }
                }
                else if (reg.ShortName == "MACHINE")
                {
                    // MACHINE is renamed to HKEY_LOCAL_MACHINE, and its ID is the lowercase name,
                    // like every other key ID built here.
                    keyName = "HKEY_LOCAL_MACHINE";
                    var hkeyLocalMachine = new RegKey { Si = 3, ID = keyName.ToLower(), Include = 1, Keys = new List<RegKey>(), Path = keyName, Values = new List<RegValue>() };
                    diffFile.Registry.Keys.Add(hkeyLocalMachine);
                    processSubKeys(hkeyLocalMachine, ((SftKeyEntity)reg).RegisterEntities);
                }
            }
        }

        /// <summary>
        /// Mirrors the entity tree into container depth-first. Key entities become child RegKeys
        /// and are fully recursed before the next sibling. Every other entity is cast to
        /// SftValueEntity and added to container.Values. Key and value names are passed through
        /// SpecialFolders.GetStandardFolderName.
        /// </summary>
        private void processSubKeys(RegKey container, IEnumerable<SftRegisterEntity> source)
        {
            foreach (var key in source)
            {
                if (key is SftKeyEntity)
                {
                    var subKeyName = SpecialFolders.GetStandardFolderName(key.ShortName);
                    var subKey = new RegKey { Si = 3, ID = subKeyName.ToLower(), Include = 1, Keys = new List<RegKey>(), Path = subKeyName, Values = new List<RegValue>() };
                    container.Keys.Add(subKey);
                    processSubKeys(subKey, ((SftKeyEntity)key).RegisterEntities);
                }
                else
                {
                    // A value named "(default)", in any letter case, is mapped to an empty name
                    // before standardising.
                    var valueName = SpecialFolders.GetStandardFolderName(key.Name.ToLower() == "(default)" ? "" : key.Name);

                    // ID is empty when the standardised name is "@", and otherwise is the
                    // lowercase name. Type is the entity's value kind cast to a byte.
                    RegValue regValue = new RegValue { Name = valueName, ID = valueName == "@" ? string.Empty : valueName.ToLower(), Include = 1, Type = (byte)((SftValueEntity)key).ValueType, Si = 3 };
                    // A null Value becomes a null string. Such values, and empty ones, are still
                    // added below, but with no Value and no Encoded flag.
                    var val = ((SftValueEntity)key).Value == null ? null : ((SftValueEntity)key).Value.ToString();

                    if (!string.IsNullOrEmpty(val))
                    {
                        // For string kinds, text that matches encRegExp or invalidRegexChars is
                        // stored as Base64 of its standardised UTF-8 bytes with Encoded set to 1.
                        // For example, "ab" is stored as "YWI=". Other text is stored standardised
                        // but plain.
                        if ((regValue.Type == (int)Microsoft.Win32.RegistryValueKind.ExpandString || regValue.Type == (int)RegistryValueKind.MultiString || regValue.Type == (int)RegistryValueKind.String))
                        {
                            if (encRegExp.IsMatch(val) || invalidRegexChars.IsMatch(val))
                            {
                                regValue.Encoded = 1;
                                regValue.Value = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(SpecialFolders.GetStandardFolderName(val)));
                            }
                            else
                            {
                                regValue.Value = SpecialFolders.GetStandardFolderName(val);
                            }
                        }
                        else if (regValue.Type == (int)Microsoft.Win32.RegistryValueKind.Binary)
                        {
                            // Binary values follow the same encode-or-plain rule, applied to the
                            // ToString text of the value.
                            if (encRegExp.IsMatch(val) || invalidRegexChars.IsMatch(val))
                            {
                                regValue.Encoded = 1;
                                var decRow = regEx.Replace(val, @"[\$&]");
                                regValue.Value = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(SpecialFolders.GetStandardFolderName(val)));
                            }
                            else
                            {
                                regValue.Value = SpecialFolders.GetStandardFolderName(val);
                            }
                        }
                        else if (regValue.Type == (int)Microsoft.Win32.RegistryValueKind.QWord)
                        {
                            val = null;
                            // A QWord value is treated as a byte array and written as uppercase
                            // hex without separators. For example, bytes 0x01, 0x0A give "010A".
                            val = BitConverter.ToString(((SftValueEntity)key).Value as byte[]).Replace("-", string.Empty);
                            regValue.Value = val;
                        }
                        else
                        {
                            // Any remaining kind, such as DWord, keeps its ToString text
                            // unchanged.
                            regValue.Value = val;
                        }
                    }

                    container.Values.Add(regValue);
                }
            }
        }

        /// <summary>
        /// Adds parentDir and each of its ancestors to dirList with an empty value, skipping paths
        /// already present. Each step cuts the path at its last backslash. For example, "C:\A\B"
        /// adds "C:\A\B", then "C:\A", then "C:". The loop stops when no backslash remains after
        /// position 0.
        /// </summary>
        private void parseFolderPath(SortedList<string, string> dirList, string parentDir)
        {
            do
            {
                var index = dirList.Keys.ToList().FindIndex(dir => dir == parentDir);
                if (index < 0) { dirList.Add(parentDir, String.Empty); }
                var i = parentDir.LastIndexOf("\\");
                if (i > 0)
                {
                    // Trailing backslashes are trimmed so that a doubled separator does not
                    // produce a key ending in "\".
                    parentDir = parentDir.Substring(0, i).TrimEnd("\\".ToCharArray());
                }
                else { parentDir = null; }
            } while (parentDir != null);
        }

        /// <summary>
        /// Builds the Dir tree under container from the haystack paths that start with sPath plus
        /// "\". It first collects the files of sPath itself, then creates a Dir per matching path,
        /// storing that path relative to sPath, and recurses into it. The candidate list is
        /// captured before the loop and includes deeper descendants. Those are removed by the
        /// recursion and then skipped here. For example, with "R\A" and "R\A\B", the path "R\A"
        /// becomes Dir "A" and "B" is nested inside it by the recursive call.
        /// </summary>
        private void findSubDirs(string sPath, Dir container, SortedList<string, string> haystack, string outputFolder, string pkgName)
        {
            findFiles(sPath, container.Files, outputFolder, pkgName);
            var subDirs = haystack.Keys.ToList().FindAll(s => s.StartsWith(string.Format("{0}\\", sPath), StringComparison.CurrentCultureIgnoreCase));
            foreach (var dir in subDirs)
            {
                if (!haystack.ContainsKey(dir)) continue;
                var subDir = new Dir
                {
                    Dirs = new List<Dir>(),
                    Files = new List<Tordadex.Sft.DiffSettings.File>(),
                    ID = dir.Replace(string.Format(@"{0}\", sPath), string.Empty).ToLower(),
                    Include = 1,
                    IsExpanded = haystack.Keys.ToList().FindIndex(d => d.StartsWith(String.Format("{0}\\", dir), StringComparison.CurrentCultureIgnoreCase)) < 0 ? 0 : 1,
                    Path = dir.Replace(string.Format(@"{0}\", sPath), string.Empty),
                    Si = ((int)(Tordadex.Sft.EntitiesContainer.Entities.FileSystem).ScAttributes | 0x20) == 0x20 ? 2 : 3
                };
                // Cp is copied only when the haystack entry carries a non-empty value. Entries
                // added by parseFolderPath carry empty values.
                var cp = haystack.IndexOfKey(dir);
                if (cp > 0 && !string.IsNullOrEmpty(haystack.Values[cp]))
                {
                    subDir.Cp = haystack.Values[cp];
                }

                container.Dirs.Add(subDir);

                // The path is removed before recursing so that no later iteration, at this level
                // or deeper, nests the same directory again.
                haystack.Remove(dir);
                findSubDirs(string.Format(@"{0}\{1}", sPath, subDir.Path), subDir, haystack, outputFolder, pkgName);
            }
        }

        /// <summary>
        /// Appends to container a .lnk entry for each shortcut in appvShortcuts whose Location
        /// starts with APPROOT, then an entry for each file entity whose parent's full name equals
        /// sPath. The shortcut filter does not depend on sPath, so every call handles the same
        /// shortcuts and places them under the current sPath.
        /// </summary>
        private void findFiles(string sPath, List<Tordadex.Sft.DiffSettings.File> container, string outputFolder, string pkgName)
        {
            var files = EntitiesContainer.GetAllSubFiles(EntitiesContainer.Entities.FileSystem);
            var dirFiles = files.FindAll(file => file.Parent.FullName == sPath);
            var shortcuts = appvShortcuts.FindAll(shortcut => shortcut.Location.StartsWith("APPROOT", StringComparison.CurrentCultureIgnoreCase));
            if (shortcuts.Count > 0)
            {
                foreach (var shortcut in shortcuts)
                {
                    var file_args = string.Empty;
                    var file_wd = string.Empty;
                    var file_name = string.Empty;
                    var file_target = string.Empty;
                    // Arguments, working directory, display name and target come from an OSD whose
                    // MgmtShortcutList has the same Location and FileName. The break leaves only
                    // the inner loop, so a later matching OSD overwrites an earlier one. Without
                    // any match, file_name stays empty.
                    foreach (var s in EntitiesContainer.OsdFiles)
                    {
                        foreach (var scout in s.MgmtShortcutList)
                        {
                            if (scout.Location == shortcut.Location && scout.FileName == shortcut.FileName)
                            {
                                file_args = s.Implementation.CodeBase.Parameters;
                                file_wd = s.Implementation.WorkingDir != null ? SpecialFolders.GetStandardFolderName(s.Implementation.WorkingDir) : string.Empty;
                                file_name = scout.Display + ".lnk";
                                file_target = s.Implementation.CodeBase.FileName;
                                break;
                            }
                        }
                    }
                    var iconFolder = SpecialFolders.GetSpecialFolderPath(string.Format(@"{0}\{1}", sPath, file_name));
                    var iFolder = new StringBuilder();
                    // A path that starts with a %TOKEN% is rebuilt under
                    // [ExtractPath\]AssetFolder\VFS\. The text after the first % is split on %,
                    // the first two pieces are appended directly, and later pieces get a % prefix.
                    // For example, "%TOKEN%\dir\a.lnk" becomes "...\VFS\TOKEN\dir\a.lnk".
                    if (iconFolder.StartsWith("%"))
                    {
                        var splitString = iconFolder.Substring(1).Split("%".ToCharArray());
                        iFolder.Append((!string.IsNullOrEmpty(ExtractPath) ? ExtractPath + "\\" : string.Empty) + SpecialFolders.AssetFolder + "\\VFS\\");
                        for (int i = 0; i < splitString.Length; i++)
                        {
                            if (i > 1)
                            {
                                iFolder.AppendFormat("%{0}", splitString[i]);
                            }
                            else
                            {
                                iFolder.Append(splitString[i]);
                            }
                        }
                    }
                    else
                    {
                        iFolder.Append(iconFolder);
                    }
                    // The parent directory is created if it is missing. A failure is only logged,
                    // and processing continues.
                    var dir = Directory.GetParent(iFolder.ToString()).ToString();
                    if (!Directory.Exists(dir))
                    {
                        try
                        {
                            Directory.CreateDirectory(dir);
                        }
                        catch (Exception exc)
                        {
                            Log.Error(string.Format(Messages.GetText("DIR_DOE_NOT_EXI_AND_CAN_BE_CRE"), iFolder));
                        }
                    }
                    // Any existing file at the target is deleted so that the shortcut is written
                    // fresh. A failed delete is only logged.
                    if (File.Exists(iFolder.ToString()))
                    {
                        try
                        {
                            File.Delete(iFolder.ToString());
                        }
                        catch (Exception exc)
                        {
                            Log.Error(string.Format(Messages.GetText("LNK_FIL_CAN_BE_CRE"), iFolder));
                        }
                    }
                    var fileExtension = Path.GetExtension(iFolder.ToString());
                    if (fileExtension != null && fileExtension.Equals(".lnk", StringComparison.CurrentCultureIgnoreCase))
                    {
                        var wsShell = new IWshRuntimeLibrary.WshShellClass();
                        var sc = (IWshRuntimeLibrary.IWshShortcut)wsShell.CreateShortcut(iFolder.ToString());
                        if (!string.IsNullOrEmpty(file_wd)) sc.WorkingDirectory = file_wd;
                        // IconLocation has forward slashes turned into backslashes.
                        // %SFT_MIME_SOURCE% is replaced by the folder of the opened file when
                        // sftLoaded is set, and otherwise by the output folder text read through
                        // the invoke helper.
                        sc.IconLocation = shortcut.@Icon.Replace(@"/", "\\").Replace(@"%SFT_MIME_SOURCE%", sftLoaded ? Directory.GetParent(openFileDialog.FileName).FullName : Tordadex.Sft.TextBoxInvoke.TextBoxInvoke.GetTextBoxText.Invoke(outputFolderTB));
                        if (!string.IsNullOrEmpty(file_name))
                        {
                            sc.TargetPath = SpecialFolders.GetStandartFolderPath(file_target);
                        }
                        sc.Save();

                        // Arguments are split on single spaces and numbered from 1. A token that
                        // both starts and ends with a quote gets Quotes set to 1 and loses the
                        // quotes. For example, -a "x" gives (1, -a, 0) and (2, x, 1). A quoted
                        // argument that contains spaces ends up as several tokens.
                        var file_arglist = new List<Tordadex.Sft.DiffSettings.Argument>();
                        if (!string.IsNullOrEmpty(file_args))
                        {
                            var args = 1;
                            foreach (var file_arg in file_args.Split(" ".ToCharArray()))
                            {
                                file_arglist.Add(new Tordadex.Sft.DiffSettings.Argument()
                                {
                                    Pos = args++,
                                    Quotes = (byte?)(file_arg.StartsWith("\"") && file_arg.EndsWith("\"") ? 1 : 0),
                                    Value = file_arg.Trim("\"".ToCharArray())
                                });
                            }
                        }

                        // The file is read after Save, so its size and timestamp describe the .lnk
                        // as written.
                        var fl = new FileInfo(sc.FullName);
                        // IconPath follows the "<package> Icons" folder naming that
                        // saveSingleOSDIcons also uses, joined with the file name of the icon
                        // location.
                        var _shortcut = new Tordadex.Sft.DiffSettings.Shortcut
                        {
                            IconPath = string.Format(@"{0}\{1} Icons\{2}", outputFolder, pkgName, Path.GetFileName(sc.IconLocation)),
                            Target = sc.TargetPath,
                        };
                        if (!string.IsNullOrEmpty(file_wd))
                        {
                            _shortcut.WorkDir = file_wd;
                        }
                        if (file_arglist.Count > 0)
                        {
                            _shortcut.ArgList = file_arglist;
                        }

                        // The md stamp runs from seconds to year, in the ssmmHHddMMyyyy format.
                        var _file = new Tordadex.Sft.DiffSettings.File
                        {
                            ID = Path.GetFileName(sc.FullName).ToLower(),
                            Include = 1,
                            md = fl.LastWriteTime.ToString("ssmmHHddMMyyyy"),
                            Name = Path.GetFileName(sc.FullName),
                            Si = 2,
                            Size = fl.Length,
                            Type = "lnk",
                            shortcut = _shortcut,
                            Cp = sc.FullName
                        };
                        container.Add(_file);
                    }
                }
            }
            foreach (var file in dirFiles)
            {
                // Files whose lowercase name already appears as an ID, such as a generated
                // shortcut, are not added a second time. Existing .lnk files are skipped entirely.
                if (container.FindIndex(dFile => dFile.ID == file.Name.ToLower()) < 0)
                {
                    if (Path.GetExtension(file.Name).ToUpper() == ".LNK")
                    {
                        continue;
                    }
                    var fl = new FileInfo(file.FullName);
                    var _file = new Tordadex.Sft.DiffSettings.File
                    {
                        ID = file.Name.ToLower(),
                        Include = 1,
                        md = fl.LastWriteTime.ToString("ssmmHHddMMyyyy"),
                        Name = file.Name,
                        Si = ((int)(file).ScAttributes | 0x20) == 0x20 ? 2 : 3,
                        Size = file.Size,
                        Cp = file.FullName
                    };
                    container.Add(_file);
                }
            }
        }

        /// <summary>
        /// Logs the outcome of the package save and updates statistics only on success, then
        /// disposes the worker. In testing mode the window closes. Otherwise the output folder is
        /// opened in the shell, unless a new-package command is pending.
        /// </summary>
        private void SavePkgBgW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.Error(e.Error.Message);
            }
            else if (e.Cancelled)
            {
                Log.Info(Messages.GetText("SAV_THR_STO"));
            }
            else
            {
                updateStatistics(saveSftFileDlg.FileName);
            }
            savePackageBgWorker.Dispose();
            // The expected package path is built from the output folder text and SftName plus
            // ".sft".
            var packageFilePath = outputFolderTB.Text + "\\" + BindingHelper.Instance.SftName + ".sft";
            if (AppvGenWpf.Configurations.CommandLineArguments.TestingMode)
            {
                Close();
            }
            else
            {
                if (!newPackageFormCommandSelected)
                {
                    Process.Start(outputFolderTB.Text);
                }
            }

            // When that file exists and auto-save mode is off, the solution is cleared and
            // reloaded from the saved package. Otherwise a success message is logged and
            // SavePkgBgwRunning is reset.
            if (File.Exists(packageFilePath) && !AutoSaveMode)
            {
                ClearSolution();
                LoadSft(packageFilePath, true);
            }
            else
            {
                BindingHelper.Instance.AddLog(new CommonLog(DebugInfoType.Info, Messages.GetText("PAC_SUC_SAV_TO") + outputFolderTB.Text + Messages.GetText("THA_YOU_FOR_USI_APP_GEN_HAV_A_NIC_DAY")));
                BgWorkers.Instance.SavePkgBgwRunning = false;
            }
            IsSaved = true;
            if (AutoSaveMode)
            {
                Close();
            }

            // For a pending new-package command, the flag is cleared first, then the progress
            // window is closed and TreadCancel is set before the new-file handler runs.
            if (newPackageFormCommandSelected)
            {
                newPackageFormCommandSelected = false;
                BgWorkers.wnd.Close();
                BgWorkers.Instance.TreadCancel = true;

                newFileMenuItem_Click(null, null);
            }

            // The current package name is recorded as OldPackageName once the save has completed.
            BindingHelper.Instance.OldPackageName = BindingHelper.Instance.PackageName;
        }

        /// <summary>
        /// Creates a new worker on each call. It supports cancellation but reports no progress. It
        /// must be started with a SoftPkg argument, which SaveOsdBgW_DoWork casts without a check.
        /// </summary>
        public void SaveSingleOsdBgWorker()
        {
            saveSingleOsdBgWorker = new BackgroundWorker();
            saveSingleOsdBgWorker.DoWork += SaveOsdBgW_DoWork;
            saveSingleOsdBgWorker.RunWorkerCompleted += SaveOsdBgW_RunWorkerCompleted;
            saveSingleOsdBgWorker.WorkerReportsProgress = false;
            saveSingleOsdBgWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Runs on the worker thread. The script-cleaned copy returned by
        /// OsdGenerator.ScriptsCleanup is the object whose icons are copied and which is
        /// serialized.
        /// </summary>
        private void SaveOsdBgW_DoWork(object sender, DoWorkEventArgs e)
        {
            BgWorkers.Instance.SaveOsdBgwRunning = true;
            string osdName = ((SoftPkg)e.Argument).Name;
            Log.Info(String.Format(Messages.GetText("SER"), osdName));
            BackgroundWorker worker = sender as BackgroundWorker;
            var oSd = (SoftPkg)e.Argument;
            var newSoftPkg = OsdGenerator.ScriptsCleanup(oSd);
            saveSingleOSDIcons(iconsArray, newSoftPkg);
            var oldOsdName = Path.GetFileNameWithoutExtension(openFileDialog.FileName);
            // When the OSD has been renamed, the previously opened file is deleted. A failed
            // delete is only logged, and the save continues.
            if (!string.IsNullOrEmpty(oldOsdName) && !oldOsdName.Equals(osdName))
            {
                try
                {
                    File.Delete(openFileDialog.FileName);
                }
                catch (Exception te)
                {
                    Log.Error(te.Message);
                }
            }
            // ".sft" is appended to HRefPckName when missing, compared without regard to case. For
            // example, "App" becomes "App.sft". This change is made on the object passed in.
            if (oSd.Implementation.CodeBase.HRefPckName != null && !oSd.Implementation.CodeBase.HRefPckName.EndsWith(".sft", StringComparison.CurrentCultureIgnoreCase))
            {
                oSd.Implementation.CodeBase.HRefPckName = string.Format("{0}{1}", oSd.Implementation.CodeBase.HRefPckName, ".sft");
            }
            // The .osd is written to the directory of the opened file under the current OSD name.
            newSoftPkg.Serialize(string.Format(@"{0}\{1}.osd", Directory.GetParent(openFileDialog.FileName), osdName));
            // Cancellation is reported only after serialization has finished, and it is taken from
            // the shared TreadCancel flag rather than from the worker itself.
            if (BgWorkers.Instance.TreadCancel)
            {
                e.Cancel = true;
            }

        }

        /// <summary>
        /// Copies icon files into "&lt;IconsFolder&gt;\&lt;package name&gt; Icons", creating that
        /// folder if needed. An entry is skipped when its source path is empty or missing, or
        /// equals destPath or the computed destination.
        /// </summary>
        private void saveSingleOSDIcons(List<LnkIcons> arr, SoftPkg osd)
        {
            var sFolder = Path.Combine(osd.IconsFolder, osd.Package.Name) + " Icons";
            if (!Directory.Exists(sFolder))
            {
                Directory.CreateDirectory(sFolder);
            }
            foreach (var tool in arr)
            {
                var destFileName = Path.Combine(sFolder, Path.GetFileName(tool.sourcePath ?? string.Empty));
                if (!string.IsNullOrEmpty(tool.sourcePath))
                {
                    if (File.Exists(tool.sourcePath) && tool.sourcePath != tool.destPath && tool.sourcePath != destFileName)
                    {
                        // A read-only flag on an existing destination file is cleared so that the
                        // overwriting copy can succeed.
                        if (File.Exists(destFileName))
                        {
                            var file = new System.IO.FileInfo(destFileName);
                            if ((file.Attributes & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly)
                            {
                                file.Attributes -= System.IO.FileAttributes.ReadOnly;
                            }
                        }

                        var version = osd.Version;
                        if (!version.Equals(OSDtemplate.DefaultPackageVersion))
                        {
                            // A non-default version is inserted before the extension, so "app.ico"
                            // with version 2.0 becomes "app 2.0.ico".
                            destFileName = destFileName.Insert(destFileName.Length - Path.GetExtension(destFileName).Length, String.Format(" {0}", version));
                            File.Copy(tool.sourcePath, destFileName, true);
                        }
                        else
                        {
                            File.Copy(tool.sourcePath, destFileName, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs the OSD save outcome, disposes the worker and resets SaveOsdBgwRunning, then
        /// handles a pending new-package command the same way the package-save completion handler
        /// does.
        /// </summary>
        private void SaveOsdBgW_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.Error(e.Error.Message);
            }
            else if (e.Cancelled)
            {
                Log.Info(Messages.GetText("SAV_THR_STO"));
            }
            else
            {
                Log.Info(Messages.GetText("OSD_SAV_SUC"));
            }
            saveSingleOsdBgWorker.Dispose();
            BgWorkers.Instance.SaveOsdBgwRunning = false;
            IsSaved = true;
            if (newPackageFormCommandSelected)
            {
                newPackageFormCommandSelected = false;
                BgWorkers.wnd.Close();
                BgWorkers.Instance.TreadCancel = true;
                newFileMenuItem_Click(null, null);
            }
        }
        #region VirtualRegistryImport
        /// <summary>
        /// Refreshes the registry root and binds the tree view to a one-item collection holding it,
        /// then enables the override checkbox.
        /// </summary>
        public void DisplayVirtualRegistry()
        {
            EntitiesContainer.Entities.Register.Refresh();
            treeViewRegistry.ItemsSource = new ObservableCollection<SftKeyEntity> { EntitiesContainer.Entities.Register };
            checkBoxRegistryOverride.IsEnabled = true;
        }

        /// <summary>
        /// Marks every descendant key as Overriden, depth-first. The foreach casts each element of
        /// Keys to SftKeyEntity.
        /// </summary>
        private void registryVirtualizeSubKeys(SftKeyEntity keyEntity)
        {
            foreach (SftKeyEntity key in keyEntity.Keys)
            {
                key.Overriden = true;
                if (key.Keys != null) registryVirtualizeSubKeys(key);
            }
        }

        /// <summary>
        /// Requires a loaded package. After a file is chosen, it sets the progress title, prepares
        /// the import grid and starts registryImportBG with this form as its argument. The registry
        /// root is locked only while the import is being started.
        /// </summary>
        private void ContextMenuVirtualRegistryImport_Click(object sender, RoutedEventArgs e)
        {
            if (EntitiesContainer.Entities == null)
            {
                MessageBox.Show(Messages.GetText("PLE_OPE_PAC_FIR"), Messages.GetText("ERR"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (openVirtualRegistryImportFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                lock (EntitiesContainer.Entities.Register)
                {
                    BgWorkers.Instance.InProgressTitle = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("InProgressWindowAddTitleRegImport");
                    RegistryImportLoadDG();
                    registryImportBG.RunWorkerAsync(this);
                }
            }
            // IsSaved is cleared even when the file dialog was cancelled.
            IsSaved = false;
        }


        #endregion
    }

}
