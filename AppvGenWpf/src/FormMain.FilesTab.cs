/*
 * Handles the Files tab of the main window. It renames folders and files, imports files or whole
 * folders from disk into the package's folder model, exports a folder's contents to disk, and
 * finds tree nodes as the user types. A rename starts by setting EditingMode on an entity. It is
 * finished by EndEdit, which checks for name clashes with IsSameNameFolder and IsSameNameFile and
 * then rewrites FullName and MapTo, recursing through ChangeSubDirAndFilePath. Imports pass
 * through ImportFiles and InsertOrReplaceFile and count toward importedFilesCount; exports
 * re-parse the opened package and count extractedFilesCount. The handlers share isEditing,
 * isImportFolder, folderRememberAnswer and the type-ahead buffer, and most changes set IsSaved to
 * false.
 */
#pragma warning disable 1591

namespace AppvGenWpf
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using AppvGenWpf.AdditionalForms;
    using AppvGenWpf.Licensing;
    using BusinessLayer.Common.Messaging;
    using Tordadex.Sft;
    using Tordadex.Sft.Process;
    using Tordadex.Sft.Utils;
    using Tordadex.Sft.WpfHelpers;
    using log4net;
    using MessageBox = System.Windows.Forms.MessageBox;
    using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
    using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
    using Size = System.Windows.Size;

    public partial class FormMain
    {
        /// <summary>
        /// Handles the rename folder context menu click.
        /// </summary>
        /// <param name="sender">One parameter of type object  </param>
        /// <param name="e">One parameter of type RoutedEventArgs  </param>
        private void ContextMenu_RenameFolder_Click(object sender, RoutedEventArgs e)
        {
            if (this.treeViewFiles.SelectedItem != null)
            {
                SftDirEntity selectedFolder = (SftDirEntity)this.treeViewFiles.SelectedItem;
                // EditingMode is the flag that EndEdit clears once a name without a clash has been
                // applied; until then the folder stays in its renaming state.
                selectedFolder.EditingMode = true;
            }

            // The document is marked as changed even when no folder was selected and nothing was
            // put into edit mode.
            IsSaved = false;
        }

        private void ContextMenu_RenameFile_Click(object sender, RoutedEventArgs e)
        {
            if (this.dataGridFiles.SelectedCells != null)
            {
                // A rename starts only when exactly one cell is selected; with several cells, or
                // none, the click does nothing.
                if (this.dataGridFiles.SelectedCells.Count == 1)
                {
                    SftFileEntity file = this.dataGridFiles.SelectedCells[0].Item as SftFileEntity;
                    file.EditingMode = true;

                    IsSaved = false;
                    // isEditing makes dataGridFiles_SelectedCellsChanged leave every IsSelected
                    // flag alone until EndEdit accepts a name and resets it.
                    this.isEditing = true;
                }
            }
        }

        private void FileNameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb != null)
            {
                // An empty box shows a message and then passes the file's OldName to EndEdit as
                // the text, so the old name and paths are restored.
                if (tb.Text.Equals(string.Empty))
                {
                    MessageBox.Show(Messages.GetText("NAM_CAB_EMPT"));
                    EndEdit(this.dataGridFiles.SelectedCells[0].Item as SftFileEntity, ((this.dataGridFiles.SelectedCells[0].Item as SftFileEntity).OldName) as string);
                }
                else if (this.dataGridFiles.SelectedCells.Count > 0)
                {
                    // Otherwise the typed text goes to EndEdit for the first selected cell's file,
                    // which checks for clashes before any path changes.
                    EndEdit(this.dataGridFiles.SelectedCells[0].Item as SftFileEntity, tb.Text);
                }
            }
        }

        private void treeViewFiles_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (treeViewFiles.SelectedItem != null)
            {
                if (e.OldValue != null)
                {
                    // OldValue is the folder the selection is leaving; a file or other item gives
                    // null here and is skipped.
                    SftDirEntity oldValue = e.OldValue as SftDirEntity;
                    // Runs when the selection leaves a folder that was just imported under a
                    // duplicate name (isImportFolder) and still shares its name with another
                    // folder (the flag false counts the folder itself). For the new name the flag
                    // true makes a single match a clash, so a unique "New Folder", "New
                    // Folder_1", "New Folder_2"... is searched for and applied through EndEdit.
                    if (oldValue != null && IsSameNameFolder(oldValue.Parent, oldValue.Name, false) && isImportFolder == true)
                    {
                        int counter = 1;
                        string name = "New Folder";
                        string newName = name;
                        while (true)
                        {
                            // Example: if "New Folder" already exists under the parent, the name
                            // becomes "New Folder_1"; if that exists as well, "New Folder_2", and
                            // so on.
                            if (IsSameNameFolder(oldValue.Parent, newName, true))
                            {
                                newName = name + "_" + counter;
                                counter++;
                            }
                            else
                            {
                                // EndEdit renames the folder, rewrites its paths and those of its
                                // children, and clears EditingMode, because the generated name no
                                // longer clashes.
                                EndEdit(oldValue, newName);
                                break;
                            }
                        }

                        // The flag is cleared so that later selection changes do not rename this
                        // folder again.
                        this.isImportFolder = false;
                    }
                }
            }

            // The second part rewrites the selected folder's FullName, and where possible its
            // MapTo, so that the first segment below ExtractPath becomes
            // SpecialFolders.AssetFolder.
            if (this.treeViewFiles.SelectedItem != null)
            {
                SftDirEntity selectedDir = this.treeViewFiles.SelectedItem as SftDirEntity;
                if (selectedDir == null)
                {
                    return;
                }

                // Folders with no FullName, or whose FullName lies outside ExtractPath, keep their
                // paths.
                if (string.IsNullOrWhiteSpace(selectedDir.FullName) || !selectedDir.FullName.StartsWith(this.ExtractPath))
                {
                    return;
                }

                if (selectedDir.Parent == null)
                {
                    // The root entry has no parent, so everything after ExtractPath plus its
                    // separator is taken as the name to replace. Example: ExtractPath "C:\x",
                    // FullName "C:\x\ABC" gives "ABC". Only that segment is swapped; the same text
                    // elsewhere in the path is kept.
                    string fullPathToReplace = selectedDir.FullName.Substring(this.ExtractPath.Length + 1);
                    selectedDir.FullName = selectedDir.FullName.Remove(this.ExtractPath.Length + 1, fullPathToReplace.Length).Insert(this.ExtractPath.Length + 1, SpecialFolders.AssetFolder);
                    // MapTo gets the same treatment: the text after the "%SFT_MNT%" prefix and its
                    // separator is replaced. Example: "%SFT_MNT%\ABC" becomes "%SFT_MNT%\"
                    // followed by the asset folder name.
                    fullPathToReplace = selectedDir.MapTo.Substring("%SFT_MNT%".Length + 1);
                    selectedDir.MapTo = selectedDir.MapTo.Remove("%SFT_MNT%".Length + 1, fullPathToReplace.Length).Insert("%SFT_MNT%".Length + 1, SpecialFolders.AssetFolder);
                }
                else
                {
                    // For a nested entry, the segment replaced is the first path component after
                    // ExtractPath, up to the next backslash. Example: ExtractPath "C:\x", FullName
                    // "C:\x\ABC\sub" gives "ABC", which alone becomes the asset folder name. IndexOf
                    // returns -1 when no backslash follows, which makes the length negative and
                    // Substring throws.
                    string fullPathToReplace = selectedDir.FullName.Substring(this.ExtractPath.Length + 1, selectedDir.FullName.IndexOf("\\", this.ExtractPath.Length + 1, StringComparison.Ordinal) - this.ExtractPath.Length - 1);
                    selectedDir.FullName = selectedDir.FullName.Remove(this.ExtractPath.Length + 1, fullPathToReplace.Length).Insert(this.ExtractPath.Length + 1, SpecialFolders.AssetFolder);

                    // A nested folder whose MapTo is empty or has no %SFT_MNT% token keeps its
                    // MapTo, although its FullName has already been changed.
                    if (string.IsNullOrEmpty(selectedDir.MapTo) || !selectedDir.MapTo.Contains("%SFT_MNT%"))
                    {
                        return;
                    }

                    // subLen is the length of the first segment after "%SFT_MNT%\", measured up to
                    // the next backslash. Example: for "%SFT_MNT%\ABC\sub" the backslash is at
                    // index 13, so subLen is 13 - 9 - 1 = 3.
                    int subLen = (selectedDir.MapTo.IndexOf("\\", "%SFT_MNT%".Length + 1, StringComparison.Ordinal) - "%SFT_MNT%".Length - 1);
                    // start falls two characters after the last "%". In "%SFT_MNT%\ABC\sub" that
                    // "%" is at index 8, so start is 10, where "ABC" begins, and Substring(10, 3)
                    // gives "ABC".
                    int start = selectedDir.MapTo.LastIndexOf("%", StringComparison.Ordinal) + 2;
                    fullPathToReplace = selectedDir.MapTo.Substring(start, subLen);
                    selectedDir.MapTo = selectedDir.MapTo.Remove(start, subLen).Insert(start, SpecialFolders.AssetFolder);
                }
            }
        }

        private void EndEdit(SftFileSystemEntity node, string text)
        {
            // Empty text skips all of the following and only shows a message at the end; the node
            // keeps its name and its EditingMode.
            if (text.Equals(string.Empty) == false)
            {
                // The tree's first item is the root. A rename of the root is not applied: OldName
                // is put back and edit mode ends, with no clash check and no path change.
                SftFileSystemEntity sFileSys = this.treeViewFiles.Items[0] as SftFileSystemEntity;
                if (sFileSys != null && sFileSys.Equals(node))
                {
                    text = node.OldName;
                    node.Name = text;
                    node.EditingMode = false;
                    IsSaved = false;
                    this.isEditing = false;
                }
                else
                {
                    // An entry whose old name is "VFS" keeps that name whatever the user typed.
                    if (node.OldName != null && node.OldName.Equals("VFS"))
                    {
                        text = "VFS";
                    }

                    node.Name = text;
                    string oldFullName = node.FullName;
                    string oldMapTo = node.MapTo;
                    // A new path keeps everything up to and including the last backslash and
                    // appends the new name. Example: FullName "C:\x\A\old" with text "new" gives
                    // "C:\x\A\new"; MapTo is built the same way.
                    string newFullName = oldFullName.Substring(0, oldFullName.LastIndexOf("\\") + 1) + text;
                    string newMapTo = oldMapTo.Substring(0, oldMapTo.LastIndexOf("\\") + 1) + text;

                    // A name made only of spaces gets past the first check. It is caught here, and
                    // both paths are rebuilt from OldName, so the later steps apply the old name.
                    if (text.Trim().Equals(string.Empty))
                    {
                        MessageBox.Show(Messages.GetText("NAM_CAB_EMPT"));
                        node.Name = node.OldName;
                        newFullName = oldFullName.Substring(0, oldFullName.LastIndexOf("\\") + 1) + node.Name;
                        newMapTo = oldMapTo.Substring(0, oldMapTo.LastIndexOf("\\") + 1) + node.Name;
                    }

                    // On a clash only the new name is applied to the node; its paths stay, and
                    // EditingMode stays on so the user must type another name before the paths and
                    // children are rewritten.
                    if (IsSameNameFolder(node.Parent, node.Name, false))
                    {
                        MessageBox.Show(
                            string.Format(Messages.GetText("FOL_NAM_IS_ALR_EXI"), node.Name),
                            " ",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);

                        node.EditingMode = true;
                    }
                    else if (IsSameNameFile(node.Name, node.Parent, false))
                    {
                        MessageBox.Show(
                            string.Format(Messages.GetText("FIL_NAM_IS_ALR_EXI"), node.Name),
                            " ",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);

                        node.EditingMode = true;
                    }
                    else
                    {
                        // While filesExtracted is true, FullName stays as it was and only MapTo
                        // follows the new name. ChangeSubDirAndFilePath keeps the same rule for
                        // descendants.
                        if (!filesExtracted) node.FullName = newFullName;
                        node.MapTo = newMapTo;

                        // Only folders have descendants. The old and new paths are passed down so
                        // that every child path gets the renamed prefix.
                        if (node is SftDirEntity)
                        {
                            this.ChangeSubDirAndFilePath(node as SftDirEntity, newFullName, newMapTo, oldFullName, oldMapTo);
                        }

                        node.EditingMode = false;
                        IsSaved = false;
                        this.isEditing = false;
                    }
                }
            }
            else
            {
                MessageBox.Show(Messages.GetText("NAM_CAB_EMPT"));
            }
        }

        /// <summary>
        /// Counts the child folders of node whose ToString equals name, ignoring case under the
        /// current culture. danger is the number of matches still allowed: 1 when the name already
        /// belongs to one of those children, and 0 for imports, where any match is a clash.
        /// Example: two children named "Data" with importFolder false give a counter of 2, which is
        /// greater than 1, so the result is true.
        /// </summary>
        private bool IsSameNameFolder(SftDirEntity node, string name, bool importFolder)
        {
            int counter = 0;
            int danger = 1;
            if (importFolder) danger = 0;

            if (node == null) return false;
            else
            {
                // The walk moves the current item of the Directories view, which is left past the
                // last item when this method returns.
                node.Directories.MoveCurrentToFirst();
                // A parent with no child folders has no current item, so nothing can clash.
                if (node.Directories.CurrentItem == null) return false;
                else
                {
                    if (node.Directories.CurrentItem.ToString().Equals(name, StringComparison.CurrentCultureIgnoreCase)) counter++;
                    while (node.Directories.MoveCurrentToNext())
                    {
                        if (node.Directories.CurrentItem.ToString().Equals(name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            counter++;
                        }
                    }

                    return (counter > danger) ? true : false;
                }
            }
        }

        /// <summary>
        /// Every mouse press sets the grid back to cell selection, whatever selection unit was set
        /// before.
        /// </summary>
        private void dataGridFiles_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.dataGridFiles.SelectionUnit = DataGridSelectionUnit.Cell;
        }

        /// <summary>
        /// Export files takes the entries whose IsSelected is set: a file is selected while one of
        /// its cells is, in cell and in row selection alike, so an earlier hit of Find is not.
        /// While a name is being edited the selection is left alone, as leaving it would put the
        /// old name back (F2 clears the grid's selection once the box is open).
        /// </summary>
        private void dataGridFiles_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (isEditing)
            {
                return;
            }
            // The items of all rows that still have a selected cell; the HashSet gives a quick
            // lookup for each file below.
            var selected = new HashSet<object>(this.dataGridFiles.SelectedCells.Select(cell => cell.Item));
            // The items of cells that were just deselected are visited together with every current
            // grid item. An item that lost its selection is cleared even if it is no longer in
            // Items. Items visited twice get the same value both times.
            foreach (var file in e.RemovedCells.Select(cell => cell.Item).Concat(this.dataGridFiles.Items.Cast<object>()).OfType<SftFileSystemEntity>())
            {
                file.IsSelected = selected.Contains(file);
            }
        }

        /// <summary>
        /// Works like IsSameNameFolder but over parentDir's Files view. importFile true allows no
        /// matches; false allows one, the file itself during a rename.
        /// </summary>
        private bool IsSameNameFile(string fileName, SftDirEntity parentDir, bool importFile)
        {
            if (parentDir == null) return false;
            else
            {
                // The Files view's current item is moved by this walk, and an empty view returns
                // false before any comparison.
                parentDir.Files.MoveCurrentToFirst();
                if (parentDir.Files.CurrentItem == null) return false;
                else
                {
                    int counter = 0;
                    int danger = 1;

                    if (importFile) danger = 0;

                    if (parentDir.Files.CurrentItem.ToString().Equals(fileName, StringComparison.CurrentCultureIgnoreCase)) counter++;
                    while (parentDir.Files.MoveCurrentToNext())
                    {
                        if (parentDir.Files.CurrentItem.ToString().Equals(fileName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            counter++;
                        }
                    }

                    return (counter > danger) ? true : false;
                }
            }
        }

        /// <summary>
        /// Walks every descendant of dir depth-first. In each FullName and MapTo it replaces the
        /// old folder path with the new one. String.Replace changes every occurrence of the old
        /// text in the path.
        /// </summary>
        private void ChangeSubDirAndFilePath(SftDirEntity dir, string newFullName, string newMapTo, string oldFullName, string oldMapTo)
        {
            // String.Replace throws on an empty search string, so an empty old MapTo is turned
            // into a single space first.
            if (oldMapTo.Equals(string.Empty)) oldMapTo = " ";
            for (int i = 0; i < dir.FileSystemEntity.Count; i++)
            {
                // As in EndEdit, FullName is rewritten only while filesExtracted is false.
                if (!filesExtracted) dir.FileSystemEntity[i].FullName = dir.FileSystemEntity[i].FullName.Replace(oldFullName, newFullName);
                dir.FileSystemEntity[i].MapTo = dir.FileSystemEntity[i].MapTo.Replace(oldMapTo, newMapTo);

                if (dir.FileSystemEntity[i] is SftDirEntity)
                {
                    // The same pair of old and new prefixes goes down to every level, because each
                    // descendant's paths begin with the renamed folder's paths.
                    this.ChangeSubDirAndFilePath(dir.FileSystemEntity[i] as SftDirEntity, newFullName, newMapTo, oldFullName, oldMapTo);
                }
            }
        }

        private void ContextMenu_DeleteFolder_Click(object sender, RoutedEventArgs e)
        {
            if (this.treeViewFiles.SelectedItem != null)
            {
                SftDirEntity dirToDelete = this.treeViewFiles.SelectedItem as SftDirEntity;
                string messageContent = string.Format(Messages.GetText("DIAL_DEL_SOM_FOLD"), dirToDelete.Name);
                string title = string.Format(Messages.GetText("DIAL_DEL"));

                // The dialog is built on every call, even when a remembered answer means it is
                // never shown.
                this.deleteDialogBox = new DeleteDialogBox(title, messageContent, dirToDelete.SftMntPath, DeleteType.Folder)
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                // After an earlier Yes with the remember option ticked, later folder deletions
                // remove the folder at once without asking.
                if (this.folderRememberAnswer)
                {
                    dirToDelete.Parent.Directories.Remove(dirToDelete);
                }
                else
                {
                    this.deleteDialogBox.ShowDialog();
                    if (this.deleteDialogBox.DialogResult == true)
                    {
                        DeleteAnswerType answerType = this.deleteDialogBox.GetAnswerType();
                        if (answerType == DeleteAnswerType.Yes)
                        {
                            // The remember choice is taken from the dialog only when the answer is
                            // Yes; any other answer leaves the stored value as it was.
                            this.folderRememberAnswer = this.deleteDialogBox.FolderRememberAnswer;
                            dirToDelete.Parent.Directories.Remove(dirToDelete);
                        }
                    }
                }
            }

            IsSaved = false;
        }

        private void ContextMenu_ImportFiles_Click(object sender, RoutedEventArgs e)
        {
            if (this.treeViewFiles.SelectedItem != null)
            {
                // Without a license, imports stop at ImportFilesLimit files in total. Past that,
                // the license form opens instead of the file picker.
                if (!TordadexLicense.Details.IsLicensed && this.importedFilesCount >= TordadexLicense.ImportFilesLimit)
                {
                    new LicenseForm("Import Export Files")
                    {
                        Owner = this
                    }.ShowDialog();
                }
                else
                {
                    var openFileDialog = new System.Windows.Forms.OpenFileDialog()
                    {
                        Title = Messages.GetText("SEL_FIL_FOR_IMP_TITLE"),
                    };

                    openFileDialog.Multiselect = true;

                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The files go into the folder selected in the tree; the hard cast assumes
                        // that tree items are folders.
                        SftDirEntity parentForNewFile = (SftDirEntity)this.treeViewFiles.SelectedItem;
                        this.ImportFiles(openFileDialog.FileNames, parentForNewFile);
                    }
                }
            }

            IsSaved = false;
        }

        private void ImportFiles(string[] fileNames, SftDirEntity parentContainer)
        {
            // collisionFilesCount starts as the number of picked names already in the folder. It
            // is given to each clash dialog and lowered by one after every prompt.
            int collisionFilesCount = this.CollisionCount(fileNames, parentContainer);
            bool isReplaceAll = false;
            bool isIgnoreAll = false;
            foreach (string fullPath in fileNames)
            {
                // The limit is checked again for each file, because importedFilesCount grows with
                // every insert. A large pick can therefore stop partway through.
                if (!TordadexLicense.Details.IsLicensed && this.importedFilesCount >= TordadexLicense.ImportFilesLimit)
                {
                    new LicenseForm("Import Export Files")
                    {
                        Owner = this
                    }.ShowDialog();

                    break;
                }

                // After Replace All, each remaining file is inserted without a clash check or a
                // prompt.
                if (isReplaceAll)
                {
                    this.InsertOrReplaceFile(fullPath, parentContainer);
                    
                    continue;
                }

                string fileName = Path.GetFileName(fullPath);
                // true makes any existing file of the same name, in any letter case, a clash.
                if (IsSameNameFile(fileName, parentContainer, true))
                {
                    // After Ignore All, every later clashing file is skipped without asking.
                    if (isIgnoreAll)
                    {
                        continue;
                    }

                    var fileExistsDialog = new FileExistsDialog
                    {
                        CollisionCount = collisionFilesCount,
                        MessageContent = string.Format(Messages.GetText("SAM_FIL_NAM"), Path.GetFileName(fullPath)),
                        Owner = this
                    };

                    fileExistsDialog.ShowDialog();

                    collisionFilesCount--;
                    if (fileExistsDialog.ReturnState == FileExistsDialog.ReturnStates.Ignore)
                    {
                        continue;
                    }

                    // Cancel leaves at once, so the selection reset and IsSaved update at the end
                    // are skipped.
                    if (fileExistsDialog.ReturnState == FileExistsDialog.ReturnStates.IgnoreAll)
                    {
                        isIgnoreAll = true;
                        continue;
                    }
                    
                    if (fileExistsDialog.ReturnState == FileExistsDialog.ReturnStates.Replace)
                    {
                        this.InsertOrReplaceFile(fullPath, parentContainer);
                    }
                    else if (fileExistsDialog.ReturnState == FileExistsDialog.ReturnStates.ReplaceAll)
                    {
                        this.InsertOrReplaceFile(fullPath, parentContainer);
                        isReplaceAll = true;
                    }
                    else if (fileExistsDialog.ReturnState == FileExistsDialog.ReturnStates.Cancel)
                    {
                        return;
                    }
                }
                else
                {
                    this.InsertOrReplaceFile(fullPath, parentContainer);
                }
            }

            this.dataGridFiles.UnselectAll();
            IsSaved = false;
        }

        /// <summary>
        /// Counts the distinct names that appear both among the picked files and among the folder's
        /// non-folder entries. Intersect uses ordinal, case-sensitive string equality, while
        /// IsSameNameFile ignores case. Example: picking "a.txt" and "A.TXT" into a folder that
        /// holds "a.txt" gives 1.
        /// </summary>
        private int CollisionCount(string[] fullPaths, SftDirEntity parentContainer)
        {
            if (fullPaths == null)
            {
                throw new ArgumentNullException("fullPaths");
            }

            if (parentContainer == null)
            {
                throw new ArgumentNullException("parentContainer");
            }

            var newFilesNames = fullPaths.Select(file => Path.GetFileName(file)).ToList();

            // FileSystemEntity holds folders as well as files, so folders are filtered out and
            // their names never count as file collisions.
            var parentDirFilesNames = parentContainer.FileSystemEntity
                .Where(file => !file.IsDirectory)
                .Select(file => file.Name).ToList();

            int count = parentDirFilesNames.Intersect(newFilesNames).Count();

            return count;
        }

        /// <summary>
        /// Creates the new entity first, then removes the first existing entry whose Name equals
        /// the file name exactly, then adds the new entity. Each call adds one to
        /// importedFilesCount, replacements included.
        /// </summary>
        private void InsertOrReplaceFile(string fullPath, SftDirEntity parentContainer)
        {
            SftFileEntity sftFileEntity = EntitiesContainer.GetNewFile(fullPath, parentContainer);
            string fileName = Path.GetFileName(fullPath);
            // List.Find with ordinal Equals, so an entry that differs only in letter case is not
            // replaced and ends up alongside the new one.
            SftFileSystemEntity replaceFile = parentContainer.FileSystemEntity.Find(f => f.Name.Equals(fileName));
            if (replaceFile != null)
            {
                parentContainer.RemoveFile(replaceFile);
            }

            parentContainer.AddFile(sftFileEntity, true);
            ++this.importedFilesCount;
        }

        /// <summary>
        /// Selects row p and runs UpdateLayout before focusing, so the new selection is laid out
        /// first. It then makes the first column of that row the current cell, scrolls to it and
        /// starts editing. p must be a valid index into Items.
        /// </summary>
        private void setFocusToCellFor(int p)
        {
            object item = this.dataGridFiles.Items[p];
            this.dataGridFiles.SelectedItem = item;
            this.dataGridFiles.UpdateLayout();
            this.dataGridFiles.Focus();

            DataGridCellInfo cellInfo = new DataGridCellInfo(this.dataGridFiles.SelectedItem, this.dataGridFiles.Columns[0]);
            this.dataGridFiles.CurrentCell = cellInfo;
            this.dataGridFiles.ScrollIntoView(this.dataGridFiles.SelectedItem);
            this.dataGridFiles.BeginEdit();
        }

        private void ContextMenu_ImportFolder_Click(object sender, RoutedEventArgs e)
        {
            if (this.treeViewFiles.SelectedItem != null)
            {
                // Folder import needs a license in every case, unlike file import, which allows a
                // number of files before asking.
                if (!TordadexLicense.Details.IsLicensed)
                {
                    new LicenseForm("Import Folder")
                    {
                        Owner = this
                    }.ShowDialog();
                }
                else
                {
                    var folder = new System.Windows.Forms.FolderBrowserDialog();

                    if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The chosen folder's last path segment is its name. Checking with true
                        // makes any existing child folder of that name a clash.
                        string fileName = folder.SelectedPath.Substring(folder.SelectedPath.LastIndexOf('\\') + 1);
                        if (this.IsSameNameFolder((SftDirEntity)this.treeViewFiles.SelectedItem, fileName, true))
                        {
                            MessageBox.Show(
                            string.Format(Messages.GetText("FOL_NAM_IS_ALR_EXI"),
                            fileName),
                            " ",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);

                            // A clashing folder is still imported, but in edit mode, and
                            // isImportFolder is set. If the user leaves it without renaming, the
                            // tree's selection handler gives it a unique "New Folder" name.
                            this.ImportFolder(folder.SelectedPath, (SftDirEntity)this.treeViewFiles.SelectedItem, true);
                            this.isImportFolder = true;
                            return;
                        }

                        SftDirEntity selectedItem = (SftDirEntity)this.treeViewFiles.SelectedItem;
                        if (selectedItem != null)
                        {
                            // The target folder is expanded only in the no-clash path, so the new
                            // child shows at once.
                            selectedItem.IsExpanded = true;
                        }

                        this.ImportFolder(folder.SelectedPath, (SftDirEntity)this.treeViewFiles.SelectedItem, false);
                    }
                }
            }

            IsSaved = false;
        }

        /// <summary>
        /// Builds a folder entity for path under parentContainer, then imports its subfolders
        /// recursively and its files through ImportFiles. When listing subfolders is denied, the
        /// error is logged, the entity is not added to the parent, and no files are read.
        /// </summary>
        private void ImportFolder(string path, SftDirEntity parentContainer, bool IsEditing)
        {
            DirectoryInfo directory = new DirectoryInfo(path);
            DirectoryInfo[] dirSubDir = new DirectoryInfo[0];
            SftDirEntity sftDirEntity = EntitiesContainer.GetNewDir(parentContainer, directory);
            bool dirNoAccess = false;

            try
            {
                dirSubDir = directory.GetDirectories();
                // AddFolder runs only after GetDirectories succeeds, so a folder that cannot be
                // read never enters the tree.
                parentContainer.AddFolder(sftDirEntity, true);
            }
            catch (UnauthorizedAccessException exc)
            {
                Log.Error(Messages.GetText("FOLDER_NO_ACCESS") + "\n" + path);
                Log.Debug(exc.Message, exc);
                dirNoAccess = true;
            }

            if (IsEditing)
            {
                // Only the top folder of a clashing import gets this edit state; recursive calls
                // pass false.
                sftDirEntity.IsSelected = true;
                sftDirEntity.EditingMode = true;
            }

            // With subfolders, ImportFiles runs even when the folder holds no files. Without
            // subfolders, it runs only when there are files.
            if (dirSubDir.Any())
            {
                foreach (DirectoryInfo i in directory.GetDirectories())
                {
                    this.ImportFolder(i.FullName, sftDirEntity, false);
                }

                // The folder's files are gathered as full paths. They pass the same clash prompts
                // and license checks as a manual file import.
                string[] fileNames = new string[directory.GetFiles().Length];
                int counter = 0;
                foreach (FileInfo file in directory.GetFiles())
                {
                    fileNames[counter] = file.FullName;
                    ++counter;
                }

                this.ImportFiles(fileNames, sftDirEntity);
            }
            else
            {
                if (!dirNoAccess)
                {
                    string[] fileNames = new string[directory.GetFiles().Length];
                    int counter = 0;
                    foreach (FileInfo file in directory.GetFiles())
                    {
                        fileNames[counter] = file.FullName;
                        ++counter;
                    }

                    if (fileNames.Count() > 0)
                    {
                        this.ImportFiles(fileNames, sftDirEntity);
                    }
                }
            }

            IsSaved = false;
        }

        private void ContextMenu_ExportFolder_Click(object sender, RoutedEventArgs e)
        {
            if (this.treeViewFiles.SelectedItem != null)
            {
                // Without a license, extraction stops at ExtractFilesLimit files; after that the
                // license form opens and nothing is exported.
                if (!TordadexLicense.Details.IsLicensed && this.extractedFilesCount >= TordadexLicense.ExtractFilesLimit)
                {
                    new LicenseForm("Import Export Files")
                    {
                        Owner = this
                    }.ShowDialog();

                    return;
                }

                var folder = new System.Windows.Forms.FolderBrowserDialog();

                if (folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The opened package file is opened and parsed again on each export, so
                    // SftParser can read stored files by Id. Process also returns the package
                    // Guid, which is kept in BindingHelper.
                    FileStream sftStream = File.OpenRead(BindingHelper.Instance.OpenedFileName);
                    this.sftParser = new SftParser(sftStream);
                    this.SftLength = sftStream.Length;
                    Guid guid;
                    this.sftParser.Process(out guid);
                    BindingHelper.Instance.PackageGuid = guid;

                    // The suggested target is the chosen folder plus the selected tree folder's
                    // name. A null from ExportDestination cancels the export before any folder is
                    // created.
                    var destination = this.ExportDestination(folder.SelectedPath + "\\" + ((SftDirEntity)this.treeViewFiles.SelectedItem).Name, folder);
                    if (destination == null)
                    {
                        return;
                    }
                    System.IO.Directory.CreateDirectory(destination);
                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    this.ExportFolder(destination, (SftDirEntity)this.treeViewFiles.SelectedItem, this.sftParser);
                    this.Cursor = null;
                }
            }
        }

        /// <summary>
        /// Recreates dir's subfolders under destinationFolder and writes every file, recursing
        /// depth-first. Each written file adds one to extractedFilesCount.
        /// </summary>
        private void ExportFolder(string destinationFolder, SftDirEntity dir, SftParser sftParser)
        {
            foreach (SftFileSystemEntity file in dir.FileSystemEntity)
            {
                if (!TordadexLicense.Details.IsLicensed && this.extractedFilesCount >= TordadexLicense.ExtractFilesLimit)
                {
                    // canExtrFiles makes the license form appear only the first time the limit is
                    // hit. After that it is false, so every loop that reaches the limit breaks
                    // without showing the form again.
                    if (this.canExtrFiles)
                    {
                        new LicenseForm("Import Export Files")
                        {
                            Owner = this
                        }.ShowDialog();
                    }

                    this.canExtrFiles = false;
                    // break ends only this level's loop. The calling level goes on to its next
                    // entry, which meets the same limit check.
                    break;
                }

                if (file is SftDirEntity)
                {
                    System.IO.Directory.CreateDirectory(destinationFolder + "\\" + file.Name);
                    this.ExportFolder(destinationFolder + "\\" + file.Name, (SftDirEntity)file, sftParser);
                }
                else
                {
                    // An entry with an Id is read from the package; one with an empty Id was added
                    // from disk and is copied from its FullName. Both replace a file of that name
                    // (a merge into an existing folder).
                    if (file.Id != Guid.Empty)
                    {
                        sftParser.SaveFile(destinationFolder, file.Id);
                    }
                    else
                    {
                        File.Copy(file.FullName, destinationFolder + "\\" + file.Name, true);
                    }

                    ++this.extractedFilesCount;
                }
            }
        }

        /// <summary>
        /// F2, F7 and Delete run the matching context-menu actions with null arguments. Every key,
        /// these included, then feeds the type-ahead search unless the selected folder is in edit
        /// mode.
        /// </summary>
        private void treeViewFiles_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F2:
                    this.ContextMenu_RenameFolder_Click(sender, null);
                    break;
                case Key.F7:
                    this.ContextMenu_CreateFolder_Click(sender, null);
                    break;
                case Key.Delete:
                    this.ContextMenu_DeleteFolder_Click(sender, null);
                    break;
            }

            this.isShift = false;
            KeyEventArgs tempKey = null;

            // Shift is read from Windows Forms' ModifierKeys. isShift is what later makes
            // getCharacter turn OemMinus into an underscore.
            if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)
            {
                if (e.Key != Key.LeftShift)
                {
                    this.isShift = true;
                    tempKey = e;
                }
            }

            // The hard cast assumes that the selected tree item is a folder.
            if ((SftDirEntity)this.treeViewFiles.SelectedItem != null)
            {
                if (!((SftDirEntity)this.treeViewFiles.SelectedItem).EditingMode)
                {
                    if (e.Key != Key.LeftShift)
                    {
                        if (tempKey != null)
                        {
                            this.searchNodeByKey(tempKey, true);
                        }
                        else
                            this.searchNodeByKey(e, true);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the key into text and appends it to buffer.buffer. Digit keys give their digit,
        /// the three punctuation keys give ".", "-" or "_", and any other key gives its enum name,
        /// for example "A" for Key.A. It then searches the file tree, or the registry tree when
        /// isFilesSndDirs is false.
        /// </summary>
        private void searchNodeByKey(KeyEventArgs e, bool isFilesSndDirs)
        {
            string temp = string.Empty;
            if (this.IsDigitalKey(e.Key.ToString()))
                temp += this.getDigital(e.Key.ToString());

            if (this.IsCharacter(e.Key.ToString()))
                temp += this.getCharacter(e.Key.ToString());

            if (!this.IsDigitalKey(e.Key.ToString()) && !this.IsCharacter(e.Key.ToString()))
                temp += e.Key.ToString();

            this.buffer.buffer += temp;

            // A buffer of one character means a new search is starting, so setNodes runs first.
            if (this.buffer.buffer.Length == 1)
            {
                this.setNodes(isFilesSndDirs);
            }

            SftDirEntity dirRooteNode = null;
            SftKeyEntity regRooteNode = null;
            bool isSearch = false;

            if (isFilesSndDirs)
            {
                dirRooteNode = (SftDirEntity)this.treeViewFiles.Items[0];

                // The search resumes from tempNodeDir, the last match, when there is one. If that
                // finds nothing, it starts again at the root.
                if (this.tempNodeDir == null)
                    isSearch = this.findNode(dirRooteNode, this.buffer);
                else
                    isSearch = this.findNode(this.tempNodeDir, this.buffer);

                if (!isSearch)
                    isSearch = this.findNode(dirRooteNode, this.buffer);
            }
            else
            {
                regRooteNode = (SftKeyEntity)this.treeViewRegistry.Items[0];

                if (this.tempNodeReg == null)
                    isSearch = this.findNode(regRooteNode, this.buffer);
                else
                {
                    isSearch = this.findNode(this.tempNodeReg, this.buffer);
                    if (!isSearch)
                        isSearch = this.findNode(regRooteNode, this.buffer);
                }
            }

            // When nothing matches, the buffer is reset to this key alone, so the search carries
            // on as a fresh one-key search. Example: typing "A" then "B" with no match for "AB"
            // leaves "B".
            if (!isSearch)
            {
                this.buffer.buffer = temp.ToString();
                // A single key that differs from tempChar rebuilds the nodes list for that key,
                // and tempChar remembers which key the list belongs to.
                if (this.buffer.buffer.Length == 1 && !this.buffer.buffer.Equals(this.tempChar))
                {
                    this.nodes.Clear();
                    if (isFilesSndDirs)
                        this.findAllNodesForOneKey(null, this.buffer.buffer);
                    else
                        this.findAllNodesForOneKeyReg(null, this.buffer.buffer);

                    this.tempChar = this.buffer.buffer;
                }
                if (isFilesSndDirs)
                {
                    if (this.tempNodeDir == null)
                        this.findNode(dirRooteNode, this.buffer);
                    else if (!this.findNode(this.tempNodeDir, this.buffer))
                    {
                        // A failed resumed search clears tempNodeDir, so later searches start from
                        // the root.
                        this.tempNodeDir = null;
                        this.findNode(dirRooteNode, this.buffer);
                    }
                }

                else
                {
                    if (this.tempNodeReg == null)
                        this.findNode(regRooteNode, this.buffer);
                    else if (!this.findNode(this.tempNodeReg, this.buffer))
                    {
                        this.tempNodeReg = null;
                        this.findNode(regRooteNode, this.buffer);
                    }
                }
            }

            this.chekNodes(isFilesSndDirs);
        }

        /// <summary>
        /// When nodes is empty, or every entry in it has isUsed set, the list is rebuilt for
        /// tempChar so that its matches can be found again.
        /// </summary>
        private void chekNodes(bool isFilesSndDirs)
        {
            bool allCheck = false;
            foreach (Nodes node in this.nodes)
            {
                if (node.isUsed == false)
                {
                    allCheck = true;
                }
            }

            if (!allCheck)
            {
                this.nodes.Clear();
                if (isFilesSndDirs)
                    this.findAllNodesForOneKey(null, this.tempChar);
                else
                    this.findAllNodesForOneKeyReg(null, this.tempChar);
            }
        }

        /// <summary>
        /// Example: "NumPad7" gives "7", and "D7" gives "7". Any other name gives an empty string.
        /// </summary>
        private string getDigital(string key)
        {
            bool isNumpad = key.StartsWith("NumPad");
            if (isNumpad)
            {
                return key.Substring("NumPad".Length);
            }
            else
            {
                bool isDigital = key.Length == 2 && key.StartsWith("D");
                if (isDigital)
                {
                    return key.Substring("D".Length);
                }
                else
                    return string.Empty;
            }
        }

        private bool IsDigitalKey(string key)
        {
            bool isNumpad = key.StartsWith("NumPad");
            if (isNumpad)
                return true;

            // Length 2 keeps longer names that start with D, such as "Delete" or "Down", from
            // counting as digit keys.
            bool isDigital = key.Length == 2 && key.StartsWith("D");
            if (isDigital)
                return true;

            return false;
        }

        private bool IsCharacter(string key)
        {
            // Only these three keys count as punctuation. All other non-digit keys fall back to
            // their enum name in searchNodeByKey.
            List<string> characters = new List<string>
				                          {
				                              Key.OemPeriod.ToString(),
					                          Key.Decimal.ToString(),
                                              Key.OemMinus.ToString()
				                          };
            if (characters.Contains(key.ToString()))
                return true;

            return false;
        }

        private string getCharacter(string p)
        {
            string val = string.Empty;
            // Decimal and OemPeriod both give "."; any name not listed gives an empty string.
            switch (p)
            {
                case "Decimal":
                    val = ".";
                    break;
                case "OemPeriod":
                    val = ".";
                    break;
                case "OemMinus":
                    val = this.isShift ? "_" : "-";
                    break;
            }

            return val;
        }
    }
}
