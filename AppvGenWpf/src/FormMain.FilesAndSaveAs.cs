/*
 * Handles type-ahead search in the package's folder tree and file grid, deleting, exporting and
 * renaming files, the find dialog callback, the Save As flow and the start-up of the main window.
 * Keystrokes build up in the shared buffer. The folder search keeps a list of folders that match a
 * one-letter prefix and marks each one used, so repeated presses move through them in turn. Save
 * As either saves a lone OSD file on a background worker or sets SaveNewInstance and hands a
 * package save to the Save handler. The constructor creates the controls before commonInit, which
 * writes to them.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using AppvGenWpf.AdditionalForms;
using AppvGenWpf.Configurations;
using AppvGenWpf.Licensing;
using AppvGenWpf.Messaging;
using AppvGenWpf.Threading;
using BusinessLayer.Common.Messaging;
using Tordadex.Sft;
using Tordadex.Sft.CheckBoxInvoke;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.TextBoxInvoke;
using Tordadex.Sft.Utils;
using Tordadex.Sft.WpfHelpers;
using ZetaLongPaths;
using Stream = System.IO.Stream;
using TAFactory.IconPack;
using System.ServiceProcess;
using System.Windows.Markup;
using System.Windows.Shapes;

namespace AppvGenWpf
{
    public partial class FormMain : Window
    {

        #region KeyDown

        bool isImportFolder = false;
        bool canExtrFiles = true;

        /// <summary>
        /// One folder that matches the current one-letter prefix. It is keyed only by its own name
        /// and its parent's name, so two folders with the same name under parents with the same
        /// name count as the same entry. isUsed marks it as already visited in the current cycle.
        /// </summary>
        public class Nodes
        {
            public string name;
            public string parent;
            public bool isUsed;
        }

        /// <summary>
        /// The folders that match the prefix stored in tempChar. Each visited entry is moved to the
        /// end, so the unused ones stay ahead of it.
        /// </summary>
        List<Nodes> nodes = new List<Nodes>();
        bool isShift = false;
        /// <summary>
        /// The prefix the nodes list was built for. While it is non-empty, setNodes does not
        /// rebuild the list.
        /// </summary>
        private string tempChar = "";
        /// <summary>
        /// The first folder chosen by the tree search, or the folder last clicked with the mouse.
        /// It is only set by findNode while it is still null.
        /// </summary>
        private SftDirEntity tempNodeDir = null;
        private SftKeyEntity tempNodeReg = null;

        /// <summary>
        /// Rebuilds the candidate list from the current buffer, but only when no prefix has been
        /// recorded yet. The flag chooses between the folder tree and the registry walk.
        /// </summary>
        void setNodes(bool isFilesSndDirs)
        {
            if (tempChar.Equals(""))
            {
                nodes.Clear();
                if (isFilesSndDirs)
                    findAllNodesForOneKey(null, buffer.buffer);
                else
                    findAllNodesForOneKeyReg(null, buffer.buffer);

                tempChar = buffer.buffer;
            }
        }

        /// <summary>
        /// Depth-first search of the expanded folders for a name that starts with the buffer,
        /// ignoring case. The children are sorted by name in place first, so the tree order also
        /// changes. With a one-character buffer, a folder is selected only if check still holds an
        /// unused entry for it, which lets repeated presses of one letter move on to the next
        /// match. With a longer buffer, the first prefix match wins.
        /// </summary>
        private bool findNode(SftDirEntity node, Buffer buffer)
        {
            // buffer.find is left set by an earlier match, and it stops every level of the
            // recursion at once.
            if (buffer.find) return true;
            bool retb = false;
            node.FileSystemEntity.Sort((a, b) => a.Name.CompareTo(b.Name));
            foreach (SftFileSystemEntity tnode in node.FileSystemEntity)
            {
                SftDirEntity dns = tnode as SftDirEntity;
                // Files are skipped, so only folders can be reached by typing in the tree.
                if (tnode.IsDirectory == false) continue;

                if (tnode.Name.ToUpper().StartsWith(buffer.buffer.ToUpper()))
                {
                    bool isOk = check(tnode.Name, ((SftFileSystemEntity)tnode.Parent).Name);
                    if (isOk)
                    {
                        buffer.find = true;
                        dns.IsSelected = true;
                        setFocus();
                        if (tempNodeDir == null) tempNodeDir = dns;

                        return buffer.find;
                    }
                    else if (buffer.buffer.Length > 1)
                    {
                        buffer.find = true;
                        dns.IsSelected = true;
                        setFocus();
                        if (tempNodeDir == null) tempNodeDir = dns;

                        return buffer.find;
                    }
                }
                // Only expanded folders are searched. Collapsed ones keep their matches hidden
                // until the user opens them.
                if (dns.IsExpanded)
                    retb = findNode(dns, buffer);
                if (retb)
                {
                    break;
                }
            }
            return retb;
        }

        /// <summary>
        /// Moves keyboard focus to the container of the selected tree item so that later keys go to
        /// it. When the container has not been generated, nothing is focused.
        /// </summary>
        private void setFocus()
        {
            TreeViewItem item = treeViewFiles.ItemContainerGenerator.ContainerFromItem(treeViewFiles.Items[0]) as TreeViewItem;
            TreeViewItem newItem = FindTreeViewItem(item, treeViewFiles.SelectedItem as SftFileSystemEntity);
            if (newItem != null)
                newItem.Focus();
        }

        /// <summary>
        /// Finds the first unused entry with the same folder and parent names, marks it used and
        /// moves it to the end of the list. It returns false when the buffer holds more than one
        /// character or when every matching entry is used.
        /// </summary>
        private bool check(string p, string p_2)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                // Cycling applies only to single-letter presses. Longer prefixes fall through to
                // the plain first-match branch in findNode.
                if (buffer.buffer.Length > 1)
                {
                    break;
                }
                if (nodes[i].name.Equals(p) && nodes[i].parent.Equals(p_2) && nodes[i].isUsed == false)
                {
                    var node = nodes[i];
                    node.isUsed = true;
                    nodes.Remove(nodes[i]);
                    nodes.Add(node);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Collects every folder in the expanded part of the tree whose name starts with c,
        /// ignoring case, together with its parent's name. A null node starts the walk from the
        /// root tree item. Children are visited in reverse order, and the walk recurses only into
        /// expanded folders.
        /// </summary>
        private void findAllNodesForOneKey(SftDirEntity node, string c)
        {

            if (node == null) node = (SftDirEntity)treeViewFiles.Items[0];
            foreach (var fse in Enumerable.Reverse(node.FileSystemEntity))
            {
                var dns = fse as SftDirEntity;
                if (fse.IsDirectory == false) continue;
                if (fse.Name.ToUpper().StartsWith(c.ToUpper()))
                {
                    nodes.Add(new Nodes() { name = fse.Name, parent = ((SftFileSystemEntity)fse.Parent).Name, isUsed = false });
                }
                if (dns.IsExpanded)
                    findAllNodesForOneKey(dns, c);
            }
        }

        /// <summary>
        /// Looks for the container of item, starting under treeViewItem. It descends only through
        /// containers that have already been generated, so items inside collapsed or virtualized
        /// branches give null.
        /// </summary>
        private TreeViewItem FindTreeViewItem(TreeViewItem treeViewItem, SftFileSystemEntity item)
        {
            if (treeViewItem == null) return null;

            TreeViewItem tvItem = treeViewItem.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
            if (tvItem != null) return tvItem;

            foreach (var i in treeViewItem.Items)
            {
                TreeViewItem tvi = treeViewItem.ItemContainerGenerator.ContainerFromItem(i) as TreeViewItem;
                if (tvi != null)
                {
                    tvItem = FindTreeViewItem(tvi, item);
                    if (tvItem != null) return tvItem;
                }
            }
            return null;
        }

        /// <summary>
        /// A mouse click makes the clicked folder the starting point and rebuilds the one-letter
        /// candidate list, so cycling starts again from the tree as it now stands.
        /// </summary>
        private void treeViewFiles_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            tempNodeDir = treeViewFiles.SelectedItem as SftDirEntity;
            recetNodes();
        }

        /// <summary>
        /// Rebuilds the candidates only when the buffer holds exactly one character, which is the
        /// only case where check cycles through them.
        /// </summary>
        private void recetNodes()
        {
            if (buffer.buffer != null && buffer.buffer.Length == 1)
            {
                nodes.Clear();
                findAllNodesForOneKey(null, buffer.buffer);
                tempChar = buffer.buffer;
            }
        }

        /// <summary>
        /// Deletes the files behind the selected grid cells from the selected folder. If the user
        /// earlier answered Yes with the remember option set, it deletes without asking. Otherwise
        /// only a confirmed dialog with a Yes answer deletes and stores the remember choice. The
        /// dialog is given the mount path of the first file's parent.
        /// </summary>
        private void ContextMenu_DeleteFile_Click(object sender, RoutedEventArgs e)
        {
            if (dataGridFiles.SelectedCells != null && dataGridFiles.SelectedCells.Count > 0 && treeViewFiles.SelectedItem != null)
            {
                List<SftFileEntity> files = new List<SftFileEntity>();
                foreach (var item in dataGridFiles.SelectedCells)
                {
                    files.Add(item.Item as SftFileEntity);
                }
                var item2 = (SftDirEntity)treeViewFiles.SelectedItem;

                String filesMessage = String.Format(Messages.GetText("DIAL_DEL_FIL"), files.Count);
                String caption = String.Format(Messages.GetText("DIAL_DEL"));
                deleteDialogBox = new DeleteDialogBox(caption, filesMessage, ((SftFileSystemEntity)files[0].Parent).SftMntPath, DeleteType.Files);
                deleteDialogBox.SetFilesToDeleteList(files);
                deleteDialogBox.Owner = this;
                deleteDialogBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                if (filesRememberAnswer == true)
                {
                    foreach (var file in files)
                    {
                        item2.RemoveFile(file);
                    }
                }
                else
                {
                    deleteDialogBox.ShowDialog();
                    if (deleteDialogBox.DialogResult == true)
                    {
                        DeleteAnswerType answer = deleteDialogBox.GetAnswerType();
                        if (answer == DeleteAnswerType.Yes)
                        {
                            filesRememberAnswer = deleteDialogBox.FilesRememberAnswer;
                            foreach (var file in files)
                            {
                                item2.RemoveFile(file);
                            }
                        }
                    }
                }
                // The package is marked unsaved whenever there was a selection, even if the dialog
                // was cancelled.
                IsSaved = false;
            }
        }

        /// <summary>
        /// Copies the selected entries of the selected folder into a folder the user picks. The
        /// open package file is parsed again so that stored content can be read by Id, and the
        /// package GUID and stream length are refreshed as this happens.
        /// </summary>
        private void ContextMenu_ExportFile_Click(object sender, RoutedEventArgs e)
        {
            if (treeViewFiles.SelectedItem != null)
            {
                SftDirEntity node = treeViewFiles.SelectedItem as SftDirEntity;

                // Deferred LINQ query over the folder's children. It is evaluated inside the loop
                // below, once the package has been parsed.
                IEnumerable<SftFileSystemEntity> nodes = from p in node.FileSystemEntity where p.IsSelected select p;

                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();

                if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    using (Stream stream = File.OpenRead(BindingHelper.Instance.OpenedFileName))
                    {
                        sftParser = new SftParser(stream);
                        SftLength = stream.Length;
                        Guid packageGuid;
                        sftParser.Process(out packageGuid);
                        BindingHelper.Instance.PackageGuid = packageGuid;

                        foreach (SftFileEntity item in nodes)
                        {
                            // Without a licence, exports stop once extractedFilesCount reaches the
                            // limit. The counter is a field and is never reset here, so it adds up
                            // across every export run.
                            if (!TordadexLicense.Details.IsLicensed &&
                            extractedFilesCount >= TordadexLicense.ExtractFilesLimit)
                            {
                                var licenseForm = new LicenseForm("Import Export Files");
                                licenseForm.Owner = this;
                                licenseForm.ShowDialog();
                                break;
                            }
                            // Entries with an empty Id have no stored content in the package. They
                            // are copied from their FullName on disk instead, replacing a file of
                            // the same name in the target.
                            if (item.Id != Guid.Empty)
                            {
                                sftParser.SaveFile(fbd.SelectedPath, item.Id);
                            }
                            else
                            {
                                File.Copy(item.FullName, fbd.SelectedPath + "\\" + item.Name, true);
                            }
                            extractedFilesCount++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While no name is being edited, Delete and F2 act as the context menu commands. Any key
        /// other than the four arrows then clears the selection and feeds the type-ahead search.
        /// </summary>
        private void dataGridFiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (!isEditing)
            {
                switch (e.Key)
                {
                    case Key.Delete:
                        ContextMenu_DeleteFile_Click(sender, null);
                        break;
                    case Key.F2:
                        ContextMenu_RenameFile_Click(sender, null);
                        break;
                }
                if (e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.Right && e.Key != Key.Left)
                {
                    dataGridFiles.UnselectAll();
                    searchFileName(e);
                }
            }
        }

        /// <summary>
        /// Adds the key's name to the search buffer. Digit keys are converted by getDigital first.
        /// If nothing matches the longer prefix, the search starts again from this key alone. For
        /// example, with buffer "RE" a press of A tries "REA"; if no file starts with "REA", the
        /// buffer becomes "A" and the grid is searched for "A".
        /// </summary>
        private void searchFileName(KeyEventArgs e)
        {
            string s = string.Empty;

            if (IsDigitalKey(e.Key.ToString()))
                s += getDigital(e.Key.ToString());
            else s += e.Key.ToString();

            buffer.buffer += s;
            bool flag = false;

            flag = findNode(buffer);

            if (flag == false)
            {
                buffer.buffer = s.ToString();
                findNode(buffer);
            }
        }

        /// <summary>
        /// Selects and scrolls to the first grid row whose file name starts with the buffer,
        /// ignoring case. It returns true at once while buffer.find is still set from an earlier
        /// match. The scan stops with false at the first item that is not a file entity.
        /// </summary>
        private bool findNode(Buffer buffer)
        {
            if (buffer.find) return true;

            bool flag = false;
            for (int i = 0; i < dataGridFiles.Items.Count; i++)
            {
                var item = dataGridFiles.Items[i] as SftFileEntity;

                if (item == null) return false;

                if (item.Name.ToUpper().StartsWith(buffer.buffer.ToUpper()))
                {
                    buffer.find = true;
                    dataGridFiles.SelectionUnit = DataGridSelectionUnit.FullRow;
                    dataGridFiles.SelectedItem = item;
                    // The layout is updated and the row scrolled into view before its container is
                    // requested, so the row exists when it is asked for. If the container is still
                    // null, the method returns false even though find has already been set.
                    dataGridFiles.UpdateLayout();
                    dataGridFiles.ScrollIntoView(item);
                    DataGridRow row = (DataGridRow)dataGridFiles.ItemContainerGenerator.ContainerFromIndex(i);
                    if (row == null) return false;
                    row.IsSelected = true;
                    row.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    return buffer.find;
                }
            }

            return flag;
        }
        #endregion

        #region others

        /// <summary>
        /// Return commits the folder name as typed. Escape restores OldName through the same
        /// EndEdit call.
        /// </summary>
        private void TextBoxFolders_KeyDown(object sender, KeyEventArgs e)
        {
            SftDirEntity dirNode = treeViewFiles.SelectedItem as SftDirEntity;
            switch (e.Key)
            {
                case Key.Return:
                    EndEdit(dirNode, dirNode.Name);
                    break;
                case Key.Escape:
                    EndEdit(dirNode, dirNode.OldName);
                    break;
            }
        }

        /// <summary>
        /// Strips the forbidden characters from a folder name as it is typed and warns once for
        /// each removed character. Setting Text raises this handler again, but by then nothing is
        /// left to strip. The binding fills the box of every folder the tree shows; that text is
        /// left alone, as only the focused box is typed in.
        /// </summary>
        private void TextBoxFolders_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (!textBox.IsKeyboardFocused)
            {
                return;
            }
            // Any of these eight characters is removed from a folder name as it is typed.
            char[] symbols = new char[] { '/', '&', '^', '*', '\\', '\'', '"', ':' };
            string newText="";
            var text = textBox.Text;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (symbols.Contains(c))
                    System.Windows.MessageBox.Show(string.Format(Messages.GetText("WRON_CHAR"), c), Messages.GetText("WARN"), MessageBoxButton.OK, MessageBoxImage.Warning);
                else
                    newText += c;
            }
            textBox.Text = newText;
            // Replacing Text moves the caret, so it is put back at the end to let typing go on.
            textBox.SelectionStart = textBox.Text.Length;
        }

        /// <summary>
        /// True while a file name is being edited with an empty name. The grid's Delete, F2 and
        /// search keys are ignored while it is set.
        /// </summary>
        bool isEditing = false;

        /// <summary>
        /// Commits or cancels the rename of the file in the first selected cell. Return with an
        /// empty name does not commit and leaves edit mode on. Escape always restores OldName and
        /// ends edit mode.
        /// </summary>
        private void TextBoxFiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (dataGridFiles.SelectedCells != null)
            {
                SftFileEntity fileNode = dataGridFiles.SelectedCells[0].Item as SftFileEntity;

                switch (e.Key)
                {
                    case Key.Return:
                        if (!fileNode.Name.Equals(string.Empty))
                        {
                            EndEdit(fileNode, fileNode.Name);
                            isEditing = false;
                        }
                        else isEditing = true;
                        break;
                    case Key.Escape:
                        EndEdit(fileNode, fileNode.OldName);
                        isEditing = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Ctrl+F opens the modeless find window, but only with the left Ctrl key held and a
        /// package or diff loaded. Each press opens a new window, which calls FindNextFiles.
        /// </summary>
        private void filesMainTab_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key == Key.F && sftOrDiffLoaded)
            {
                FindFiles findFiles = new FindFiles();
                findFiles.FindNext = new FindNextDeledate(FindNextFiles);
                findFiles.Owner = this;
                findFiles.ShowInTaskbar = false;
                findFiles.Show();
            }
        }

        /// <summary>
        /// Runs one find-next step for the find window. If nothing is selected in the tree, the
        /// root is selected first so that the search has a starting point. The match is expanded
        /// into view and selected in the grid only when the grid has no selection. It returns null
        /// when nothing more is found.
        /// </summary>
        private SftFileSystemEntity FindNextFiles(string Text, bool inFiles, bool inDirectories, bool matchWhole, bool matchCase)
        {
            filesMainTab.IsSelected = true;
            SftFileSystemEntity selectedEntity = (SftFileSystemEntity)treeViewFiles.SelectedItem;
            if (selectedEntity == null)
            {
                ((SftFileSystemEntity)EntitiesContainer.Entities.FileSystem).IsSelected = true;
            }

            SftFileSystemEntity foundEntity = null;
            dataGridFiles.SelectionUnit = DataGridSelectionUnit.FullRow;
            bool isFound = false;
            foundEntity = EntitiesContainer.Entities.FileSystem.FindNext(EntitiesContainer.Entities.FileSystem, ref isFound, Text, inFiles, inDirectories, matchCase, matchWhole);
            if (foundEntity == null)
                return null;

            foundEntity.Expand();
            if (dataGridFiles.SelectedItem == null)
                dataGridFiles.SelectedItem = foundEntity;
            treeViewFiles.BringIntoView();
            return foundEntity;
        }

        /// <summary>
        /// A right click selects and focuses the tree item under the pointer, so the context menu
        /// then acts on that folder and not on the previous selection.
        /// </summary>
        private void treeViewFiles_MouseRightButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                treeViewItem.IsSelected = true;
                treeViewItem.Focus();
            }
        }

        List<string> historyUserNames = new List<string>();
        List<string> historyPcNames = new List<string>();
        List<string> historyDomainNames = new List<string>();

        #endregion

        private List<LnkIcons> tmpIcons = new List<LnkIcons>();
        /// <summary>
        /// The four connection protocols, in this order. commonInit binds the link type combo box
        /// to ConnProperties.
        /// </summary>
        private List<ConnectProperty> connProperties = new List<ConnectProperty>()
        {
            new ConnectProperty("RTSP"),
            new ConnectProperty("RTSPS"),
            new ConnectProperty("HTTP"),
            new ConnectProperty("HTTPS")
        };

        /// <summary>
        /// When set, Save As skips its dialogs and builds the target name and folder itself.
        /// </summary>
        private bool AutoSaveMode
        {
            get { return autoSaveMode; }
            set { autoSaveMode = value; }
        }

        /// <summary>
        /// Setting false enables both Save and Save As. Setting true disables only Save and leaves
        /// Save As as it was.
        /// </summary>
        public bool IsSaved
        {
            get { return isSaved; }
            set
            {
                isSaved = value;
                if (!isSaved)
                {
                    saveMenuItem.IsEnabled = true;
                    saveAsFileMenuItem.IsEnabled = true;
                }
                else
                {
                    saveMenuItem.IsEnabled = false;
                }
            }
        }

        string startMenuOSDTextBoxOldValue = "";
        private Stopwatch _stopWatch = new Stopwatch();

        #region Menu

        private void openFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                OpenFile(openFileDialog.FileName);
            }
        }

        #region CPU usage

        /// <summary>
        /// True when either a package or a diff is loaded. Ctrl+F search depends on it.
        /// </summary>
        private bool sftOrDiffLoaded
        {
            get { return sftLoaded || diffLoaded; }
        }

        #endregion

        #region Save As

        /// <summary>
        /// Saves under a new name. When no package entities are loaded and exactly one OSD file is
        /// open, only that OSD is written. Otherwise the package is saved by calling the Save
        /// handler with SaveNewInstance set. A cancelled dialog returns early and leaves IsSaved
        /// unchanged. Otherwise IsSaved is set true as soon as the save is started, before the
        /// background worker finishes.
        /// </summary>
        private void saveAsFileMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (EntitiesContainer.Entities == null && EntitiesContainer.OsdFiles != null && EntitiesContainer.OsdFiles.Count == 1)
            {
                saveSftFileDlg.Filter = "OSD Files|*.osd";
                saveSftFileDlg.FileName = EntitiesContainer.OsdFiles[0].Name;
                if (!AutoSaveMode)
                {
                    if (saveSftFileDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                    if (EntitiesContainer.OsdFiles.Count == 0)
                    {
                        return;
                    }
                    BgWorkers.Instance.TreadCancel = false;
                    BgWorkers.Instance.InProgressTitle = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("InProgressWindowAddTitleOSDSave");

                    SaveSingleOsdBgWorker();

                    EntitiesContainer.OsdFiles[0].FileName = saveSftFileDlg.FileName;
                    // The OSD's display name follows the chosen file only when the file has an
                    // .osd extension, compared without regard to case.
                    if (!string.IsNullOrEmpty(EntitiesContainer.OsdFiles[0].FileName) && System.IO.Path.GetExtension(EntitiesContainer.OsdFiles[0].FileName).Equals(".osd", StringComparison.InvariantCultureIgnoreCase))
                    {
                        EntitiesContainer.OsdFiles[0].Name = System.IO.Path.GetFileNameWithoutExtension(EntitiesContainer.OsdFiles[0].FileName);
                    }
                    // The worker writes into the open file's folder and removes the open file when
                    // the name differs from it: the chosen file becomes the open one, so the worker
                    // writes it and leaves the file first opened.
                    openFileDialog.FileName = saveSftFileDlg.FileName;

                    saveSingleOsdBgWorker.RunWorkerAsync(EntitiesContainer.OsdFiles[0]);
                }
                else
                {
                    // In auto-save mode the OSD is serialized at once, on this thread, to the
                    // dialog's preset FileName, which is the OSD's Name.
                    var output = OsdGenerator.ScriptsCleanup(EntitiesContainer.OsdFiles[0]);
                    output.Serialize(saveSftFileDlg.FileName);
                }
            }
            else
            {
                saveSftFileDlg.Filter = "SFT Files|*.sft";
                if (!string.IsNullOrEmpty(BindingHelper.Instance.PackageName))
                {
                    saveSftFileDlg.FileName = BindingHelper.Instance.PackageName + ".sft";
                }
                if (!string.IsNullOrEmpty(outputFolderTB.Text))
                {
                    saveSftFileDlg.InitialDirectory = outputFolderTB.Text;
                }

                if (!AutoSaveMode)
                {
                    if (saveSftFileDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                    // The output folder becomes everything before the last backslash of the chosen
                    // path.
                    outputFolderTB.Text = saveSftFileDlg.FileName.Substring(0, saveSftFileDlg.FileName.LastIndexOf("\\"));
                    var sftName = System.IO.Path.GetFileNameWithoutExtension(saveSftFileDlg.FileName);
                    BindingHelper.Instance.SftName = sftName;
                    // When the chosen name differs from the package name, the package is renamed
                    // to match and the OSD icon paths are checked against the new name.
                    if (string.IsNullOrEmpty(BindingHelper.Instance.PackageName)
                        || !BindingHelper.Instance.PackageName.Equals(BindingHelper.Instance.SftName))
                    {
                        BindingHelper.Instance.PackageName = BindingHelper.Instance.SftName;
                        CheckOsdIconPathes();
                    }
                }
                else
                {
                    var sftName = System.IO.Path.GetFileNameWithoutExtension(BindingHelper.Instance.PackageName);
                    BindingHelper.Instance.SftName = sftName;
                    // In auto-save mode the output goes to a folder named after the package under
                    // the extract path. If that folder exists, the first free numbered suffix is
                    // used: if App and App_1 both exist, App_2 is chosen.
                    outputFolderTB.Text = GeneralConfig.PathToExtract + "\\" + sftName;
                    if (Directory.Exists(outputFolderTB.Text))
                    {
                        int i = 1;
                        string temp = string.Empty;
                        while (true)
                        {
                            temp = outputFolderTB.Text + "_" + i;
                            if (!Directory.Exists(temp))
                            {
                                outputFolderTB.Text = temp;
                                break;
                            }
                            i++;
                        }
                    }
                }
                BindingHelper.Instance.SaveNewInstance = true;
                // The Save handler writes the package to outputFolderTB and SftName as set above.
                saveMenuItem_Click(this, null);
            }
            IsSaved = true;
        }

        #endregion

        #endregion
        /// <summary>
        /// Resets the window's state for a new session. It hooks the cross-thread text and check
        /// box readers and the log scroll handler, takes the shared file dialogs from one
        /// DialogsContainer and applies configuration to the controls. It writes to menu items and
        /// other controls, so it must run after InitializeComponent.
        /// </summary>
        void commonInit()
        {
            sftSize = 0L;
            TextBoxInvoke.GetTextBoxText = GetTextBoxText;
            CheckBoxInvoke.GetCheckBoxChecked = GetCheckBoxChecked;
            // ScrollLog is subscribed through the class name, so each call adds one more handler.
            BindingHelper.ScrollLog += ScrollLogToEnd;
            BindingHelper.Instance.CancelEnabled = true;

            WinForms.DialogsContainer dialogs = new WinForms.DialogsContainer();

            openFileDialog = dialogs.openFileDialog;
            folderBrowserExtractPath = dialogs.folderBrowserExtractPath;
            saveSftFileDlg = dialogs.saveSftFileDlg;
            saveRegistryKeyDialog = dialogs.saveRegistryKeyFileDialog;
            folderBrowserAssetDir = dialogs.folderBrowserAssetDir;
            folderBrowserSftMnt = dialogs.folderBrowserSftMnt;
            outputFolderDlg = dialogs.outputFolderDlg;
            openFileDialog1 = dialogs.openFileDialog1;
            openVirtualRegistryImportFileDialog = dialogs.openVirtualRegistryImportFileDialog;
            openRuleFileDialog = dialogs.openRuleFileDialog;
            openTemplateFileDialog = dialogs.openTemlateFileDialog;
            openFileDialogAddFiles = dialogs.openFileDialogAddFiles;
            dscOpenDialog = dialogs.dscOpenDialog;
            folderBrowseVFSDialog = dialogs.folderBrowseVFSDialog;
            assetDirDlg = dialogs.assetDirDlg;
            ExtractPath = GeneralConfig.PathToExtract;
            filesExtracted = false;
            IsSaved = true;
            AutoSaveMode = false;
            extractRegCount = 0;
            importCount = 0;

            // Failing to create the temp folder is only logged, and start-up goes on.
            try
            {
                if (!Directory.Exists(GeneralConfig.TempFolder))
                {
                    Directory.CreateDirectory(GeneralConfig.TempFolder);
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
            ClearSolution();

            hrefTypeComboBox.ItemsSource = ConnProperties;
            BindingHelper.Instance.DebugAutoScroll = GeneralConfig.LogAutoScroll;
            BindingHelper.Instance.ExpertMode = GeneralConfig.ExpertMode;
            BindingHelper.Instance.OsdExpertMode = GeneralConfig.ExpertMode;
            debugGroupBox.DataContext = BindingHelper.Instance;

            if (!GeneralConfig.IsLogExpanderShow)
            {
                // With the log expander hidden, the window starts at a fixed height of 595.
                Window_1.Height = 595;
            }
            RemoveLF.IsEnabled = false;
            JumpToFile.IsEnabled = false;

            wmiServices = new List<AppvGenWpf.VirtualRegistry.WmiService>();
        }


        #region Processing GUI Controls from another threds

        public delegate string GetTextBoxTextCallback(TextBox tb);
        /// <summary>
        /// Returns a text box's Text from any thread. Off the UI thread it calls itself again
        /// through the window's Dispatcher, synchronously, so the caller blocks until the UI thread
        /// answers.
        /// </summary>
        private string GetTextBoxText(TextBox tb)
        {
            if (!tb.Dispatcher.CheckAccess())
            {
                GetTextBoxTextCallback d = new GetTextBoxTextCallback(GetTextBoxText);
                return (string)this.Dispatcher.Invoke(d, tb);
            }
            else
            {
                return tb.Text;
            }
        }

        public delegate bool GetCheckBoxCheckedCallback(CheckBox cb);
        /// <summary>
        /// Returns whether a check box is checked, from any thread, and marshals in the same way as
        /// GetTextBoxText. An indeterminate (null) state counts as unchecked.
        /// </summary>
        private bool GetCheckBoxChecked(CheckBox cb)
        {
            if (!cb.Dispatcher.CheckAccess())
            {
                GetCheckBoxCheckedCallback d = new GetCheckBoxCheckedCallback(GetCheckBoxChecked);
                return (bool)this.Dispatcher.Invoke(d, cb);
            }
            else
            {
                return cb.IsChecked.HasValue ? cb.IsChecked.Value : false;
            }
        }

        #endregion

        private int extractRegCount = 0;
        private int importCount = 0;
        private List<Shortcut> appvShortcuts = new List<Shortcut>();

        /// <summary>
        /// Matches a low surrogate with no high surrogate before it, a high surrogate with no low
        /// surrogate after it, control characters other than tab, LF and CR, the DEL and C1 range,
        /// U+FEFF, and U+FFFE and U+FFFF.
        /// </summary>
        private System.Text.RegularExpressions.Regex invalidRegexChars = new System.Text.RegularExpressions.Regex(
            @"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]",
            RegexOptions.Compiled);

        private System.Text.RegularExpressions.Regex encRegExp = new System.Text.RegularExpressions.Regex(@"([^\w\s\t\[]~\.,;:\\^\{\}_-\+=`!@#\$%*\(\)""\?/|]+)", RegexOptions.ExplicitCapture);
        /// <summary>
        /// Matches a '[' unless it is followed by '~', ']', '\[]' or '\]]', and a ']' unless it is
        /// preceded by '[\', '[\[', '[\]' or '[~'. ExplicitCapture stops the unnamed groups from
        /// capturing.
        /// </summary>
        private System.Text.RegularExpressions.Regex regEx = new System.Text.RegularExpressions.Regex(@"(\[(?!(?:~|]|(?:\\(?:\[|])]))))|((?<!(?:\[\\)|(?:\[\\(?:\[|]))|(?:\[~))])", RegexOptions.ExplicitCapture);

        /// <summary>
        /// commonInit comes after InitializeComponent and ConnectNamedElements because it reads and
        /// sets controls and menu items. The dispatcher is then published to BindingHelper for use
        /// by code on other threads.
        /// </summary>
        public FormMain()
        {
            InitializeComponent();
            ConnectNamedElements();
            commonInit();

            BindingHelper.Instance.AppDispatcher = Dispatcher;
        }
    }
}
