/*
 * Turns a diff document of nested "dir" and "file" elements into directory and file records in DB.
 * It checks the root, runs DirectoryParser.Parsing and hands the document to the custom-dir parser
 * factory. Then it makes four passes in order: empty folders for the search table, directories
 * whose SubDir is missing or "1", directories whose SubDir is "0", and a loop that pulls missing
 * parent directories from the MSI template. The last step needs the records the first three add.
 * Custom actions, user-part removal and permissions run only after the directory table is
 * complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using BusinessLayer.Common.Utils;
using BusinessLayer.Configurations;
using log4net;
using MSILayer.ColumnDataTypes;
using ZetaLongPaths;

namespace BusinessLayer.Tables.Core.Directory.ParseStrategies
{
    /// <summary>
    /// Directory parse strategy that plugs the MSI-generator custom-dir parser factory into
    /// DirectoryBase and supplies the OnParse sequence.
    /// </summary>
    internal class MsiGeneratorDirectoryParseStrategy : DirectoryBase
    {
        #region Fields
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        public MsiGeneratorDirectoryParseStrategy()
        {
            // The factory must exist before OnParse runs, because OnParse passes it the document
            // before any directory pass.
            _customDirParserFactory = new BusinessLayer.Tables.Core.Directory.CustomDirParsing.Factories.MsiGeneratorCustomDirParserFactory();
        }

        #region Methods
        /// <summary>
        /// Throws InvalidOperationException when the document has no root; otherwise every pass
        /// reads only "dir" descendants of the root.
        /// </summary>
        protected override void OnParse(XDocument document)
        {
            if (document.Root == null)
                throw new InvalidOperationException(BusinessLayer.Common.Messaging.Messages.GetText("EXCEPTION_DIFFFILE_ROOT"));

            DirectoryParser.Parsing(document);

            _customDirParserFactory.SetParseDocument(document);

            // The query below is lazy and runs inside the foreach. A child with no "incl" counts
            // as "0", so only children with incl="1" block selection. Example: a dir with incl="1"
            // and si="2" whose only file has incl="0" is selected; if that file has incl="1", it
            // is not.
            Log.DebugFormat("--->>> before initialize dirsToCreate variable ------->>>>>>");
            // 1. Handling the case of App Search folders
            var dirsToCreate = from element in document.Root.Descendants("dir")
                               let siAttribute = element.Attribute("si")
                               let inclAttribute = element.Attribute("incl")
                               let hasChildrenFiles = element.Elements("file").Any(xElement => (xElement.Attribute("incl") ?? new XAttribute("incl", "0")).Value == "1")
                               let hasChildrenDirs = element.Elements("dir").Any(xElement => (xElement.Attribute("incl") ?? new XAttribute("incl", "0")).Value == "1")
                               where inclAttribute != null && inclAttribute.Value == "1" &&
                                     siAttribute != null && siAttribute.Value == "2"
                               &&
                               (!hasChildrenFiles && !hasChildrenDirs)
                               select element;
            Log.DebugFormat("--->>> after initialize dirsToCreate variable ------->>>>>>");

            Log.DebugFormat("--->>> before \"foreach (var dir in dirsToCreate)\" ------->>>>>>");
            // Create directories which serves as an entries of App Search table
            foreach (var dir in dirsToCreate)
            {
                // Checked once per selected element, so when AddFiles is not applied, the elements
                // are still enumerated but nothing is added.
                if (DB.IsOptionApplied(TransformUpdate.AddFiles))
                {
                    // These four attributes must be present; a missing one throws
                    // NullReferenceException, and this pass has no try/catch.
                    var dirId = dir.Attribute("Directory_id").Value;
                    var dirParent = dir.Attribute("Directory_Parent").Value;
                    var defDir = dir.Attribute("DefaultDir").Value;
                    var dirPath = dir.Attribute("FullPath").Value;
                    // Any present value other than "0" means per-user; an absent attribute means
                    // not per-user.
                    var perUser = dir.Attribute("PerUser") != null &&
                                  dir.Attribute("PerUser").Value != "0";
                    // Only the exact value "1" marks an MSI directory.
                    var msiDir = dir.Attribute("msi_dir") != null && dir.Attribute("msi_dir").Value.CompareTo("1") == 0;
                    // A per-user folder is skipped only when the current profile excludes empty
                    // user folders. Example: PerUser="1" with ExcludeEmptyUserFolder on is not
                    // added; PerUser="0" is always added.
                    if (!perUser || !ProfileConfiguration.CurrentProfile.ExcludeEmptyUserFolder)
                    {
                        AddEmptyFolder(dirId, dirParent, defDir, dirPath, perUser, msiDir);
                        Log.DebugFormat("------>>> inside \"foreach (var dir in dirsToCreate)\" => dirId = {0}; dirParent = {1}; defDir = {2}; dirPath = {3} ", dirId,dirParent,defDir,dirPath);
                    }
                }
            }
            Log.DebugFormat("--->>> after \"foreach (var dir in dirsToCreate)\" ------->>>>>>");

            // Pass 2 takes included dirs whose SubDir is absent or "1" and whose CustomDir is not
            // "2". CustomDir "1" is kept and becomes IsCustomDir, and pass 3 takes only SubDir
            // "0", so no dir is in both passes.
            Log.DebugFormat("--->>> before Create directories region ------->>>>>>");
            // 2. Handling the case of SubDirs=on folders
            var query = from dir in document.Root.Descendants("dir")
                        let inclInitial = dir.Attribute("incl")
                        let isSubDirs = dir.Attribute("SubDir")
                        let hasCustomDir = dir.Attribute("CustomDir") != null
                                           && dir.Attribute("CustomDir").Value.CompareTo("2") == 0
                        where inclInitial != null && inclInitial.Value.CompareTo("1") == 0 &&
                              (isSubDirs == null || isSubDirs.Value == "1") && !hasCustomDir
                        select new { dir, state = dir.Attribute("si") };

            // The projection is lazy. A non-numeric CompAttr (Convert.ToInt16) or an unknown si
            // value (Enum.Parse) throws when ToArray runs, which is outside the per-directory
            // try/catch. An absent si becomes State.NA.
            var selectResult = query.Select(a => new DirInfo()
            {
                Path = a.dir.Attribute("FullPath").Value,
                DirectoryId = a.dir.Attribute("Directory_id").Value,
                DirectoryParent = a.dir.Attribute("Directory_Parent").Value,
                DefDir = a.dir.Attribute("DefaultDir").Value,
                PerUser = a.dir.Attribute("PerUser") != null &&
                          a.dir.Attribute("PerUser").Value != "0",
                ShortDirName = a.dir.Attribute("ShortDirName") == null ? "" : a.dir.Attribute("ShortDirName").Value,
                PropertyName =
                    a.dir.Attribute("PropertyName") == null ? "" : a.dir.Attribute("PropertyName").Value,
                PropertyValue =
                    a.dir.Attribute("PropertyValue") == null ? "" : a.dir.Attribute("PropertyValue").Value,
                CompAttr =
                    Convert.ToInt16(a.dir.Attribute("CompAttr") == null ? "0" : a.dir.Attribute("CompAttr").Value),
                DirCustomAction = new CustomActionStruct() {
                    Action = a.dir.Attribute("CA_Action") == null ? "" : a.dir.Attribute("CA_Action").Value,
                    Type = a.dir.Attribute("CA_Type") == null ? "" : a.dir.Attribute("CA_Type").Value,
                    Source = a.dir.Attribute("CA_Source") == null ? "" : a.dir.Attribute("CA_Source").Value,
                    Target = a.dir.Attribute("CA_Target") == null ? "" : a.dir.Attribute("CA_Target").Value,
                    Condition = a.dir.Attribute("CA_Condition") == null ? "" : a.dir.Attribute("CA_Condition").Value,
                    Sequence = a.dir.Attribute("CA_Sequence") == null ? "" : a.dir.Attribute("CA_Sequence").Value
                },
                IsMsiDir = a.dir.Attribute("msi_dir") != null && a.dir.Attribute("msi_dir").Value.CompareTo("1") == 0,
                IsCustomDir =
                    a.dir.Attribute("CustomDir") != null ?
                    a.dir.Attribute("CustomDir").Value.CompareTo("1") == 0 : false,
                DirState = a.dir.Attribute("si") != null ? (State)Enum.Parse(typeof(State), a.dir.Attribute("si").Value) : State.NA,
                HasIncludedFiles = a.dir.Elements("file").Any(el =>
                {
                    // HasIncludedFiles is true when any direct "file" child has incl="1".
                    var fileAttributeIncl = el.Attribute("incl");
                    return fileAttributeIncl != null && fileAttributeIncl.Value == "1";
                }), 
                IsNeededForMST = DB.IsOptionApplied(TransformUpdate.AddFiles) && ((a.state != null && a.state.Value != "3") || a.dir.Elements("file").Any(el =>
                {
                    var fileAttributeIncl = el.Attribute("incl");
                    return fileAttributeIncl != null &&
                           fileAttributeIncl.Value == "1";
                })) ? true : a.dir.Elements("dir").Any(el =>
                {
                    // Because ?: binds loosest, IsNeededForMST is true when AddFiles is applied
                    // and the dir either has si other than "3" or an included file. Otherwise it
                    // falls back to this test, even when AddFiles is off: any direct child dir
                    // with incl="1" and si "1" or "2". Example: si="3", no included files, one
                    // child dir with incl="1" and si="2" gives true.
                    var fileAttributeIncl = el.Attribute("incl");
                    var fileAttributeSi = el.Attribute("si");
                    return fileAttributeIncl != null && fileAttributeSi != null &&
                           (fileAttributeIncl.Value == "1" && (fileAttributeSi.Value == "1" || fileAttributeSi.Value == "2"));
                }),
                    // make directories from System category is not needed
                Files = a.dir.Elements("file").Where(el =>
                {
                    // A file is kept only with incl="1", an si that is present and not "1", and an
                    // id not ending in ".lnk". Its "name" and "cp" must exist. A cp beginning with
                    // ".\" has its dot replaced by the folder of DiffFileLocation, or by
                    // BaseDirectory\Packages when that setting is empty, through plain string
                    // insertion, so ".\x\a.dll" becomes that folder followed by "\x\a.dll".
                    var fileAttributeIncl = el.Attribute("incl");
                    var fileAttributeSi = el.Attribute("si");
                    var fileAttributeId = el.Attribute("id");
                    return (fileAttributeIncl != null &&
                            fileAttributeIncl.Value.CompareTo("1") == 0)
                           &&
                           (fileAttributeSi != null &&
                            fileAttributeSi.Value.CompareTo("1") != 0) &&
                           (fileAttributeId != null && !fileAttributeId.Value.EndsWith(".lnk"));
                }).Select(file => new FileInfo()
                {
                    Name = file.Attribute("name").Value,
                    ParsFail = (file.Attribute("parsed") == null || file.Attribute("parsed").Value == "0") ? true : false,
                    Cp =
                        file.Attribute("cp").Value.IndexOf(@".\") == 0
                            ? file.Attribute("cp").Value.Remove(0, 1).Insert(0, !string.IsNullOrEmpty(GeneralConfiguration.DiffFileLocation) 
                            ? ZlpPathHelper.GetDirectoryPathNameFromFilePath(GeneralConfiguration.DiffFileLocation) : ZlpPathHelper.Combine(AppDomain.CurrentDomain.BaseDirectory, "Packages"))
                            : file.Attribute("cp").Value
                }).ToList()
            });

            // Materialised once so that the DirectoryParent rewrites below stay on these objects
            // for later iterations; re-enumerating selectResult would build fresh copies.
            DirInfo[] dirInfoes = selectResult.ToArray();
            foreach (var dir in dirInfoes)
            {
                try
                {
                    // Only the first existing record that is not an MSM directory is taken as the
                    // match for this path.
                    var directories = DB.Directory.GetDirectoriesByPath(dir.Path).ToArray();
                    var existedDirectory =
                        directories.FirstOrDefault(el => el.IsMsmDir == false);
                    // When the path already exists, every entry whose DirectoryParent is this
                    // dir's id is re-pointed to the existing record's id. Example: this dir has id
                    // D2 and matches existing D1, so a later child with parent "D2" gets parent
                    // "D1". Entries already processed are not revisited.
                    if (existedDirectory != null)
                    {
                        //be performed only if path is already exist in database then it has already addedtable and here only DirectoryParent will be changed
                        foreach (var dirInfo in dirInfoes.Where(el => string.Equals(el.DirectoryParent, dir.DirectoryId))) {
                            var addDir = dirInfoes.FirstOrDefault(el => string.Equals(el.Path, dirInfo.Path));
                            if (addDir != null) {
                                addDir.DirectoryParent = existedDirectory.DirectoryId.ToString();
                            }
                        }
                    }

                    // An existing record with action None is left untouched, including its files.
                    if (existedDirectory != null && existedDirectory.PersistAction == DataLayer.RecordAction.None)
                        continue;
                    // For a record already marked Add, only the files are attached to its id. The
                    // directory itself is not added again, since AddDir below needs no existing
                    // record.
                    if (existedDirectory != null &&
                        existedDirectory.PersistAction == DataLayer.RecordAction.Add && dir.Files != null && dir.Files.Any()) {
                        DB.File.AddFiles(dir.Files, existedDirectory.DirectoryId);
                    }

                    // selectResult is passed lazily, so the check re-runs the whole projection
                    // over the document and sees the attribute values, not the rewritten parents.
                    var isFolderNeeded = CheckIfFolderIsNeeded(dir, selectResult, DB.PackageType);

                    // Handling case when directory is not added to the table yet
                    if (isFolderNeeded && existedDirectory == null && DB.IsOptionApplied(TransformUpdate.AddFiles)) {
                        DB.Directory.AddDir(dir);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one directory logs only the message and moves to the next
                    // directory.
                    Log.Error(ex.Message);
                }
            }
            Log.DebugFormat("--->>> after Create directories region ------->>>>>>");

            // Only SubDir exactly "0" qualifies; values other than "0" and "1" fall into neither
            // pass 2 nor pass 3.
            Log.DebugFormat("--->>> before Create directories where SubDirs is off region ------->>>>>>");
            // 3. Handling case of SubDirs = off (if for the corresponding directory SubDirs = 0, we store only the full path with root to the directory)
            var restQuery = from dir in document.Root.Descendants("dir")
                            let inclInitial = dir.Attribute("incl")
                            let isSubDirs = dir.Attribute("SubDir")
                            let hasCustomDir = dir.Attribute("CustomDir") != null
                                           && dir.Attribute("CustomDir").Value.CompareTo("2") == 0
                            where
                                    inclInitial != null && inclInitial.Value.CompareTo("1") == 0 &&
                                    isSubDirs != null && isSubDirs.Value == "0" && !hasCustomDir
                            select dir;

            // Same attribute mapping as pass 2, plus the Set*, MsiAssemblyOn and RealPath values
            // and SubDirs forced to false. It is enumerated only when AddFiles is applied.
            var restSelectResult = restQuery.Select(dir => new DirInfo()
            {
                Path = dir.Attribute("FullPath").Value,
                DirectoryId = dir.Attribute("Directory_id").Value,
                DirectoryParent = dir.Attribute("Directory_Parent").Value,
                DefDir = dir.Attribute("DefaultDir").Value,
                PerUser = dir.Attribute("PerUser") != null &&
                          dir.Attribute("PerUser").Value != "0",
                ShortDirName = dir.Attribute("ShortDirName") == null ? "" : dir.Attribute("ShortDirName").Value,
                PropertyName =
                    dir.Attribute("PropertyName") == null ? "" : dir.Attribute("PropertyName").Value,
                PropertyValue =
                    dir.Attribute("PropertyValue") == null ? "" : dir.Attribute("PropertyValue").Value,
                CompAttr =
                    Convert.ToInt16(dir.Attribute("CompAttr") == null ? "0" : dir.Attribute("CompAttr").Value),
                DirCustomAction = new CustomActionStruct()
                {
                    Action = dir.Attribute("CA_Action") == null ? "" : dir.Attribute("CA_Action").Value,
                    Type = dir.Attribute("CA_Type") == null ? "" : dir.Attribute("CA_Type").Value,
                    Source = dir.Attribute("CA_Source") == null ? "" : dir.Attribute("CA_Source").Value,
                    Target = dir.Attribute("CA_Target") == null ? "" : dir.Attribute("CA_Target").Value,
                    Condition = dir.Attribute("CA_Condition") == null ? "" : dir.Attribute("CA_Condition").Value,
                    Sequence = dir.Attribute("CA_Sequence") == null ? "" : dir.Attribute("CA_Sequence").Value
                },
                SubDirs = false,
                IsMsiDir = dir.Attribute("msi_dir") != null && dir.Attribute("msi_dir").Value.CompareTo("1") == 0,
                SetPath = dir.Attribute("SetPath") == null ? "" : dir.Attribute("SetPath").Value,
                SetId = dir.Attribute("SetId") == null ? "" : dir.Attribute("SetId").Value,
                SetParent = dir.Attribute("SetParent") == null ? "" : dir.Attribute("SetParent").Value,
                SetDefDir = dir.Attribute("SetDefDir") == null ? "" : dir.Attribute("SetDefDir").Value,
                MsiAssemblyOn = dir.Attribute("MsiAssemblyOn") == null ? "" : dir.Attribute("MsiAssemblyOn").Value,
                IsCustomDir =
                    dir.Attribute("CustomDir") != null ?
                    dir.Attribute("CustomDir").Value.CompareTo("1") == 0 : false,
                Files = dir.Elements("file").Where(el =>
                {
                    // Same file filter as pass 2. Each file's RealPath is the owning dir's
                    // FullPath.
                    var fileAttributeIncl = el.Attribute("incl");
                    var fileAttributeSi = el.Attribute("si");
                    var fileAttributeId = el.Attribute("id");
                    return (fileAttributeIncl != null &&
                               fileAttributeIncl.Value.CompareTo("1") == 0)
                               &&
                           (fileAttributeSi != null &&
                               fileAttributeSi.Value.CompareTo("1") != 0) &&
                           (fileAttributeId != null && !fileAttributeId.Value.EndsWith(".lnk"));
                }).Select(file => new FileInfo()
                {
                    Name = file.Attribute("name").Value,
                    ParsFail = (file.Attribute("parsed") == null || file.Attribute("parsed").Value == "0") ? true : false,
                    RealPath = dir.Attribute("FullPath").Value,
                    Cp =
                        file.Attribute("cp").Value.IndexOf(@".\") == 0
                            ? file.Attribute("cp").Value.Remove(0, 1).Insert(0, !string.IsNullOrEmpty(GeneralConfiguration.DiffFileLocation)
                            ? ZlpPathHelper.GetDirectoryPathNameFromFilePath(GeneralConfiguration.DiffFileLocation) : ZlpPathHelper.Combine(AppDomain.CurrentDomain.BaseDirectory, "Packages"))
                            : file.Attribute("cp").Value
                }).ToList()
            });

            if (DB.IsOptionApplied(TransformUpdate.AddFiles))
            {
                foreach (var dd in restSelectResult)
                {
                    DB.Directory.AddDirNoSubs(dd);
                }
            }
            // Runs whether or not AddFiles is applied.
            IsUserPartNoSubs();
            Log.DebugFormat("--->>> after Create directories where SubDirs is off region ------->>>>>>");

            Log.DebugFormat("--->>> before second Create directories region ------->>>>>>");
            // 4.  Some directories can have parent directory which is not in database
            var emptyDir = Identifier.NULL;
            // An orphan is a record whose parent is not Identifier.NULL and matches no record's
            // DirectoryId. The query is lazy, so each Count, Any or FirstOrDefault rescans the
            // table against the current records.
            var query2 = DB.Directory.Values.Where(dir =>
            {
                var parentTemp = dir.Directory_Parent;
                return parentTemp != emptyDir && !DB.Directory.Values.Any(dirP => dirP.DirectoryId == parentTemp);
            });
            // The number of orphans at the start bounds how many rounds may pass without a
            // template match.
            var fileCount = query2.Count();
            var counter = 0;
            // An empty list typed like the records, holding orphans already tried without a
            // template parent so they are not picked again.
            var unresolved = query2.Take(0).ToList();
            while (query2.Any())
            {
                // Example: orphans A (parent P found in the template) and B (parent Q not found),
                // with fileCount 2. Round 1 adds P and resets counter to 0, then to 1. Round 2
                // puts B in unresolved and counter reaches 2. In round 3 only B is left and it is
                // already tried, so the null branch warns and exits.
                var dirRec = query2.FirstOrDefault(d => !unresolved.Contains(d));
                if (dirRec == null)
                {
                    // Every orphan left was tried without finding a template parent.
                    foreach (var orphan in unresolved)
                        Log.WarnFormat("No parent directory_id found for directory {0} ({1})", orphan.DirectoryId, orphan.Path);
                    break;
                }
                var dirParentTemp = dirRec.Directory_Parent;
                // Searches the template's msi_dir elements for a Directory_id equal, as an
                // Identifier, to the missing parent.
                var dirPath = from dir in SystemData.MsiTemplate.Descendants("msi_dir")
                              let dirId = dir.Attribute("Directory_id")
                              where dirId != null && new Identifier(dirId.Value, false) == dirParentTemp
                              select dir;
                if (dirPath.Any())
                {
                    // The first matching template element is handed to MsiTemplateDir, and
                    // progress resets the no-progress counter.
                    DirectoryParser.MsiTemplateDir(dirPath.FirstOrDefault());
                    counter = 0;
                }
                else
                {
                    // With no template match, the orphan is recorded so the next round picks a
                    // different one.
                    unresolved.Add(dirRec);
                }
                query2 = DB.Directory.Values.Where(dir =>
                {
                    var parentTemp = dir.Directory_Parent;
                    return parentTemp != emptyDir && !DB.Directory.Values.Any(dirP => dirP.DirectoryId == parentTemp);
                });
                counter++;
                // A backstop: after fileCount+1 rounds without progress the loop gives up and logs
                // the orphan; it ends before that once every orphan left has been tried.
                if (counter > fileCount)
                {
                    Log.WarnFormat("No parent directory_id found for directory {0} ({1})", dirRec.DirectoryId, dirRec.Path);
                    break;
                }
            }
            Log.DebugFormat("--->>> after second Create directories region ------->>>>>>");

            // These three calls run only after all four directory passes have finished.
            Log.DebugFormat("--->>> before calling AddCustomActions(); method ------->>>>>>");
            AddCustomActions();
            Log.DebugFormat("--->>> after calling AddCustomActions(); method ------->>>>>>");

            Log.DebugFormat("--->>> before calling UserPartDirsToRemove(); method ------->>>>>>");
            UserPartDirsToRemove();
            Log.DebugFormat("--->>> after calling UserPartDirsToRemove(); method ------->>>>>>");

            Log.DebugFormat("--->>> before calling DB.Permissions.FillPermissions() method ------->>>>>>");
            DB.Permissions.FillPermissions();
            Log.DebugFormat("--->>> after calling DB.Permissions.FillPermissions() method ------->>>>>>");
        }

        /// <summary>
        /// Decides whether a pass-2 directory not yet in the table should be added. For MST
        /// packages a directory is needed when IsNeededForMST or IsMsiDir is set, or else when
        /// HasMiddleNotEmptyDirs finds a needed descendant. Independently, an already needed
        /// per-user directory under ExcludeEmptyUserFolder is kept only if it or a descendant has
        /// included files, or a descendant is Removed.
        /// </summary>
        private bool CheckIfFolderIsNeeded(DirInfo dir, IEnumerable<DirInfo> dirs, PackageType packageType)
        {
            var isFolderNeeded = true;
            List<DirInfo> subdirs = null;

            if (packageType == PackageType.Mst)
            {
                isFolderNeeded = false;

                if (dir.IsNeededForMST)
                {
                    isFolderNeeded = true;
                }

                if (dir.IsMsiDir)
                {
                    isFolderNeeded = true;
                }

                // если не нужен, проверяем подпапки, которым он может быть и нужен
                if (!isFolderNeeded)
                {
                    // Descendants are found by path prefix with a backslash added, so "C:\A"
                    // matches "C:\A\B" but not "C:\AB" or "C:\A" itself.
                    subdirs = dirs
                        .Where(item => !item.Path.Equals(dir.Path, StringComparison.InvariantCultureIgnoreCase) &&
                                                              item.Path.StartsWith(dir.Path.TrimEnd('\\') + @"\"))
                        .ToList();
                    isFolderNeeded = HasMiddleNotEmptyDirs(subdirs);
                }
            }

            // Example: a per-user directory with no included files and one descendant with
            // DirState Removed stays needed; with no such descendant it is dropped.
            if (isFolderNeeded && dir.PerUser && ProfileConfiguration.CurrentProfile.ExcludeEmptyUserFolder)
            {
                isFolderNeeded = dir.HasIncludedFiles;

                if (!isFolderNeeded)
                {                    
                    // Reuses the descendant list when the MST branch already built it.
                    if (subdirs == null)
                    {
                        subdirs = dirs
                            .Where(item => !item.Path.Equals(dir.Path, StringComparison.InvariantCultureIgnoreCase) &&
                                                              item.Path.StartsWith(dir.Path.TrimEnd('\\') + @"\"))
                            .ToList();
                    }

                    isFolderNeeded = subdirs.Any(el => el.HasIncludedFiles || el.DirState == State.Removed);
                }
            }

            return isFolderNeeded;
        }

        /// <summary>
        /// True when some descendant needed for MST, and not itself an MSI dir, lies under no
        /// descendant MSI dir. Example for C:\A: MSI dir C:\A\M and needed C:\A\M\X gives false;
        /// needed C:\A\Y gives true; no needed descendants gives false.
        /// </summary>
        private bool HasMiddleNotEmptyDirs(List<DirInfo> subdirs)
        {
            var neededDirs = subdirs.Where(subdir => subdir.IsNeededForMST && !subdir.IsMsiDir).Select(subdir => subdir.Path).ToList();
            var msiDirs = subdirs.Where(subdir => subdir.IsMsiDir).Select(subdir => subdir.Path.TrimEnd('\\') + @"\").ToList();
            var neededDirsExistInMsi = neededDirs.All(neededDir => msiDirs.Any(neededDir.StartsWith));
            return !neededDirsExistInMsi;
        }

        #endregion
    }
}
