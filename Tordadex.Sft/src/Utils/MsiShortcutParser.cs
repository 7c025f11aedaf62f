/*
 * Resolves a Windows Installer shortcut (.lnk) to the path of the executable it starts.
 * ParseShortcut asks the installer API for the shortcut's product and component and returns that
 * component's installed path. ParseShortcutInstall takes the product code from an install folder
 * path, opens the product's cached local package with any .mst transforms applied, reads the
 * Shortcut, Component and Directory tables, and fills in a folder for each row. It then matches
 * the .lnk by folder and long name, and joins the matched component's folder with its key file
 * name. Tables read per package are kept in the static OldMsi list, so a later call for the same
 * package skips the database reads.
 */
namespace Tordadex.Sft.Utils
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using MSILayer;

    /// <summary>
    /// All members are static, and the table readers at the end are only reached through
    /// ParseShortcutInstall. Folder lookups try three sources in turn: the installed component
    /// path, the package's source path, and a name search through EntitiesContainer.
    /// </summary>
    internal class MsiShortcutParser
    {
        /// <summary>
        /// struct with shortcut data
        /// </summary>
        public struct MsiShortcut
        {
            /// <value>Name of shortcut file</value>
            public string Shortcut { get; set; }

            /// <value>Link to the directory name. Used to long name or a shortcut.</value>
            public string Directory { get; set; }

            /// <value>Shortcut Name</value>
            public string Name { get; set; }

            /// <value>Link to the Component_ name. Used to long name or a shortcut.</value>
            public string Component { get; set; }

            /// <value>Command-line arguments passed to target application</value>
            public string Arguments { get; set; }

            /// <value>Shortcut description</value>
            public string Description { get; set; }

            /// <value>Show command</value>
            public string ShowCmd { get; set; }

            /// <value>Working directory when launching executable. </value>
            public string WkDir { get; set; }

            /// <value>GUID ComponentId</value>
            public string ComponentId { get; set; }

            /// <value>Shortcut full path</value>
            public string FullPath { get; set; }
        }

        /// <summary>
        /// struct with component data
        /// </summary>
        public struct MsiComponent
        {
            /// <value>Component_ name</value>
            public string Component { get; set; }

            /// <value>Directory name</value>
            public string Directory { get; set; }

            /// <value>filename of application executable in file table</value>
            public string FileName { get; set; }

            /// <value>filesize of application executable in file table</value>
            public long FileSize { get; set; }

            /// <value>GUID ComponentId</value>
            public string ComponentId { get; set; }

            /// <value>Component full path</value>
            public string FullPath { get; set; }
        }

        /// <summary>
        /// struct with directory data
        /// </summary>
        public struct MsiDirectory
        {
            /// <value>Directory name.</value>
            public string Directory { get; set; }

            /// <value>Parent directory.</value>
            public string DirectoryParent { get; set; }

            /// <value>DefaultDir</value>
            public string DefaultDir { get; set; }
        }

        /// <summary>
        /// Struct with MSI data.
        /// </summary>
        public struct MsiOld
        {
            /// <summary>
            /// Path is the local package path and serves as the cache key, compared
            /// case-insensitively; the three lists are the tables read from that package after
            /// GetShortcutFullPath has filled in their FullPath values.
            /// </summary>
            public string Path;
            public List<MsiShortcut> Shortcut;
            public List<MsiComponent> Components;
            public List<MsiDirectory> Directories;
        }

        /// <summary>
        /// Maximum length of string with feature name
        /// </summary>
        public const int MaxFeatureLength = 38;

        /// <summary>
        /// Maximum length of string with guid value
        /// </summary>
        public const int MaxGuidLength = 38; 
        
        /// <summary>
        /// Maximum length of string with path
        /// </summary>
        public const int MaxPathLength = 1024;

        /// <summary>
        /// Process-wide cache of parsed packages. ParseShortcutInstall adds one entry the first
        /// time it meets a package path and reuses that entry on later calls.
        /// </summary>
        public static List<MsiOld> OldMsi = new List<MsiOld>();

        /// <summary>
        /// Parse file to return
        /// </summary>
        /// <param name="file">File name with extension For example: Filemngr_x64.exe.lnk</param>
        /// <returns>In case of success File path with extension For example: C:\Program Files\WinRAR\Filemngr_x64.exe
        /// In case of failure: null</returns>
        public static string ParseShortcut(string file)
        {
            // GetShortcutOld returns string.Empty when the shortcut cannot be resolved to a
            // product and null when the component is not installed locally; both outcomes collapse
            // to null here.
            string filePath = GetShortcutOld(file);
            if (!string.IsNullOrEmpty(filePath))
            {
                return filePath;
            }

            return null;
        }

        /// <summary>
        /// installPath must contain a '{', because the product code is cut from it. Returns
        /// string.Empty at each step where resolution fails and the full executable path on
        /// success.
        /// </summary>
        public static string ParseShortcutInstall(string file, string installPath)
        {
            // Example: "C:\Windows\Installer\{GUID}\x" gives "{GUID}\x", which the next check
            // trims to "{GUID}". If installPath has no '{', IndexOf returns -1 and Substring
            // throws.
            string productCode = installPath.Substring(installPath.IndexOf("{"));
            if (!productCode.EndsWith("}"))
            {
                // Keeps everything up to and including the first '}', dropping whatever follows
                // the braced code.
                productCode = productCode.Substring(0, productCode.IndexOf("}") + 1);
            }

            List<MsiShortcut> shortcutTable = new List<MsiShortcut>();
            List<MsiComponent> componentTable = new List<MsiComponent>();
            List<MsiDirectory> directoryTable = new List<MsiDirectory>();
            string query = string.Empty;

            string  localPackagePath = string.Empty;
            // LocalPackage is the installer's cached copy of the product's .msi; without it
            // nothing can be read, so the method returns string.Empty and caches nothing.
            MSIERROR result = MsiGetProductInfo(productCode, "LocalPackage", out localPackagePath);
            if (result == MSIERROR.ERROR_SUCCESS && File.Exists(localPackagePath))
            {
                // The query is deferred, so Count and each FirstOrDefault below run the
                // case-insensitive path filter again. Count > 0 guarantees FirstOrDefault returns
                // a real entry and not the default struct.
                var lmsi = OldMsi.Where(old => old.Path.ToLower().CompareTo(localPackagePath.ToLower()) == 0);
                if (lmsi.Count() > 0)
                {
                    shortcutTable  = lmsi.FirstOrDefault().Shortcut;
                    componentTable = lmsi.FirstOrDefault().Components;
                    directoryTable = lmsi.FirstOrDefault().Directories;
                }
                else
                {
                    // Facade owns the database handle for this block; every table read below must
                    // happen before it is disposed.
                    using (Facade facade = new Facade(localPackagePath))
                    {
                        // Every .mst file directly inside installPath is applied to the open
                        // database, so the following queries see the transformed tables.
                        List<FileInfo> filesInfo = new DirectoryInfo(installPath).GetFiles().Where(f => f.Extension.ToLower().CompareTo(".mst") == 0).ToList();
                        foreach (FileInfo fileInfo in filesInfo)
                        {
                            string  aFile = fileInfo.FullName;
                            // The last argument is passed to MsiDatabaseApplyTransform as its
                            // error-condition flags; the return value is not checked, so a
                            // transform that fails to apply is skipped silently.
                            MSIAPI.MsiDatabaseApplyTransform(facade.Handle, aFile, 31);
                        }

                        // The nine selected columns match the nine cases in GetMsiShortcutData, in
                        // the same order. Joining on Component_ supplies each shortcut's
                        // ComponentId for the later lookup.
                        query = "SELECT `Shortcut`.`Shortcut`, `Shortcut`.`Directory_`, `Shortcut`.`Name`, `Shortcut`.`Component_`, `Shortcut`.`Arguments`, `Shortcut`.`Description`, `Shortcut`.`ShowCmd`, `Shortcut`.`WkDir`, `Component`.`ComponentId` FROM `Shortcut`, `Component` WHERE `Shortcut`.`Component_` = `Component`.`Component`";
                        bool res = GetMsiShortcutData(facade.Handle, query, 9, ref shortcutTable, productCode);

                        if (res)
                        {
                            // Only components that own a shortcut are read. The KeyPath join
                            // yields the component's key file name and size, which feed both the
                            // final path and GetFullPathByFileName.
                            query = "SELECT DISTINCT `Component`.`Component`, `Component`.`Directory_`, `Component`.`ComponentId`, `File`.`FileName`, `File`.`FileSize` FROM `Component`, `File`, `Shortcut` WHERE `Component`.`Component` = `Shortcut`.`Component_` and `Component`.`KeyPath` = `File`.`File`";
                            res = GetMsiComponentData(facade.Handle, query, 5, ref componentTable, productCode);
                            if (res)
                            {
                                // Each read runs only if the previous one succeeded, so a failed
                                // shortcut read leaves the component and directory lists empty.
                                query = "SELECT DISTINCT `Directory`.`Directory`, `Directory`.`Directory_Parent`, `Directory`.`DefaultDir` FROM `Directory`";
                                res = GetMsiDirectoryData(facade.Handle, query, 4, ref directoryTable, productCode);
                            }
                        }
                    }

                    // Runs a full collection and waits for finalizers after the Facade is disposed
                    // and before GetShortcutFullPath opens the same package again through
                    // MsiOpenPackage.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    // Fills FullPath on rows that still lack one. This runs and the result is
                    // cached even when a table read failed, so later calls reuse whatever was
                    // gathered.
                    GetShortcutFullPath(productCode, ref shortcutTable, ref componentTable, ref directoryTable);

                    MsiOld old = new MsiOld();
                    old.Path = localPackagePath;
                    old.Shortcut = shortcutTable;
                    old.Components = componentTable;
                    old.Directories = directoryTable;
                    OldMsi.Add(old);
                }
            }
            else
            {
                // Returned when the product has no LocalPackage or the file no longer exists on
                // disk.
                return string.Empty;
            }    

            // With no shortcut folder known, no .lnk can be matched, so the method returns before
            // touching the file argument.
            if (shortcutTable.Where(d => !string.IsNullOrEmpty(d.FullPath)).Count() <= 0)
            {
                return string.Empty;
            }
                
            // Both parts are lowercased to match the case-insensitive comparisons in the Find
            // below. GetFileNameWithoutExtension strips only ".lnk", so "Filemngr_x64.exe.lnk"
            // gives "filemngr_x64.exe".
            string filePath = new FileInfo(file).DirectoryName.ToLower();
            string fileName = Path.GetFileNameWithoutExtension(file).ToLower();
            // A row matches when its folder equals the .lnk folder and its name equals the .lnk
            // name without extension. For a "short|long" Name only the long part after '|' is
            // compared, e.g. "FILEMN~1|Filemngr_x64.exe" matches "filemngr_x64.exe".
            MsiShortcut row = shortcutTable.Find(d => !string.IsNullOrEmpty(d.FullPath) && !string.IsNullOrEmpty(d.Name) && d.FullPath.ToLower().CompareTo(filePath) == 0 &&
                                                 ((d.Name.Contains("|") && d.Name.Substring(d.Name.IndexOf("|") + 1).ToLower().CompareTo(fileName) == 0) ||
                                                  (!d.Name.Contains("|") && d.Name.ToLower().CompareTo(fileName) == 0)));
            // List.Find returns a default struct when nothing matches, so a null ComponentId means
            // either no match or a matched row without a component id.
            if (string.IsNullOrEmpty(row.ComponentId))
            {
                return string.Empty;
            }

            // The shortcut's ComponentId picks the component row; a miss again yields a default
            // struct with null fields and ends in string.Empty.
            MsiComponent component = componentTable.Find(d => d.ComponentId == row.ComponentId);
            if (string.IsNullOrEmpty(component.FullPath) || string.IsNullOrEmpty(component.FileName))
            {
                return string.Empty;
            }

            // File table names may be "short|long"; the long name after '|' is used for the file
            // on disk.
            string fileShortcutPath = component.FileName.Contains("|") ? component.FileName.Substring(component.FileName.IndexOf("|") + 1) : component.FileName;
            // GetFullPath normalizes the combined folder and file name, e.g. "C:\Program
            // Files\WinRAR\" plus "Filemngr_x64.exe" gives "C:\Program
            // Files\WinRAR\Filemngr_x64.exe".
            string fileFullPath = Path.GetFullPath(Path.Combine(component.FullPath, fileShortcutPath));

            return fileFullPath;
        }

        /// <summary>
        /// Gets the target of a shortcut. 
        /// </summary>
        /// <param name="shortcutTarget">Shortcut file path.</param>
        /// <returns>Result code of the shortcut target query.</returns>
        public static  MSIERROR GetShortcutTarget(string shortcutTarget, out string productCode, out string featureId, out string componentCode)
        {
            // Each buffer holds its maximum length plus one character for the string terminator.
            // The outputs are copied from the buffers even when the call fails, in which case they
            // may be empty.
            StringBuilder productCodeOut = new StringBuilder(MaxGuidLength + 1);
            StringBuilder featureIdOut = new StringBuilder(MaxFeatureLength + 1);
            StringBuilder componentCodeOut = new StringBuilder(MaxGuidLength + 1);
            MSIERROR result = (MSIERROR)MSIAPI.MsiGetShortcutTarget(shortcutTarget, productCodeOut, featureIdOut, componentCodeOut);
            productCode = productCodeOut.ToString();
            featureId = featureIdOut.ToString();
            componentCode = componentCodeOut.ToString();
            return result;
        }

        /// <summary>
        /// Obtain shortcut file path
        /// </summary>
        /// <param name="file">Shortcut file name with extension. For example: Filemngr_x64.exe.lnk</param>
        /// <returns>In case of success File path with extension For example: C:\Program Files\WinRAR\Filemngr_x64.exe
        /// In case of failure: null</returns>
        public static string GetShortcutOld(string file)
        {
            // Same call as GetShortcutTarget, but the result goes straight on to
            // MsiGetComponentPath.
            StringBuilder productCode = new StringBuilder(MaxGuidLength + 1);
            StringBuilder featureId = new StringBuilder(MaxFeatureLength + 1);
            StringBuilder componentCode = new StringBuilder(MaxGuidLength + 1);
            int resultGetShortcutTarget = MSIAPI.MsiGetShortcutTarget(file, productCode, featureId, componentCode);
            // A failed call, or a success without a product code, gives string.Empty.
            if (resultGetShortcutTarget != (int)MSIERROR.ERROR_SUCCESS ||
                (resultGetShortcutTarget == (int)MSIERROR.ERROR_SUCCESS && string.IsNullOrEmpty(productCode.ToString())))
            {
                return string.Empty;
            }

            // sizeBuf is passed by reference and serves as both the buffer capacity and the length
            // the API reports back.
            int sizeBuf = MaxPathLength; // size buffer string pathName
            StringBuilder fileName = new StringBuilder(sizeBuf); 
            // Only the Local state returns the path, because only then does the component sit on a
            // local drive at that path.
            InstallState resultMsiGetComponentPath = MSIAPI.MsiGetComponentPath(productCode.ToString(), componentCode.ToString(), fileName, ref sizeBuf);
            if (resultMsiGetComponentPath == InstallState.Local)
            {
                return (fileName.ToString());
            }
            else
            {
                // Any other install state (absent, advertised, source-only and so on) gives null,
                // unlike the string.Empty from the failed target query above.
                return null;
            }
        }

        /// <summary>
        /// Obtain full path to a given component (path to installed component without shortcut name)
        /// </summary>
        /// <param name="product">Product code. This may be specified as a GUID or as a zero-terminated compressed GUID using the following format: "AAAAAAAABBBBCCCCDDDDEEFFGGHHIIJJ". For example, the product code {1108F565-85DF-426d-9FE5-FA13C5F93DEC} would be specified as "565F80113FD8D620F9ERF3A531C539ED"</param>
        /// <param name="component">Component code</param>
        /// <param name="path">Component path</param>
        /// <returns>Return 0 if success otherwise error code</returns>
        public static uint GetComponentPath(string product, string component, out string path)
        {
            // Holds at most MaxPathLength characters; the returned path is whatever the API wrote
            // into this buffer.
            int sizeBuf = MaxPathLength; // size buffer string pathName
            StringBuilder pathName = new StringBuilder(sizeBuf); 

            // The value is the InstallState from MsiGetComponentPath cast to uint;
            // GetMsiComponentData casts it back and treats only Local as usable.
            uint result = (uint)MSIAPI.MsiGetComponentPath(product, component, pathName, ref sizeBuf);

            path = pathName.ToString();

            return result;
        }

        /// <summary>
        /// Uses the usual two-call pattern: the first call with a null buffer and a size of 0
        /// reports the needed length, and the second call fills a buffer of that length plus one.
        /// </summary>
        public static MSIERROR MsiGetProductInfo(string szProduct, string szProperty, out string lpValueBuf)
        {
            int sizeBuf = 0;

            // Both SUCCESS and MORE_DATA mean the property exists, and in both cases sizeBuf now
            // holds its length without the terminator.
            MSIERROR result = MSIAPI.MsiGetProductInfo(szProduct, szProperty, null, ref sizeBuf);
            if (result == MSIERROR.ERROR_SUCCESS || result == MSIERROR.ERROR_MORE_DATA)
            {
                // The pre-increment raises both the capacity and the size passed in by one for the
                // terminator; a 40-character path gives a capacity and passed size of 41.
                StringBuilder pathName = new StringBuilder(++sizeBuf);
                result = MSIAPI.MsiGetProductInfo(szProduct, szProperty, pathName, ref sizeBuf);
                if (result == MSIERROR.ERROR_SUCCESS)
                {
                    lpValueBuf = pathName.ToString();
                    return result;
                }
            }

            // On any failure the out value is empty and the installer's error code is returned to
            // the caller.
            lpValueBuf = string.Empty;

            return result;
        }

        /// <summary>
        /// Get full paths for all shortcuts
        /// </summary>
        /// <param name="product">Product code. This may be specified as a GUID or as a zero-terminated compressed GUID using the following format: "AAAAAAAABBBBCCCCDDDDEEFFGGHHIIJJ". For example, the product code {1108F565-85DF-426d-9FE5-FA13C5F93DEC} would be specified as "565F80113FD8D620F9ERF3A531C539ED"</param>
        /// <param name="shortcuts">List of all shortcuts</param>
        /// <param name="components">List of all components</param>
        /// <param name="directories">List of all directories</param>
        public static bool GetShortcutFullPath(string product, ref List<MsiShortcut> shortcuts, ref List<MsiComponent> components, ref List<MsiDirectory> directories)
        {
            // Shortcuts try two sources in order: the source path from an opened package, then a
            // search by the Directory table's DefaultDir. The later one runs only while FullPath
            // is still empty.
            if (shortcuts.Count > 0)
            {
                // Shortcuts are structs, so each entry is read into a copy, and updated values
                // must be written back through the indexer to land in the list.
                for(int i = 0; i < shortcuts.Count; i++)
                {
                    MsiShortcut sh = shortcuts[i];
                    
                    if (string.IsNullOrEmpty(sh.FullPath))
                    {
                        // GetFullPath writes straight into shortcuts[i] when it succeeds, so the
                        // entry is read again afterwards to see whether FullPath was set.
                        GetFullPath(product, shortcuts[i].Directory, "shortcut", i, ref shortcuts, ref components);
                        
                        sh = shortcuts[i];
                        if (string.IsNullOrEmpty(sh.FullPath))
                        {
                            MsiShortcut shortcut = shortcuts[i];
                            shortcut.FullPath = GetFullPathByDefDir(shortcuts[i].Directory, ref directories);
                            if (!string.IsNullOrEmpty(shortcut.FullPath))
                            {
                                // The copy is written back only when the DefaultDir search found a
                                // folder, leaving failed rows with an empty FullPath.
                                shortcuts[i] = shortcut;
                            }
                        }
                    }
                }
            }

            if (components.Count > 0)
            {
                // Components that already got a FullPath from their installed path in
                // GetMsiComponentData are skipped here.
                for (int i = 0; i < components.Count; i++)
                {
                    if (string.IsNullOrEmpty(components[i].FullPath))
                    {
                        MsiComponent component = components[i];
                        // For components, the name search on the key file comes first; the source
                        // path and the DefaultDir search are used only if it finds nothing.
                        string path = GetFullPathByFileName(component);
                        if (string.IsNullOrEmpty(path))
                        {
                            // Re-reads the entry because GetFullPath updates components[i] in
                            // place rather than the local copy.
                            GetFullPath(product, component.Directory, "component", i, ref shortcuts, ref components);
                            component = components[i];
                            if (string.IsNullOrEmpty(component.FullPath))
                            {
                                component.FullPath = GetFullPathByDefDir(component.Directory, ref directories);
                            }
                        }
                        else
                        {
                            component.FullPath = path;
                        }
                        
                        // Only a non-empty FullPath is stored back, so a failure at every step
                        // leaves the component unchanged.
                        if (!string.IsNullOrEmpty(component.FullPath))
                        {
                            components[i] = component;
                        }
                    }
                }
            }
            
            // Returns true whether or not every row received a path.
            return true;
        }

        /// <summary>
        /// Returns the folder of the matching entry from EntitiesContainer, or string.Empty when
        /// there is none. component.FileName must be non-null, because it is lowercased first.
        /// </summary>
        public static string GetFullPathByFileName(MsiComponent component)
        {
            string path = string.Empty;
            // Lowercases the File table name and keeps only the long name after '|'. Example:
            // "FILEMN~1.EXE|Filemngr_x64.exe" becomes "filemngr_x64.exe".
            string _filename = component.FileName.ToLower();
            string filename = _filename.Contains("|") ? _filename.Substring(_filename.IndexOf("|") + 1) : _filename;

            List<Process.SftFileEntity> files = EntitiesContainer.GetFilesByName(filename);
            // A single hit is taken without checking its size.
            if (files.Count == 1)
            {
                return Path.GetDirectoryName(files[0].FullName);
            }
            else
            {
                // With several hits, the first whose size equals the File table FileSize wins;
                // with none, the loop does not run and string.Empty is returned.
                foreach(Process.SftFileEntity file in files)
                {
                    if (file.Size == component.FileSize)
                    {
                        return Path.GetDirectoryName(file.FullName);
                    }
                }
            }

            return path; 
        }

        /// <summary>
        /// Finds a folder on disk for an MSI Directory key by its DefaultDir name, using the
        /// parent's DefaultDir to choose between several folders that share that name.
        /// </summary>
        public static string GetFullPathByDefDir(string dir, ref List<MsiDirectory> directories)
        {
            string path = string.Empty;

            // Directory keys are compared case-insensitively; when nothing matches, Find returns a
            // default struct whose null DefaultDir ends the search.
            MsiDirectory dirRow = directories.Find(d => d.Directory.ToLower().CompareTo(dir.ToLower()) == 0);
            if (dirRow.DefaultDir == null)
            {
                return path;
            }

            string _defaultDir = dirRow.DefaultDir.ToLower();
            // Example: a DefaultDir of "progra~1|Program Files" becomes "program files" after
            // lowercasing and keeping the long part.
            string defaultDir = _defaultDir.Contains("|") ? _defaultDir.Substring(_defaultDir.IndexOf("|") + 1) : _defaultDir;
            // Removes every ".:" sequence from the name before it is searched for.
            defaultDir = defaultDir.Replace(".:", "");

            List<Process.SftDirEntity> dirs = EntitiesContainer.GetDirectoriesByName(defaultDir);
            // A unique folder name is accepted as the answer straight away.
            if (dirs.Count == 1)
            {
                return dirs[0].FullName;
            }
            else
            {
                // The parent row is looked up by DirectoryParent, again ignoring case; if it is
                // missing, or has no DefaultDir, the search ends with string.Empty.
                MsiDirectory parentDir = directories.Find(d => d.Directory.Equals(dirRow.DirectoryParent, StringComparison.CurrentCultureIgnoreCase));
                if (parentDir.DefaultDir == null)
                {
                    return path;
                }

                // The parent name gets the same long-part and ".:" handling as the child name. It
                // is not lowercased because the comparison below ignores case.
                string _parentDefaultDir = parentDir.DefaultDir.Contains("|") ? parentDir.DefaultDir.Substring(parentDir.DefaultDir.IndexOf("|") + 1) : parentDir.DefaultDir;
                _parentDefaultDir = _parentDefaultDir.Replace(".:", "");

                foreach (Process.SftDirEntity dir1 in dirs)
                {
                    // Compares each candidate's containing folder name with the parent name.
                    // Example: for candidates "C:\A\Bin" and "C:\App\Bin" and a parent of "App",
                    // the second is returned.
                    if (Path.GetFileName(Path.GetDirectoryName(dir1.FullName)).Equals(_parentDefaultDir, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return dir1.FullName;
                    }
                }
            }
            // Reached when no candidate's parent folder matches, or when the search returned no
            // folders at all.
            return path;
        }

        /// <summary>
        /// Writes the installer source path of dir into shortcuts[i] when type is "shortcut" or
        /// components[i] when type is "component". Any other type, any failure and any exception
        /// leave both lists unchanged.
        /// </summary>
        public static void GetFullPath(string product, string dir, string type, int i, ref List<MsiShortcut> shortcuts, ref List<MsiComponent> components)
        {
            try
            {
                StringBuilder pathName = new StringBuilder(100); 
                uint sizeBuf = 0; 

                IntPtr hMsi;
                string packagePath;
                // The package is opened afresh for every call, so each shortcut or component that
                // reaches this point opens it again.
                MsiGetProductInfo(product, "LocalPackage", out packagePath);
                MSIERROR result = MSIAPI.MsiOpenPackage(packagePath, out hMsi);

                if (result == MSIERROR.ERROR_SUCCESS)
                {
                    // The buffer size starts at 0, so a non-empty path first returns MORE_DATA
                    // together with the required length.
                    result = MSIAPI.MsiGetSourcePath(hMsi, dir, pathName, ref sizeBuf);

                    // Adds one for the terminator, then retries with a buffer of exactly that
                    // capacity.
                    if (result == MSIERROR.ERROR_MORE_DATA)
                    {
                        sizeBuf += 1;
                        pathName = new StringBuilder((int)sizeBuf);
                        result = MSIAPI.MsiGetSourcePath(hMsi, dir, pathName, ref sizeBuf);
                    }

                    if (result != MSIERROR.ERROR_SUCCESS || pathName.Length <= 0)
                    {
                        return;
                    }

                    // The string type chooses which list receives the path; i must be a valid
                    // index into that list.
                    switch (type)
                    {
                        case "shortcut":
                            MsiShortcut shortcut = shortcuts[i];
                            shortcut.FullPath = pathName.ToString();
                            shortcuts[i] = shortcut;
                            break;

                        case "component":
                            MsiComponent component = components[i];
                            component.FullPath = pathName.ToString();
                            components[i] = component;
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #region Private Method

        /// <summary>
        /// Reads every row of the shortcut query into table, taking columns 1 to rows. Returns
        /// false if the database is in an error state or the view cannot be opened; only
        /// OutOfMemoryException is caught.
        /// </summary>
        private static bool GetMsiShortcutData(System.IntPtr hDatabase, string query, long rows, ref List<MsiShortcut> table, string product)
        {
            try
            {
                System.IntPtr hRecord = System.IntPtr.Zero;
                // The value buffer and szValue are reused across all columns and rows. After each
                // successful read szValue holds the last string's length, so a longer value later
                // triggers the grow-and-retry path.
                System.Text.StringBuilder value = new System.Text.StringBuilder(100);
                uint szValue = 0;

                // A database already in an error state yields false before any query runs.
                if (MSIAPI.MsiGetDatabaseState(hDatabase) == MSIDBSTATE.MSIDBSTATE_ERROR)
                {
                    return false;
                }

                System.IntPtr hView;
                MSIERROR result = MSIERROR.ERROR_FUNCTION_FAILED;

                result = MSIAPI.MsiDatabaseOpenView(hDatabase, query, out hView);

                if (result != MSIERROR.ERROR_SUCCESS)
                {
                    return false;
                }

                // The result of Execute is overwritten by the first Fetch and is not checked on
                // its own.
                result = MSIAPI.MsiViewExecute(hView, System.IntPtr.Zero);

                while (true)
                {
                    // The loop ends on an empty record handle or on ERROR_NO_MORE_ITEMS, which is
                    // how the view reports that all rows were read.
                    result = MSIAPI.MsiViewFetch(hView, ref hRecord);
                    if (hRecord == System.IntPtr.Zero || result == MSIERROR.ERROR_NO_MORE_ITEMS)
                    {
                        break;
                    }

                    MsiShortcut row = new MsiShortcut();
                    // MSI record fields are 1-based, so column i of the SELECT maps to case i in
                    // the switch below.
                    for (int i = 1; i <= rows; i++)
                    {
                        // On MORE_DATA, szValue holds the needed length; it is raised by one for
                        // the terminator and the read is retried into a new buffer.
                        result = MSIAPI.MsiRecordGetString(hRecord, (uint)i, value, ref szValue);
                        if (result == MSIERROR.ERROR_MORE_DATA)
                        {
                            szValue += 1;
                            value = new StringBuilder((int)szValue);
                            result = MSIAPI.MsiRecordGetString(hRecord, (uint)i, value, ref szValue);
                        }

                        // Empty or unreadable fields are skipped, leaving that property null in
                        // the row.
                        if (result == MSIERROR.ERROR_SUCCESS && value.Length > 0)
                        {
                            switch (i)
                            {
                                case 1: // shortcut
                                    row.Shortcut = value.ToString();
                                    break;

                                case 2: // Directory
                                    row.Directory = value.ToString();
                                    break;

                                case 3: // Shortcut Name
                                    row.Name = value.ToString();
                                    break;

                                case 4: // Component_
                                    row.Component = value.ToString();
                                    break;

                                case 5: // Arguments
                                    row.Arguments = value.ToString();
                                    break;

                                case 6: // Description
                                    row.Description = value.ToString();
                                    break;

                                case 7: // Show Cmd
                                    row.ShowCmd = value.ToString();
                                    break;

                                case 8: // WkDir
                                    row.WkDir = value.ToString();
                                    break;

                                // The ComponentId links the shortcut to its component. The
                                // component's installed path is its key file, not the shortcut's
                                // folder, so it is not taken as the shortcut's FullPath.
                                case 9: // ComponentId
                                    row.ComponentId = value.ToString();
                                    break;
                            }
                        }
                    }

                    // Every fetched row is added, even when all of its fields were empty.
                    table.Add(row);
                }

                // The view handle is closed only on this path.
                MSIAPI.MsiCloseHandle(hView);
                return true;
            }
            catch (OutOfMemoryException)
            {
                // A failed allocation while growing a buffer ends the read with false; rows added
                // before it remain in table.
                return false;
            }
        }

        /// <summary>
        /// Same fetch loop as GetMsiShortcutData over five columns. Column 3 also resolves the
        /// component's installed folder through product, so product must be the code of the
        /// installed product.
        /// </summary>
        private static bool GetMsiComponentData(System.IntPtr hDatabase, string query, long rows, ref List<MsiComponent> table, string product)
        {
            try
            {
                System.IntPtr hRecord = System.IntPtr.Zero;
                System.Text.StringBuilder value = new System.Text.StringBuilder(100);
                uint szValue = 0;

                if (MSIAPI.MsiGetDatabaseState(hDatabase) == MSIDBSTATE.MSIDBSTATE_ERROR)
                {
                    return false;
                }

                System.IntPtr hView;
                MSIERROR result = MSIERROR.ERROR_FUNCTION_FAILED;

                result = MSIAPI.MsiDatabaseOpenView(hDatabase, query, out hView);

                if (result != MSIERROR.ERROR_SUCCESS)
                {
                    return false;
                }

                result = MSIAPI.MsiViewExecute(hView, System.IntPtr.Zero);

                while (true)
                {
                    result = MSIAPI.MsiViewFetch(hView, ref hRecord);
                    if (hRecord == System.IntPtr.Zero || result == MSIERROR.ERROR_NO_MORE_ITEMS)
                    {
                        break;
                    }

                    MsiComponent row = new MsiComponent();
                    // Columns follow the SELECT order: Component, Directory_, ComponentId,
                    // FileName, FileSize.
                    for (int i = 1; i <= rows; i++)
                    {
                        result = MSIAPI.MsiRecordGetString(hRecord, (uint)i, value, ref szValue);
                        if (result == MSIERROR.ERROR_MORE_DATA)
                        {
                            szValue += 1;
                            value = new StringBuilder((int)szValue);
                            result = MSIAPI.MsiRecordGetString(hRecord, (uint)i, value, ref szValue);
                        }

                        if (result == MSIERROR.ERROR_SUCCESS && value.Length > 0)
                        {
                            switch (i)
                            {
                                case 1: // Component
                                    row.Component = value.ToString();
                                    break;

                                case 2: // Directory
                                    row.Directory = value.ToString();
                                    break;

                                case 3: // ComponentId
                                    row.ComponentId = value.ToString();
                                    string path;
                                    // The installed path names the key file; its folder is the
                                    // component's FullPath.
                                    InstallState inst = (InstallState)GetComponentPath(product, row.ComponentId, out path);
                                    if (inst == InstallState.Local && !string.IsNullOrEmpty(path))
                                    {
                                        row.FullPath = Path.GetDirectoryName(path);
                                    }

                                    break;

                                case 4: // FileName
                                    row.FileName = value.ToString();
                                    break;
                                case 5: // FileSize
                                    try
                                    {
                                        // FileSize is read as text and parsed; a value that fails
                                        // to parse becomes 0, which GetFullPathByFileName then
                                        // uses when comparing sizes.
                                        row.FileSize = Convert.ToInt64(value.ToString());
                                    }
                                    catch (Exception)
                                    {
                                        row.FileSize = 0;
                                    }

                                    break;
                            }
                        }
                    }

                    table.Add(row);
                }

                MSIAPI.MsiCloseHandle(hView);
                return true;
            }
            catch (OutOfMemoryException)
            {
                return false;
            }
        }

        /// <summary>
        /// Same fetch loop again for the Directory table, filling Directory, DirectoryParent and
        /// DefaultDir; product is not read here.
        /// </summary>
        private static bool GetMsiDirectoryData(System.IntPtr hDatabase, string query, long rows, ref List<MsiDirectory> table, string product)
        {
            try
            {
                System.IntPtr hRecord = System.IntPtr.Zero;
                System.Text.StringBuilder value = new System.Text.StringBuilder(100);
                uint szValue = 0;

                if (MSIAPI.MsiGetDatabaseState(hDatabase) == MSIDBSTATE.MSIDBSTATE_ERROR)
                {
                    return false;
                }

                System.IntPtr hView;
                MSIERROR result = MSIERROR.ERROR_FUNCTION_FAILED;

                result = MSIAPI.MsiDatabaseOpenView(hDatabase, query, out hView);

                if (result != MSIERROR.ERROR_SUCCESS)
                {
                    return false;
                }

                result = MSIAPI.MsiViewExecute(hView, System.IntPtr.Zero);

                while (true)
                {
                    result = MSIAPI.MsiViewFetch(hView, ref hRecord);
                    if (hRecord == System.IntPtr.Zero || result == MSIERROR.ERROR_NO_MORE_ITEMS)
                    {
                        break;
                    }

                    MsiDirectory row = new MsiDirectory();
                    // Columns are read from 1 up to rows, and the switch stores only indexes 1 to
                    // 3.
                    for (int i = 1; i <= rows; i++)
                    {
                        result = MSIAPI.MsiRecordGetString(hRecord, (uint)i, value, ref szValue);
                        if (result == MSIERROR.ERROR_MORE_DATA)
                        {
                            szValue += 1;
                            value = new StringBuilder((int)szValue);
                            result = MSIAPI.MsiRecordGetString(hRecord, (uint)i, value, ref szValue);
                        }

                        if (result == MSIERROR.ERROR_SUCCESS && value.Length > 0)
                        {
                            // A root directory has no parent, so DirectoryParent stays null for
                            // it; GetFullPathByDefDir then finds no parent row.
                            switch (i)
                            {
                                case 1: // Directory
                                    row.Directory = value.ToString();
                                    break;

                                case 2: // Parent Directory
                                    row.DirectoryParent = value.ToString();
                                    break;

                                case 3: // DefaultDir
                                    row.DefaultDir = value.ToString();
                                    break;
                            }
                        }
                    }

                    table.Add(row);
                }

                MSIAPI.MsiCloseHandle(hView);
                return true;
            }
            catch (OutOfMemoryException)
            {
                // As in the other readers, rows read before the failure stay in table, and the
                // caller sees false.
                return false;
            }
        }

        #endregion Private Method
    }
}
