/*
 * Holds the shared package model in static state: Entities, with a file-system tree and a registry
 * tree, plus a list of OSD packages. The search helpers flatten these trees recursively and then
 * filter by name. The extraction methods either walk the entity tree or the parser's flat dirmap
 * entries, compute a target directory per file and hand it to sftParser.SaveFile. Every extraction
 * loop polls BgWorkersSft.ThreadCancel before each entry. The factory methods build new directory
 * and file entities that inherit mapping settings from a parent. Entities and OsdFiles must be
 * assigned before any of these methods runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tordadex.Sft.Process;
using Tordadex.Sft.Utils;
using Tordadex.Sft.WpfHelpers;
using Tordadex.Sft.Threading;
using System.IO;
using Tordadex.Sft.Process.OSD;
using FileAttributes = System.IO.FileAttributes;

namespace Tordadex.Sft
{
    public static class EntitiesContainer
    {

        #region Properties

        /// <summary>
        /// Every folder, file and key helper reads this; while it is null, those helpers throw
        /// NullReferenceException.
        /// </summary>
        public static SftEntities Entities { get; set; }

        /// <summary>
        /// Never initialized in this class, so AddOSD needs it assigned first.
        /// </summary>
        public static List<SoftPkg> OsdFiles { get; set; }

        #endregion

        #region Folders
        /// <summary>
        /// Searches all descendants of the file-system root, not the root itself, comparing only
        /// the last path segment, case-insensitively. Entries with an empty FullName are skipped.
        /// For example, FullName C:\Pkg\VFS\Windows matches "windows".
        /// </summary>
        public static List<SftDirEntity> GetDirectoriesByName(string directoryName)
        {
            var dirList = GetAllSubDirectories(Entities.FileSystem);
            

            return dirList.Where(a => !string.IsNullOrEmpty(a.FullName) && Path.GetFileName(a.FullName).Equals(directoryName, StringComparison.CurrentCultureIgnoreCase)).ToList();
        }

        /// <summary>
        /// Unlike the directory search, this includes files lying directly in the root, because
        /// GetAllSubFiles adds a directory's own files first.
        /// </summary>
        public static List<SftFileEntity> GetFilesByName(string fileName)
        {
            var fileList = GetAllSubFiles(Entities.FileSystem);
            return fileList.Where(a => !string.IsNullOrEmpty(a.FullName) && Path.GetFileName(a.FullName).Equals(fileName, StringComparison.CurrentCultureIgnoreCase)).ToList();
        }

        public static void AddOSD(SoftPkg osd)
        {
            OsdFiles.Add(osd);
        }

        /// <summary>
        /// Depth-first pre-order: each subdirectory is added just before all of its descendants.
        /// The starting directory is not included.
        /// </summary>
        public static List<SftDirEntity> GetAllSubDirectories(SftDirEntity mainDirectory)
        {
            List<SftDirEntity> entities = new List<SftDirEntity>();

            List<SftFileSystemEntity> subDir = mainDirectory.FileSystemEntity.Where(a => a is SftDirEntity).ToList();
            foreach (SftDirEntity dir in subDir)
            {
                entities.Add(dir);
                entities.AddRange(GetAllSubDirectories(dir));
            }
            return entities;
        }

        /// <summary>
        /// Collects this directory's files first, then recurses into each subdirectory in list
        /// order.
        /// </summary>
        public static List<SftFileEntity> GetAllSubFiles(SftDirEntity mainDirectory)
        {
            List<SftFileEntity> entities = new List<SftFileEntity>();

            List<SftFileSystemEntity> subFiles = mainDirectory.FileSystemEntity.Where(a => a is SftFileEntity).ToList();
            foreach (SftFileEntity dir in subFiles)
            {
                entities.Add(dir);
            }
            List<SftFileSystemEntity> subDir = mainDirectory.FileSystemEntity.Where(a => a is SftDirEntity).ToList();
            foreach (SftDirEntity dir in subDir)
            {
                entities.AddRange(GetAllSubFiles(dir));
            }
            return entities;
        }

        /// <summary>
        /// The package path is the first root child's FullName cut at its last backslash; for
        /// example, C:\Out\Pkg\a.txt gives C:\Out\Pkg. It throws if the root has no children or
        /// that name has no backslash. Files are saved back to their own directories. It returns
        /// true even after cancellation.
        /// </summary>
        public static bool ExtractFiles(SftParser sftParser)
        {
            string packagePath = Entities.FileSystem.FileSystemEntity[0].FullName.Substring(0, Entities.FileSystem.FileSystemEntity[0].FullName.LastIndexOf("\\"));
            BindingHelper.Instance.ExtractedFilesPathes.Add(packagePath);
            SaveSftSubDirsEntities(Entities.FileSystem, sftParser);



            return true;
        }


        /// <summary>
        /// Rebuilds the tree under the given path instead of each file's own location; it returns
        /// true regardless of what was saved.
        /// </summary>
        public static bool ExtractFiles(SftParser sftParser, string path)
        {
            SaveSftSubDirsEntities(Entities.FileSystem, sftParser, path);

            return true;
        }

        /// <summary>
        /// Each file's target directory is path plus the tail of FullName, starting at the first
        /// "VFS" match or else at AssetDir, minus the file name. For example, with path D:\Out,
        /// C:\Pkg\VFS\Sys\a.dll gives D:\Out\VFS\Sys. Files matching neither are skipped.
        /// </summary>
        public static void SaveSftSubDirsEntities(SftDirEntity Dir, SftParser sftParser, string path)
        {
            foreach (SftFileSystemEntity file in Dir.FileSystemEntity)
            {
                // Returning here leaves only this level; each enclosing level checks again before
                // its next entry and returns as well.
                if (BgWorkersSft.ThreadCancel())
                {
                    return;
                }

                if (file is SftFileEntity)
                {
                    if (string.IsNullOrEmpty(file.FullName))
                    {
                        continue;
                    }

                    // The match is a plain substring search, so "VFS" inside any folder or file
                    // name also counts.
                    int index = file.FullName.IndexOf("VFS", StringComparison.CurrentCultureIgnoreCase);
                    string newPath = string.Empty;

                    if (index >= 0)
                    {
                        newPath = Path.Combine(path, file.FullName.Substring(index));
                    }
                    else
                    {
                        index = file.FullName.IndexOf(BindingHelper.Instance.AssetDir, StringComparison.CurrentCultureIgnoreCase);
                        if (index < 0)
                        {
                            continue;
                        }

                        newPath = Path.Combine(path, file.FullName.Substring(index));
                    }

                    // A rooted tail would make Path.Combine drop path, and a ".." segment would
                    // climb above it, so such files are skipped.
                    if (HasParentSegment(file.FullName.Substring(index)))
                    {
                        continue;
                    }

                    // Cuts off the final segment, the file name, so SaveFile receives a directory.
                    if (newPath.LastIndexOf("\\") >= 0)
                    {
                        newPath = newPath.Substring(0, newPath.LastIndexOf("\\"));
                    }


                    // Files with an empty Id are not passed to SaveFile.
                    if (file.Id != Guid.Empty)
                    {
                        sftParser.SaveFile(newPath, file.Id);
                    }
                }

                if (file is SftDirEntity)
                {
                    SaveSftSubDirsEntities((SftDirEntity)file, sftParser, path);
                }
            }
        }

        /// <summary>
        /// Saves each file into the directory part of its own FullName; names with no backslash are
        /// skipped.
        /// </summary>
        public static void SaveSftSubDirsEntities(SftDirEntity Dir, SftParser sftParser)
        {
            foreach (SftFileSystemEntity file in Dir.FileSystemEntity)
            {
                if (BgWorkersSft.ThreadCancel())
                {
                    return;
                }

                if (file is SftFileEntity)
                {
                    // Without a backslash, LastIndexOf returns -1 and the Substring below would
                    // throw.
                    if (string.IsNullOrEmpty(file.FullName) || file.FullName.LastIndexOf("\\") < 0)
                    {
                        continue;
                    }
                    string Path = file.FullName.Substring(0, file.FullName.LastIndexOf("\\"));
                    if (file.Id != Guid.Empty)
                    {
                        sftParser.SaveFile(Path, file.Id);
                    }
                }

                if (file is SftDirEntity)
                {
                    SaveSftSubDirsEntities((SftDirEntity)file, sftParser);
                }
            }
        }

        /// <summary>
        /// The first dirmap entry is the root; its LongName must be a single plain segment or the
        /// method returns false. It throws if DirmapEntryData is empty. Recursion starts from the
        /// root's ID under packagePath\LongName.
        /// </summary>
        public static bool ExtractFiles(string packagePath, SftParser sftParser)
        {
            if (!IsEntryName(sftParser.SftFile.DirmapEntryData[0].LongName))
            {
                return false;
            }

            SaveSftSubDirsEntities(
                sftParser.SftFile.DirmapEntryData[0].ID.ToString(),
                Path.Combine(packagePath, sftParser.SftFile.DirmapEntryData[0].LongName),
                sftParser);
            return true;
        }

        /// <summary>
        /// Rebuilds the dirmap subtree whose entries have ParentID equal to ParentID, comparing
        /// both as strings case-insensitively. Each level scans the whole entry list.
        /// </summary>
        static void SaveSftSubDirsEntities(string ParentID, string packagePath, SftParser sftParser)
        {
            var data = sftParser.SftFile.DirmapEntryData.ToList().Where(p => p.ParentID.ToString().Equals(ParentID, StringComparison.CurrentCultureIgnoreCase));
            // No directory is created for any path containing SoftGridUserSettings; for others it
            // is created even if no file lands in it.
            if (!(packagePath.Contains("SoftGridUserSettings")))
            {
                Directory.CreateDirectory(packagePath);
            }


            foreach (DirmapEntry file in data.ToList())
            {
                if (BgWorkersSft.ThreadCancel())
                {
                    return;
                }
                // Entries whose names are empty, dot segments or contain separators are skipped,
                // so Path.Combine stays one level below packagePath.
                if (!IsEntryName(file.LongName))
                {
                    continue;
                }
                if (file.Type == DirmapEntryTypes.Directory)
                {
                    SaveSftSubDirsEntities(file.ID.ToString(), Path.Combine(packagePath, file.LongName), sftParser);
                }
                else
                {
                    // Entries named osguard.cp are never saved.
                    if (!file.LongName.Equals("osguard.cp", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Strips the mount prefix up to VFS and splits the rest. For example,
                        // \??\%SFT_MNT%\App\VFS\Sys\Bin gives Sys and Bin, then %Sys%\Bin, which
                        // GetStandartFolderPath resolves.
                        var dirs = packagePath.Replace(
                            "\\??\\%SFT_MNT%\\" + sftParser.SftFile.DirmapEntryData[0].LongName + "\\VFS\\", "")
                            .Split("\\".ToCharArray());

                        string standartPath = "";
                        standartPath = "%" + dirs[0] + "%";
                        for (int i = 1; i < dirs.Length; i++)
                        {
                            standartPath += @"\" + dirs[i];
                        }
                        standartPath = SpecialFolders.GetStandartFolderPath(standartPath);

                        // For files outside both the VFS and SoftGridUserSettings areas of the
                        // root, the mount prefix of packagePath is replaced with
                        // SpecialFolders.SftMnt instead.
                        if (
                            !(packagePath + "\\" + file.LongName).Contains("\\??\\%SFT_MNT%\\" + sftParser.SftFile.DirmapEntryData[0].LongName + "\\VFS")
                            &&
                            !(packagePath + "\\" + file.LongName).Contains("\\??\\%SFT_MNT%\\" + sftParser.SftFile.DirmapEntryData[0].LongName + "\\SoftGridUserSettings"))
                        {
                            standartPath = packagePath.Replace(
                            "\\??\\%SFT_MNT%\\", SpecialFolders.SftMnt);
                        }
                        sftParser.SaveFile(standartPath, file.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only one non-empty path segment: "." and ".." (after trimming) and any name with
        /// \, / or : are rejected; for example, ..\x and C:x fail.
        /// </summary>
        private static bool IsEntryName(string name)
        {
            return !string.IsNullOrEmpty(name)
                && name.Trim() != "."
                && name.Trim() != ".."
                && name.IndexOfAny(new[] { '\\', '/', ':' }) < 0;
        }

        /// <summary>
        /// True for rooted paths or any segment equal to ".." after trimming; VFS\..\a is true,
        /// VFS\a..b is false.
        /// </summary>
        private static bool HasParentSegment(string relativePath)
        {
            return Path.IsPathRooted(relativePath)
                || relativePath.Split('\\', '/').Any(s => s.Trim() == "..");
        }

        #endregion



        /// <summary>
        /// Takes the name and FullName from dirInfo if given, else a free NewFolder name under the
        /// parent's FullName. Mapping flags, ScAttributes and Specific are copied from the parent,
        /// and MapTo extends the parent's MapTo. The new entity is not added to parentDir.
        /// </summary>
        public static SftDirEntity GetNewDir(SftDirEntity parentDir, DirectoryInfo dirInfo = null)
        {
            SftDirEntity dir = new SftDirEntity();
            dir.Name = (dirInfo == null) ? GetNewFolderName(parentDir) : dirInfo.Name;
            dir.Cp = null;
            dir.ArgList = new List<DiffSettings.Argument>();
            dir.FsAttributes = FileAttributes.Directory;
            dir.FullName = (dirInfo == null) ? (parentDir.FullName + @"\" + dir.Name) : (dirInfo.FullName);
            dir.IsMapped = parentDir.IsMapped;
            dir.MapTo = parentDir.MapTo + @"\" + dir.Name;
            dir.ScAttributes = parentDir.ScAttributes;
            dir.ShIcon = null;
            dir.ShortName = SpecialFolders.GetShortName(dir.Name);
            dir.ShTarget = null;
            dir.ShWorkingDir = null;
            dir.Specific = parentDir.Specific;

            return dir;
        }

        /// <summary>
        /// Same as the other overload but with an explicit name; it returns null for a null or
        /// empty name instead of generating one.
        /// </summary>
        public static SftDirEntity GetNewDir(SftDirEntity parentDir, string dirName)
        {
            if (string.IsNullOrEmpty(dirName))
            {
                return null;
            }
            SftDirEntity dir = new SftDirEntity();
            dir.Name = dirName;
            dir.Cp = null;
            dir.ArgList = new List<DiffSettings.Argument>();
            dir.FsAttributes = FileAttributes.Directory;
            dir.FullName = parentDir.FullName + @"\" + dirName;
            dir.IsMapped = parentDir.IsMapped;
            dir.MapTo = parentDir.MapTo + @"\" + dirName;
            dir.ScAttributes = parentDir.ScAttributes;
            dir.ShIcon = null;
            dir.ShortName = SpecialFolders.GetShortName(dirName);
            dir.ShTarget = null;
            dir.ShWorkingDir = null;
            dir.Specific = parentDir.Specific;

            return dir;
        }

        /// <summary>
        /// FullName keeps the given disk path, not one under the parent. OpenRead opens the file
        /// now, throws if it is missing, and the stream stays open in the entity.
        /// </summary>
        public static SftFileEntity GetNewFile(string fileName, SftDirEntity parentDir)
        {
            SftFileEntity sftFile = new SftFileEntity();
            FileInfo fi = new FileInfo(fileName);
            sftFile.FullName = fileName;
            sftFile.FileStream = fi.OpenRead();
            sftFile.FsAttributes = fi.Attributes;
            sftFile.MapTo = parentDir.MapTo + @"\" + fi.Name;
            sftFile.Name = fi.Name;
            sftFile.Size = fi.Length;
            sftFile.ShortName = SpecialFolders.GetShortName(fi.Name);
            sftFile.ArgList = new List<DiffSettings.Argument>();
            sftFile.IsMapped = parentDir.IsMapped;

            sftFile.ScAttributes = SoftricityAttribs.Override;
            if (
                fi.Extension.Equals(".exe", StringComparison.CurrentCultureIgnoreCase) ||
                fi.Extension.Equals(".dll", StringComparison.CurrentCultureIgnoreCase))
            {
                // Override is already set, so this adds Isolated for .exe and .dll files in any
                // letter case; for example, SETUP.EXE gets Override|Isolated.
                sftFile.ScAttributes |= SoftricityAttribs.Override | SoftricityAttribs.Isolated;
            }
            else
            {
                // Every other extension gets Override|Merge.
                sftFile.ScAttributes |= SoftricityAttribs.Override | SoftricityAttribs.Merge;
            }

            return sftFile;
        }

        /// <summary>
        /// Tries NewFolder, then NewFolder(0), NewFolder(1) and so on, until no child has that
        /// name, ignoring case. With NewFolder and NewFolder(0) taken, the result is NewFolder(1).
        /// </summary>
        private static string GetNewFolderName(SftDirEntity dir)
        {
            string newFolderName = "NewFolder";
            int index = 0;
            while (dir.FileSystemEntity.Find(a => a.Name.Equals(newFolderName, StringComparison.CurrentCultureIgnoreCase)) != null)
            {
                newFolderName = "NewFolder(" + index + ")";
                index++;
            }

            return newFolderName;
        }

        /// <summary>
        /// Returns the first i from 0 for which path_i does not exist on disk; if C:\x_0 exists and
        /// C:\x_1 does not, the result is 1.
        /// </summary>
        private static int GetNewFolderNumber(string path)
        {
            int i = 0;
            while (Directory.Exists(path + "_" + i))
            {
                i++;
            }

            return i;
        }


        /// <summary>
        /// The registry root comes first, followed by all its descendant keys in depth-first
        /// pre-order.
        /// </summary>
        public static List<SftKeyEntity> GetAllKeys()
        {
            List<SftKeyEntity> keys = new List<SftKeyEntity>();
            keys.Add(Entities.Register);
            keys.AddRange(GetAllSubKeys(Entities.Register));
            return keys;
        }


        /// <summary>
        /// Only SftKeyEntity children are followed; other register entities are filtered out, and
        /// the starting key is excluded.
        /// </summary>
        public static List<SftKeyEntity> GetAllSubKeys(SftKeyEntity mainKey)
        {

            List<SftKeyEntity> keys = new List<SftKeyEntity>();

            List<SftRegisterEntity> subKeys = mainKey.RegisterEntities.Where(a =>
                a is SftKeyEntity).ToList();
            foreach (SftKeyEntity subKey in subKeys)
            {
                keys.Add(subKey);
                keys.AddRange(GetAllSubKeys(subKey));
            }
            return keys;
        }


    }
}
