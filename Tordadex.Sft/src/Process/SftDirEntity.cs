/*
 * Models a folder node in an in-memory tree. Its children live in one list, with two sorted,
 * filtered views over that list, one for folders and one for files, for data binding. The add and
 * remove methods set the child's Parent and refresh the view that is affected. Counts and lookups
 * recurse down through child folders. FindByPath and the search use the root folder held in
 * EntitiesContainer.Entities.FileSystem. FolderDataType caches a reading of the ScAttributes flags
 * and writes back to those flags when set, while FindNext uses IsSelected flags as both its
 * starting position and its result.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Data;

namespace Tordadex.Sft.Process
{
    [Serializable]
    public class SftDirEntity : SftFileSystemEntity, INotifyPropertyChanged
    {
        /// <summary>
        /// Null means the getter has not worked out the value yet. Once it is filled, only the
        /// setter below replaces it, so a later direct change to ScAttributes does not change what
        /// the getter returns.
        /// </summary>
        private FolderDataType? _folderDataType;

        public FolderDataType FolderDataType
        {
            get
            {
                // This is worked out once, on first read. AppData is tested before UserData, so
                // flags that carry both read as AppData.
                if (!_folderDataType.HasValue)
                {
                    if (ScAttributes == SoftricityAttribs.None)
                    {
                        _folderDataType = FolderDataType.None;
                    }
                    else if ((ScAttributes & SoftricityAttribs.AppData) == SoftricityAttribs.AppData)
                    {
                        _folderDataType = FolderDataType.AppData;
                    }
                    else if ((ScAttributes & SoftricityAttribs.UserData) == SoftricityAttribs.UserData)
                    {
                        _folderDataType = FolderDataType.UserData;
                    }
                    else
                    {
                        _folderDataType = FolderDataType.None;
                    }
                }
                // If ScAttributes is not None but has neither AppData nor UserData, it reads as
                // None.
                return _folderDataType.Value;
            }
            set
            {
                // Reads through the getter, so the cache is filled if it has not been read yet.
                if (FolderDataType != value)
                {
                    // Each case clears the other flag before setting its own, so at most one of
                    // AppData and UserData is set afterwards. All other ScAttributes bits are
                    // kept. For example, setting UserData on a folder flagged AppData leaves
                    // UserData set and AppData cleared.
                    switch (value)
                    {
                        case FolderDataType.None:
                            ScAttributes = (ScAttributes) & ~SoftricityAttribs.AppData;
                            ScAttributes = (ScAttributes) & ~SoftricityAttribs.UserData;
                            break;
                        case FolderDataType.AppData:
                            ScAttributes = (ScAttributes) & ~SoftricityAttribs.UserData;
                            ScAttributes = (ScAttributes) | SoftricityAttribs.AppData;
                            break;
                        case FolderDataType.UserData:
                            ScAttributes = (ScAttributes) & ~SoftricityAttribs.AppData;
                            ScAttributes = (ScAttributes) | SoftricityAttribs.UserData;
                            break;

                        default:
                            // This is reached only for a value other than None, AppData or
                            // UserData, and it leaves ScAttributes unchanged.
                            throw new NotImplementedException(string.Format("Folder data type inavalid value of \"{0}\"", value));
                    }
                    // The cache is updated after the flags, so the getter and ScAttributes agree
                    // when listeners react to the change event.
                    _folderDataType = value;
                    RaisePropertyChanged("FolderDataType");
                }

            }
        }

        private bool _isExpanded;
        /// <summary>
        /// Change notification is raised only when the value actually changes.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    RaisePropertyChanged("IsExpanded");
                }
            }
        }

        public bool Specific { get; set; }

        private ListCollectionView _directories;
        /// <summary>
        /// An empty view is refreshed before it is returned. This picks up children added with
        /// refresh set to false, but only while the view still shows nothing. A non-empty view is
        /// returned as it is.
        /// </summary>
        public ListCollectionView Directories
        {
            get
            {
                if (_directories.Count == 0)
                {
                    _directories.Refresh();
                }
                return _directories;
            }
        }

        private ListCollectionView _files;
        public ListCollectionView Files
        {
            get
            {
                if (_files.Count == 0)
                {
                    _files.Refresh();
                }
                return _files;
            }
        }

        /// <summary>
        /// This single list backs both views. Adding to it directly skips setting Parent and leaves
        /// the views stale until a refresh.
        /// </summary>
        public List<SftFileSystemEntity> FileSystemEntity { get; set; }

        /// <summary>
        /// Both views wrap the same list and sort by Name. They split it on the Directory bit using
        /// HasFlag, so an entry with Directory plus other attribute bits still lands in the folder
        /// view.
        /// </summary>
        public SftDirEntity()
        {
            FileSystemEntity = new List<SftFileSystemEntity>();
            _directories = new ListCollectionView(FileSystemEntity);
            _directories.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
            _directories.Filter = (k) =>
            {
                return ((SftFileSystemEntity)k).FsAttributes.HasFlag(FileAttributes.Directory);
            };

            _files = new ListCollectionView(FileSystemEntity);
            _files.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
            _files.Filter = (k) =>
            {
                return !((SftFileSystemEntity)k).FsAttributes.HasFlag(FileAttributes.Directory);
            };
            Specific = false;
        }

        /// <summary>
        /// The count is computed anew on every read by walking the whole subtree.
        /// </summary>
        public ulong FoldersCount
        {
            get
            {
                return CountSubFolders();
            }
        }

        /// <summary>
        /// The match is FsAttributes equal to Directory alone, unlike the HasFlag test in the
        /// views, so a folder whose attributes carry extra bits is not counted or descended into.
        /// Example: two subfolders, one of which holds three subfolders, gives 2 + 3 = 5.
        /// </summary>
        private ulong CountSubFolders()
        {
            var subFolders = FileSystemEntity.FindAll((r) => r.FsAttributes == FileAttributes.Directory);
            ulong subFoldersSize = (ulong)subFolders.Count;
            foreach (SftDirEntity dir in subFolders)
            {
                subFoldersSize += dir.FoldersCount;
            }
            return subFoldersSize;
        }

        public ulong FilesCount
        {
            get
            {
                return CountFiles();
            }
        }

        /// <summary>
        /// Every child whose attributes are not exactly Directory counts as a file, then the counts
        /// from exact-Directory subfolders are added. Example: two files here plus a subfolder
        /// holding four files gives 6.
        /// </summary>
        private ulong CountFiles()
        {
            var subFolders = FileSystemEntity.FindAll((r) => r.FsAttributes == FileAttributes.Directory);
            var subFilesFound = FileSystemEntity.FindAll((r) => r.FsAttributes != FileAttributes.Directory);
            ulong subFilesSize = (ulong)subFilesFound.Count;
            foreach (SftDirEntity dir in subFolders)
            {
                subFilesSize += dir.FilesCount;
            }
            return subFilesSize;
        }

        /// <summary>
        /// The entry is removed by equality from the list, and only the file view is refreshed. Any
        /// exception thrown by the refresh is caught and ignored, so the removal stands either way.
        /// </summary>
        public void RemoveFile(SftFileSystemEntity selectedFile)
        {
            FileSystemEntity.Remove(selectedFile);
            try
            {
                _files.Refresh();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Both views are refreshed because the entry may be a file or a folder. A SftDirEntity
        /// argument resolves to this overload.
        /// </summary>
        public void AddFile(SftFileSystemEntity newFile, bool refresh = true)
        {
            newFile.Parent = this;
            FileSystemEntity.Add(newFile);
            if (refresh)
            {
                _files.Refresh();
                _directories.Refresh();
            }
        }

        /// <summary>
        /// An argument whose static type is SftFileEntity resolves here, so only the file view is
        /// refreshed.
        /// </summary>
        public void AddFile(SftFileEntity newFile, bool refresh = true)
        {
            newFile.Parent = this;
            FileSystemEntity.Add(newFile);
            if (refresh)
            {
                _files.Refresh();
            }
        }

        /// <summary>
        /// The index places the entry in the underlying list only. The views still sort by Name,
        /// but list order decides which file GetFirstFile returns. List.Insert throws if index is
        /// below zero or above Count.
        /// </summary>
        public void AddFile(int index, SftFileEntity newFile, bool refresh = true)
        {
            newFile.Parent = this;
            FileSystemEntity.Insert(index, newFile);
            if (refresh)
            {
                _files.Refresh();
            }
        }

        /// <summary>
        /// Only the folder view is refreshed. With refresh false, the caller must refresh later,
        /// for example after a batch of adds.
        /// </summary>
        public void AddFolder(SftDirEntity dirItem, bool refresh = true)
        {
            dirItem.Parent = this;
            FileSystemEntity.Add(dirItem);
            if (refresh)
            {
                _directories.Refresh();
            }
        }

        /// <summary>
        /// OrderBy on IsDirectory is stable and puts non-folders first, so every direct file is
        /// tried in list order before any folder is searched. The search is depth-first and returns
        /// null when the subtree holds no file.
        /// </summary>
        public SftFileEntity GetFirstFile()
        {
            foreach (SftFileSystemEntity item in FileSystemEntity.OrderBy(item => item.IsDirectory))
            {
                if (item is SftFileEntity)
                {
                    return item as SftFileEntity;
                }
                // Folders are explored in turn until one of them holds a file.
                SftFileEntity found = (item as SftDirEntity).GetFirstFile();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Children are matched by name with an exact, case-sensitive comparison, not by reference,
        /// so every child with that name goes, files included. The file view is not refreshed here.
        /// </summary>
        public void RemoveDir(ref SftDirEntity item)
        {
            string name = item.Name;
            FileSystemEntity.RemoveAll((r) => r.Name.Equals(name));
            // The folder view is rebuilt rather than refreshed, and a change of Directories is
            // raised so bindings pick up the new view.
            _directories = new ListCollectionView(FileSystemEntity);
            _directories.SortDescriptions.Add(new System.ComponentModel.SortDescription("Name", System.ComponentModel.ListSortDirection.Ascending));
            _directories.Filter = (k) =>
            {
                return ((SftFileSystemEntity)k).FsAttributes.HasFlag(FileAttributes.Directory);
            };
            _directories.Refresh();
            RaisePropertyChanged("Directories");
        }

        /// <summary>
        /// Searches depth-first from the given folder for the next name match and marks it
        /// selected. The isSelectedFolderChecked argument is shared by ref across the recursion.
        /// Until it becomes true, folder-name matches and file matches in unselected folders are
        /// ignored, so the search effectively resumes after the folder that is currently selected.
        /// It returns null when nothing matches.
        /// </summary>
        public SftFileSystemEntity FindNext(SftDirEntity selected, ref bool isSelectedFolderChecked, string text, bool searchFiles, bool searchDirecories, bool matchCase, bool matchWhole)
        {
            SftFileSystemEntity result = null;
            if (EntitiesContainer.Entities.FileSystem.IsSelected)
            {
                // we already know here if the treeview is selecte by the user , if so we won't make checks then
                isSelectedFolderChecked = true;
            }
            // With matchCase off, the comparison is culture-aware but ignores case.
            StringComparison stringComparer = matchCase ? System.StringComparison.CurrentCulture : System.StringComparison.CurrentCultureIgnoreCase;
            bool skipped = false;
            // Children are sorted by name, then by IsDirectory with a stable sort. Files therefore
            // come first in name order, then folders in name order.
            foreach (SftFileSystemEntity item in selected.FileSystemEntity.OrderBy(x => x.Name).ToList().OrderBy(x => x.IsDirectory).ToList())
            {
                /*
                 * search for folders 
                 * search in all the files that are in the current path
                 */
                if (item is SftDirEntity)
                {
                    // On a folder match, both the folder and its parent are marked selected.
                    // Nothing else is deselected.
                    if (isSelectedFolderChecked)
                    {
                        if (searchDirecories)
                        {
                            if (matchWhole)
                            {
                                if (item.Name.Equals(text, stringComparer))
                                {
                                    // select it
                                    selected.IsSelected = true;
                                    item.IsSelected = true;
                                    return item;
                                }
                            }
                            else
                            {
                                if (item.Name.IndexOf(text, stringComparer) >= 0)
                                {
                                    selected.IsSelected = true;
                                    item.IsSelected = true;
                                    return item;
                                }
                            }
                        }
                    }
                }

                // A file match in a folder that is not selected selects that folder. It then
                // clears IsSelected on every child of the folder, folders included, before
                // selecting the file.
                if (((item is SftFileEntity) && (!selected.IsSelected)))
                {
                    if (searchFiles)
                    {
                        // search in all the files that are in the current path
                        if (isSelectedFolderChecked)
                            if (matchWhole)
                            {
                                if (item.Name.Equals(text, stringComparer))
                                {
                                    // select it
                                    selected.IsSelected = true;
                                    selected.setFilesSelection(false);
                                    item.IsSelected = true;
                                    return item;
                                }
                            }
                            else if (item.Name.IndexOf(text, stringComparer) >= 0)
                            {
                                selected.IsSelected = true;
                                selected.setFilesSelection(false);
                                item.IsSelected = true;
                                return item;
                            }
                    }
                }

                // This handles files in a selected folder. If one file is already selected,
                // matches are ignored until the walk passes it, and the next match then wins.
                // Example: a.txt, b.txt and c.txt with b.txt selected, searching "txt": a.txt is
                // passed over, b.txt sets skipped, and c.txt is selected while b.txt is cleared.
                if ((item is SftFileEntity) && selected.IsSelected)
                {
                    if (searchFiles)
                    {
                        if (selected.hasSelectedFiles())
                        {
                            // if a file is already selected , contine to next one.
                            if (skipped)
                            {
                                if (matchWhole)
                                {
                                    if (item.Name.Equals(text, stringComparer))
                                    {
                                        // select it
                                        selected.setFilesSelection(false);
                                        item.IsSelected = true;
                                        return item;
                                    }
                                }
                                else if (item.Name.IndexOf(text, stringComparer) >= 0)
                                {
                                    selected.setFilesSelection(false);
                                    item.IsSelected = true;
                                    return item;
                                }
                            }
                        }


                        if ((selected.hasSelectedFiles()) && (!skipped))
                        {
                            if (item.IsSelected)
                            {
                                skipped = true;
                                continue;
                            }
                        }
                        else if (!selected.hasSelectedFiles())
                        {
                            if (matchWhole)
                            {
                                if (item.Name.Equals(text, stringComparer))
                                {
                                    // select it
                                    selected.setFilesSelection(false);
                                    item.IsSelected = true;
                                    return item;
                                }
                            }
                            else if (item.Name.IndexOf(text, stringComparer) >= 0)
                            {
                                selected.setFilesSelection(false);
                                item.IsSelected = true;
                                return item;
                            }
                        }
                    }
                }

                // The search descends into each subfolder in turn. Passing a selected folder turns
                // matching on for everything after it, and the flag stays on when the recursion
                // returns.
                if (item is SftDirEntity)
                {
                    // go  to the subdirs
                    if (item.IsSelected)
                    {
                        isSelectedFolderChecked = true;
                    }
                    result = FindNext((SftDirEntity)item, ref isSelectedFolderChecked, text, searchFiles, searchDirecories, matchCase, matchWhole);
                    if (result != null)
                    {
                        return result;
                    }
                }
            } // end foreach

            return result;
        }

        /// <summary>
        /// Searches folders depth-first and returns the first whose FullName equals the path
        /// exactly, with case counted. Each folder is checked before its own subfolders, and
        /// folders with a null FullName are never matched.
        /// </summary>
        public SftDirEntity FindByFullPath(string fullPath)
        {
            foreach (var dir in FileSystemEntity.FindAll(item => item.IsDirectory))
            {
                if ((dir.FullName != null) && dir.FullName.Equals(fullPath))
                {
                    return dir as SftDirEntity;
                }

                SftDirEntity result = (dir as SftDirEntity).FindByFullPath(fullPath);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Direct files are compared first, ignoring case, and then each subfolder is searched in
        /// turn. The result is null if nothing matches.
        /// </summary>
        public SftFileEntity FindFileByFullName(string fullName)
        {
            SftFileEntity result = null;
            foreach (var dir in this.FileSystemEntity.FindAll(item => !item.IsDirectory))
            {
                if (dir.FullName.Equals(fullName, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return dir as SftFileEntity;
                }
            }
            foreach (var d in this.FileSystemEntity.FindAll(item => item.IsDirectory))
            {
                result = (d as SftDirEntity).FindFileByFullName(fullName);
                if (result != null)
                {
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// First walks down from the root one backslash-separated part at a time, matching folder
        /// names exactly. Example: "A\B" finds the root's folder A, then A's folder B. If that walk
        /// fails, the root is searched by folder FullName. A non-empty file name is then looked up
        /// among that folder's direct files. If still nothing is found, the whole tree is searched
        /// by path + "\" + file, ignoring case.
        /// </summary>
        public SftFileSystemEntity FindByPath(string path, string file)
        {
            string[] fullpathParts = path.Split('\\');
            SftFileSystemEntity el = EntitiesContainer.Entities.FileSystem;

            // try to find it using partial path using concatenation from root
            foreach (string part in fullpathParts)
            {
                el = ((SftDirEntity)el).FileSystemEntity.Find(item => item.Name.Equals(part) && item.IsDirectory);
                if (el == null)
                {
                    break;
                }
            }

            // if not found try to find it using full path faster method but using to longer memory
            if (el == null)
            {
                el = EntitiesContainer.Entities.FileSystem;
                el = ((SftDirEntity)el).FindByFullPath(path);
            }

            // now try to find the file in this dir.
            if (!string.IsNullOrEmpty(file) && el != null)
            {
                el = ((SftDirEntity)el).FileSystemEntity.Find(item => item.Name.Equals(file) && !item.IsDirectory);
            }

            if (el == null)
            {
                el = EntitiesContainer.Entities.FileSystem;
                el = ((SftDirEntity)el).FindFileByFullName(path + @"\" + file);
            }
            return el;
        }

        /// <summary>
        /// Only direct children are looked at. A selected file deeper down does not count.
        /// </summary>
        private bool hasSelectedFiles()
        {
            IEnumerable<SftFileSystemEntity> files = from item in FileSystemEntity
                                                     where (item is SftFileEntity) && item.IsSelected
                                                     select item;

            if (files.ToList().Count >= 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// IsSelected is set on every direct child, folders included. Deeper levels are left alone.
        /// </summary>
        public void setFilesSelection(bool b)
        {
            foreach (SftFileSystemEntity item in FileSystemEntity)
            {
                item.IsSelected = b;
            }
        }

        /// <summary>
        /// This is enabled at the root and otherwise only while the parent is not overridden.
        /// </summary>
        public bool IsOverridenCheckBoxEnabled
        {
            get
            {
                if (Parent == null)
                {
                    return true;
                }
                else
                {
                    return !Parent.Overriden;
                }
            }
        }
    }
}
