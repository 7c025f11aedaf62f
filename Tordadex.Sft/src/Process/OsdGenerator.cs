/*
 * Builds per-application OSD descriptors and a package manifest from a parsed package's file tree
 * and captured registry. The constructor collects every shortcut that has a target and every
 * executable in the tree. GetOsdFiles turns each shortcut into a SoftPkg, reading file
 * associations, shell verbs and icons from the captured classes keys. It then adds packages for
 * other programs that those shell verbs launch. Generate stamps the package ID and size into each
 * SoftPkg, writes one .osd per application, copies the gathered icons into the icon folder and
 * writes the manifest. Instance state carries results from one step to the next, so the OSD list
 * must come from GetOsdFiles on the same instance before Generate writes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media.Imaging;
using System.Xml.Schema;

using ZetaLongPaths;

using log4net;

using BusinessLayer.Common.Messaging;

using Tordadex.Sft.Configuration;
using Tordadex.Sft.DiffSettings;
using Tordadex.Sft.Exe;
using Tordadex.Sft.Helpers;
using Tordadex.Sft.Process.Manifest;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.Utils;
using Tordadex.Sft.WpfHelpers;

using IWshRuntimeLibrary;

using Environment = Tordadex.Sft.Process.OSD.Environment;
using PkgsManifestData = Tordadex.Sft.Process.Manifest.Package;
using File = System.IO.File;
using FileAttributes = System.IO.FileAttributes;
using Shortcut = Tordadex.Sft.Process.OSD.Shortcut;

namespace Tordadex.Sft.Process
{
    /// <summary>
    /// An instance keeps icons, file names and registry findings in lists that it only ever adds
    /// to. A second GetOsdFiles or Generate on the same instance therefore still sees the entries
    /// from the first run.
    /// </summary>
    public class OsdGenerator
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The numeric values match the Windows Installer install-state codes. Advertised and
        /// Removed both equal 1, so the value 1 alone cannot tell them apart.
        /// </summary>
        public enum InstallState : int
        {
            NotUsed = -7,  // component disabled
            BadConfig = -6,  // configuration data corrupt
            Incomplete = -5,  // installation suspended or in progress
            SourceAbsent = -4,  // run from source, source is unavailable
            MoreData = -3,  // return buffer overflow
            InvalidArg = -2,  // invalid function argument
            Unknown = -1,  // unrecognized product or feature
            Broken = 0,  // broken
            Advertised = 1,  // advertised feature
            Removed = 1,  // component being removed (action state, not settable)
            Absent = 2,  // uninstalled (or action state absent but clients remain)
            Local = 3,  // installed on local drive
            Source = 4,  // run from source, CD or net
            Default = 5,  // use default, local or source
        }
        [DllImport("Shell32.dll")]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref Exe.SHFILEINFO psfi, int cbFileInfo, uint uFlags);

        [DllImport("shell32.dll")]
        private static extern IntPtr ExtractIcon(IntPtr hInst, [MarshalAs(UnmanagedType.LPTStr)] string lpszExeFileName, int nIconIndex);

        [DllImport("shell32.dll")]
        private static extern IntPtr ExtractIconEx([MarshalAs(UnmanagedType.LPTStr)] string szFileName, int nIconIndex, IntPtr[] phIconLarge, IntPtr[] phIconSmall, uint nIcons);


        public const int MaxFeatureLength = 38;
        public const int MaxGuidLength = 38;
        public const int MaxPathLength = 1024;

        /// <summary>
        /// Derived from PackageName on every read. For example, PackageName "Foo" gives
        /// "Foo_manifest.xml", and renaming the package renames the manifest.
        /// </summary>
        public string ManifestName { get { return string.Format("{0}_manifest.xml", this.PackageName); } }

        /// <summary>
        /// When set, each OSD entry added to FileNames becomes "ParentFolder\Name.osd" instead of a
        /// bare "Name.osd". The constructor leaves it unset.
        /// </summary>
        public string ParentFolder { get; set; }

        public string Description { get; set; }

        public string PackageName { get; set; }

        public List<String> FileNames { get; set; }

        private string iconDir;
        /// <summary>
        /// Falls back to "&lt;PackageName&gt; Icons" while no value, or an empty one, is stored.
        /// The same text is used as a folder under the current directory and inside the
        /// %SFT_MIME_SOURCE% icon paths. Icon destinations built earlier keep the name that was in
        /// force when they were built.
        /// </summary>
        public string IconDirectory
        {
            get
            {
                if (String.IsNullOrEmpty(iconDir))
                {
                    return string.Format("{0} Icons", this.PackageName);
                }
                else
                {
                    return iconDir;
                }
            }
            set
            {
                iconDir = value;
            }
        }

        private SftEntities Entities { get; set; }

        /// <summary>
        /// Created once per instance. Every OSD built from a registry command shares this GUID,
        /// while each shortcut-based OSD gets a fresh one.
        /// </summary>
        private Guid SoftPackageGuid { get; set; }

        private string PackageVersion { get; set; }

        private string SoftGridVersion { get; set; }

        private string ServerHref { get; set; }

        /// <summary>
        /// Relative path "&lt;last folder of assetDir&gt;\osguard.cp", set by the constructor and
        /// copied into each CodeBase.
        /// </summary>
        private string SysGuardFile { get; set; }

        /// <summary>
        /// Filled once by the constructor with .lnk entries that have a target, in tree order.
        /// GetOsdFiles walks this list.
        /// </summary>
        private List<SftFileEntity> Shortcuts { get; set; }

        /// <summary>
        /// Every .exe entry in the package tree. Missing targets, icon sources, versions and entity
        /// names are all resolved against it by file name.
        /// </summary>
        private List<SftFileEntity> exeFiles { get; set; }

        /// <summary>
        /// ProgId keys that have at least one shell verb whose command does not name the shortcut
        /// target being processed. ParseProgId adds them and searchUnickPrograms reads them later.
        /// </summary>
        private List<SftKeyEntity> keysWithDiffProg { get; set; }

        /// <summary>
        /// Upper-cased file names of targets that some ProgId verb launches. searchUnickPrograms
        /// drops any command that mentions one of them.
        /// </summary>
        private List<string> listOfNames { get; set; }


        /// <summary>
        /// Pairs of an icon file on disk and its %SFT_MIME_SOURCE% destination. It is filled while
        /// OSDs are built, searched by GetManifestApp and copied out by saveIcons.
        /// </summary>
        public List<LnkIcons> iconsArray = new List<LnkIcons>();

        #region Constructors
        /// <summary>
        /// The lists must be created before the two tree walks at the end, because those walks add
        /// into Shortcuts and exeFiles.
        /// </summary>
        public OsdGenerator(SftEntities entities, string packageName, string assetDir)
        {
            this.Entities = entities;
            this.PackageName = packageName;

            // With no package name, the whole assetDir string becomes PackageName, and that then
            // shapes ManifestName and IconDirectory.
            if (string.IsNullOrEmpty(this.PackageName))
            {
                this.PackageName = assetDir;
            }

            this.SoftPackageGuid = Guid.NewGuid();
            this.PackageVersion = OSDtemplate.DefaultPackageVersion;
            this.SoftGridVersion = OSDtemplate.DefaultSoftGridVersion;
            this.ServerHref = OSDtemplate.DefaultServerHref;
            // Example: assetDir "D:\Out\MyApp\" trims to "D:\Out\MyApp", the text after the last
            // backslash is "MyApp", and SysGuardFile becomes "MyApp\osguard.cp".
            string name = assetDir.TrimEnd("\\".ToCharArray());
            string parentFolder = name.Substring(name.LastIndexOf("\\") + 1);
            this.SysGuardFile = String.Format("{0}\\{1}", parentFolder, "osguard.cp");
            this.Shortcuts = new List<SftFileEntity>();
            exeFiles = new List<SftFileEntity>();
            keysWithDiffProg = new List<SftKeyEntity>();
            listOfNames = new List<string>();
            // The manifest name is listed first; OSD paths and icon files are appended after it as
            // they are produced.
            this.FileNames = new List<string> { this.ManifestName };
            GetShortcuts(Entities.FileSystem);
            GetExe(Entities.FileSystem);
        }
        #endregion

        /// <summary>
        /// Builds the OSD list with no diff file path, so DiffFilePath is null for this run, then
        /// writes everything.
        /// </summary>
        public void Generate(SftFile sftFile)
        {
            this.Generate(this.GetOsdFiles(null), sftFile);
        }

        #region Generate package methods
        public void Generate(List<SoftPkg> osdList,  SftFile sftFile)
        {
            // The package and version GUIDs are upper-cased once here and reused in every CodeBase
            // and in the manifest header.
            var id = sftFile.GetSection<INDX>().PackageID;
            string packageId = id.ToString().ToUpper();
            string versionId = sftFile.GetSection<CONT>().Version.ToString().ToUpper();
            string sftName = BindingHelper.Instance.PackageName + ".sft";
            foreach (SoftPkg item in osdList)
            {
                item.Implementation.CodeBase.Guid = packageId;
                item.Implementation.CodeBase.Size = sftFile.PacketSize;
                // sftName always ends in ".sft", so it is never empty. An HRefPckName that differs
                // from it, including an already prefixed one, is first reset to the bare name.
                if (!string.IsNullOrEmpty(sftName) && !item.Implementation.CodeBase.HRefPckName.Equals(sftName))
                {
                    item.Implementation.CodeBase.HRefPckName = sftName;
                }
                // Example: PackageName "Foo" with AssetFolder "assets" gives "assets/Foo.sft".
                // With AssetFolder null it gives "/Foo.sft". Resetting first keeps repeated calls
                // from stacking prefixes, because "assets/Foo.sft" goes back to "Foo.sft" before
                // the prefix is added again.
                if (sftName.Equals(item.Implementation.CodeBase.HRefPckName) && !item.Implementation.CodeBase.HRefPckName.Contains("/"))
                {
                    item.Implementation.CodeBase.HRefPckName = string.Format("{0}/{1}", SpecialFolders.AssetFolder == null ? string.Empty : SpecialFolders.AssetFolder, sftName);
                }
            }

            foreach (SoftPkg item in osdList)
            {
                // ScriptsCleanup changes the item in place and returns the same object, so the
                // list entry is what gets serialized.
                var itemToSerialize = ScriptsCleanup(item);
                string filename = UTF8Encode(string.Format("{0}.osd", item.Name));
                // If the OSD was saved earlier under another name, that old file is deleted before
                // the new one is written. A failed delete is only logged, and OldFilename then
                // keeps the old path.
                if (!filename.Equals(item.OldFilename) && !string.IsNullOrEmpty(item.OldFilename))
                {
                    try
                    {
                        File.Delete(item.OldFilename);
                        item.OldFilename = item.FileName;
                    }
                    catch (Exception e)
                    {
                        Log.Error(e.Message);
                    }
                }
                // On the first save there is no old name yet, so the current FileName is recorded
                // for the next comparison.
                if (string.IsNullOrEmpty(item.OldFilename))
                {
                    item.OldFilename = item.FileName;
                }
                itemToSerialize.Serialize(filename);
                FileNames.Add(filename);
            }
            // saveIcons creates IconDirectory when it is missing. It has to run first, because
            // Directory.GetFiles below throws when the folder does not exist.
            saveIcons(iconsArray);
            //find icons
            string[] files = Directory.GetFiles(IconDirectory, "*.ico");
            //save in osx_manifest file
            foreach (var fileN in files)
            {
                // The paths come back prefixed with the relative IconDirectory, for example "Foo
                // Icons\App.ico", and are listed as they are.
                FileNames.Add(fileN);
            }
            // The manifest is built last. GetManifestApp can still add icons and rewrite an .osd
            // file, and those changes land after the loop above.
            PkgsManifestData manifestPackage = CreateManifestStructure(osdList, packageId, versionId);
            manifestPackage.Serialize(this.ManifestName);
        }

        static void CrearOldFolders()
        {
            if (!String.IsNullOrEmpty(BindingHelper.Instance.OldPackageName))
            {
                //clear old osx file
                string oldOsxName = String.Format("{0}_manifest.xml", BindingHelper.Instance.OldPackageName);
                try
                {
                    if (File.Exists(oldOsxName))
                    {
                        File.Delete(oldOsxName);
                    }
                }
                catch (Exception) { }

                try
                {
                    Directory.GetFiles(String.Format("{0} Icons", BindingHelper.Instance.OldPackageName)).ToList();
                    string folderPath = String.Format("{0} Icons", BindingHelper.Instance.OldPackageName);
                    Directory.Exists(folderPath);
                }
                catch (Exception) { }
            }
        }
        #endregion

        #region Search exe files and links
        /// <summary>
        /// Get all links from folder in Sft
        /// </summary>
        /// <param name="entity">Instance of SftEntities. Sft folders structure</param>
        private void GetShortcuts(SftDirEntity entity)
        {
            // Depth-first walk: a subfolder is searched as soon as it is met, so the result
            // follows FileSystemEntity order. Any entry that is not a folder is cast to
            // SftFileEntity.
            foreach (var item in entity.FileSystemEntity)
            {
                if (item is SftDirEntity)
                {
                    this.GetShortcuts((SftDirEntity)item);
                }
                else
                {
                    // The extension test ignores case, so ".LNK" also matches. A shortcut whose
                    // target could not be read is skipped.
                    if (Path.GetExtension(item.Name).Equals(".lnk", StringComparison.CurrentCultureIgnoreCase)
                        && !String.IsNullOrEmpty(item.ShTarget))
                    {
                        var item2 = ((SftFileEntity)item);
                        Shortcuts.Add(item2);
                    }
                }
            }
        }
        /// <summary>
        /// Get all executable files from folder in Sft
        /// </summary>
        /// <param name="entity">Instance of SftEntities. Sft folders structure</param>
        private void GetExe(SftDirEntity entity)
        {
            // Same depth-first walk as GetShortcuts, collecting ".exe" entries regardless of case.
            foreach (var item in entity.FileSystemEntity)
            {
                if (item is SftDirEntity)
                {
                    this.GetExe((SftDirEntity)item);
                }
                else
                {
                    if (Path.GetExtension(item.Name).Equals(".exe", StringComparison.CurrentCultureIgnoreCase))
                    {
                        exeFiles.Add((SftFileEntity)item);
                    }
                }
            }
        }
        #endregion




        #region copy icons to diff folder

        /// <summary>
        /// Reads the "&lt;PackageName&gt; Icons" folder that sits beside the diff file, whatever
        /// IconDirectory says. Example: a diff at "D:\w\a.diff" with PackageName "Foo" reads
        /// "D:\w\Foo Icons".
        /// </summary>
        private void CopyIcons()
        {
            var source = String.Format("{0}\\{1}", Path.GetDirectoryName(DiffFilePath), String.Concat(this.PackageName, " Icons"));
            if (Directory.Exists(source))
            {
                var destination = SftConfig.TempFolder;
                var info = new DirectoryInfo(source);

                foreach (var fileToCopy in info.GetFiles())
                {
                    // A file already in TempFolder is kept, so icons extracted earlier in this run
                    // win over the copies from the diff folder.
                    if (!File.Exists(Path.Combine(destination, fileToCopy.Name)))
                    {
                        fileToCopy.CopyTo(Path.Combine(destination, fileToCopy.Name));
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Round-trips the string through UTF-8. Well-formed text comes back unchanged, and an
        /// unpaired surrogate becomes the Unicode replacement character.
        /// </summary>
        public string UTF8Encode(string source)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(source);

            return Encoding.UTF8.GetString(bytes);
        }
        #region Logic parsing Link File

        /// <summary>
        /// Extracts one icon into TempFolder and returns its path, or null. source is an icon
        /// location such as "file,index". name is the wanted file name; when it does not end in
        /// ".ico", the file is named after source1 instead. The call that passes a target path
        /// third and the icon name second therefore still ends up with the icon name.
        /// </summary>
        private string storeTempIco(string source,string source1, string name)
        {
            // Special-folder tokens and environment variables in the location are resolved before
            // any parsing.
            source = SpecialFolders.GetStandardFolderName(source);
            source = SpecialFolders.ReplaceEnvironmentVariables(source);

            name = string.Concat(SftConfig.TempFolder, "\\" , name);
            if (!Path.GetExtension(name).ToLower().Equals(".ico"))
            {
                name = string.Concat(SftConfig.TempFolder, "\\", source1);
            }
            // An earlier file with the same name is removed. Its attributes are reset to Normal
            // first so that a read-only copy can still be deleted.
            if (File.Exists(name))
            {
               var  fileInfo = new FileInfo(name);    // attention to TFS 1747 - cyrilic in path
                fileInfo.Attributes =  FileAttributes.Normal; // must be delete
                fileInfo.Delete();
            }
            int iconIndex = -1;
            // Example: "c:\a.dll,-3" gives iconIndex -3 and source "c:\a.dll". When the text after
            // the comma is not a number, TryParse leaves iconIndex at 0, not -1.
            if (source.Contains(','))
            {
                var temp = source.Substring(source.LastIndexOf(',') + 1);
                int.TryParse(temp, out iconIndex);

                 source.Substring(source.LastIndexOf(',') - 1, 1);
                // When a quote stands right before the comma, that quote is cut off along with the
                // index.
                if (source.Substring(source.LastIndexOf(',') - 1, 1).Equals("\""))
                {
                    source = source.Substring(0, source.LastIndexOf(",")-1);

                }
                else
                {
                    source = source.Substring(0, source.LastIndexOf(","));
                }
               
            }

            if (source.Equals("\"%1\""))// Specific part of lnk with Chrome applications
            {
                return null;
            }

            // If the icon source is not on disk, it is looked up by file name among the package's
            // executables. This reuses pathToFile from SearchFile, which is null when nothing is
            // found.
            if (!File.Exists(source))
            {
                SearchFile(Path.GetDirectoryName(DiffFilePath), Path.GetFileName(source));
                source = pathToFile;
            }

            try
            {
                // A negative index is mapped to |index + 256| - 1 and floored at 0. A location
                // without a comma keeps -1, which becomes 254; -3 becomes 252; -256 becomes 0.
                if (iconIndex < 0)
                {
                    iconIndex = Math.Abs((iconIndex)+256);
                    iconIndex = iconIndex - 1;
                    if (iconIndex < 0)
                    { iconIndex = 0; }
                   
                    IconExtractor.SaveIcon(source, iconIndex, name);
                }
                else
                {
                    IconExtractor.SaveIcon(source, iconIndex, name);
                }
               

                return name;
            }
            catch (Exception ex)
            {
                Log.Error(Messages.GetText("ICO_WAS_NOT_EXT") + " " + source + " " + ex.Message + " \r \n " + ex.InnerException);
               
            }

            try
            {
                // Last resort: the first icon of the system shell32.dll. If that also fails, the
                // method returns null, and its callers then use getDefaultIcon.
                IconExtractor.SaveIcon(@"C:\Windows\System32\shell32.dll", 0, name);
               return name;
            }
            catch (Exception ex)
            {
                Log.Error(Messages.GetText("DEF_ICO_NOT_EXT") + " " + ex.Message + " \r \n ");
            }

            return null;
        }

        /// <summary>
        /// Set at the start of GetOsdFiles. Its folder is used by CopyIcons and stored in each
        /// shortcut-based SoftPkg as DiffFileLocation.
        /// </summary>
        private string DiffFilePath { get; set; }
        ////get all osd using .lnk files from sft

        public List<SoftPkg> GetOsdFiles(string diffFilePath, bool isDiffLoading = false)
        {
            // The order of the steps matters. The shortcut loop calls GetFileAssociations, which
            // fills keysWithDiffProg and listOfNames, and only afterwards are extra packages made
            // from those keys. extList is reset here; GetFileAssociations adds to it, so it must
            // not run before this line.
            DiffFilePath = diffFilePath;
            var osdData = new List<SoftPkg>();
            extList = new List<string>();

            foreach (var item in Shortcuts)
            {
                // Shortcuts are merged by file name without extension, ignoring case. Example:
                // "App.lnk" on the desktop and in the Start menu both end up in the single package
                // "App".
                var itemSoft = osdData.Find(pkg => pkg.Name.Equals(Path.GetFileNameWithoutExtension(item.Name), StringComparison.CurrentCultureIgnoreCase));
                if (itemSoft != null)
                {
                    //get ico form mime source

                    var iconPath = this.storeTempIco(item.ShIcon, item.ShTarget, String.Format("{0}.ico", itemSoft.Name));            
                    if (iconPath == null)
                    {
                        iconPath = getDefaultIcon();
                    }

                    if (!String.IsNullOrEmpty(iconPath))
                    {

                        iconsArray.Add(new LnkIcons(iconPath, string.Format("%SFT_MIME_SOURCE%/{0}/{1}.ico", IconDirectory, itemSoft.Name)));
                    }
                    
                    //add shortcut
                    var shortCut = new Shortcut
                                       {
                                           Location = SpecialFolders.GetRegisterValue(Path.GetDirectoryName(item.FullName)),
                                           FileName = item.Name,
                                           Overridden = "FALSE",
                                           Icon = itemSoft.MgmtShortcutList[0].Icon,
                                           Display = itemSoft.MgmtShortcutList[0].Display
                                       };
                    // MgmtShortcutList[0] always exists here, because every package built from a
                    // shortcut starts with one; the extra shortcut copies its icon and display
                    // text. With a MapTo such as "C:\Menu\App.lnk" and name "App.lnk", the
                    // location becomes "C:\Menu".
                    if (isDiffLoading && !String.IsNullOrEmpty(item.MapTo))
                    {
                        shortCut.Location = item.MapTo.Replace(@"\" + item.Name, String.Empty);
                    }
                    itemSoft.MgmtShortcutList.Add(shortCut);
                    foreach (var fileAssoc in itemSoft.MgmtFileAssociation.FileExtensionList)
                    {
                        // The merged package's extensions are added to extList once more for each
                        // extra shortcut.
                        extList.Add("."+fileAssoc.Ext.ToLower());
                    }
                    
                }
                else
                {
                    // The flag is always true here, whatever isDiffLoading says, so the shortcut
                    // location comes from MapTo or stays empty.
                    var osdItem = CreateOsdStructure(item, true);
                    osdData.Add(osdItem);
                    foreach (var fileAssoc in osdItem.MgmtFileAssociation.FileExtensionList)
                    {
                        extList.Add("." + fileAssoc.Ext.ToLower());
                    }
                }
            }

            // Commands collected from ProgIds whose verbs launch none of the shortcut targets
            // become packages of their own.
            var unickExeDyn = searchUnickPrograms(keysWithDiffProg);
            foreach (var targetFile in unickExeDyn)
            {
                // Uses the second ".EXE" when there is one, so a command such as "c:\app.exe"
                // "c:\x.exe" %1 splits after the later executable. With one ".EXE", everything
                // after it becomes the arguments. Example: "c:\p\a.exe /o %1" gives exePath
                // "c:\p\a.exe" and arguments " /o %1". A command with no ".EXE" names no
                // program and is skipped.
                var exeIndex = targetFile.ToUpper().IndexOf(".EXE");
                if (exeIndex < 0)
                {
                    continue;
                }
                var lastExeIndex = targetFile.ToUpper().IndexOf(".EXE", exeIndex + 4);
                exeIndex = lastExeIndex < 0 ? exeIndex : lastExeIndex;
                var arguments = targetFile.Substring(exeIndex + ".EXE".Length);
                var exePath = targetFile.Substring(0, targetFile.Length - arguments.Length);
                // A null result means the path was empty after cleanup, and that command is
                // skipped.
                var itemSoft = CreateOsdStructure(exePath, arguments);
                if (itemSoft!=null)
                osdData.Add(itemSoft);
            }
            // Runs after all OSDs are built, so temp icons extracted in this run are not replaced
            // by copies from the diff folder.
            CopyIcons();
            return osdData;
        }

        /// <summary>
        /// A fixed path under the process's current directory; this method does not check that the
        /// file exists.
        /// </summary>
        private string getDefaultIcon()
        {
            string icoPath = System.Environment.CurrentDirectory + "\\Images\\DefaultIcon.ico";
            return icoPath;
        }



        #region Get Unick programs with help symbol(*)

        /// <summary>
        /// Turns the ProgId keys gathered by ParseProgId into distinct launch commands. Every key
        /// in the list has a "shell" subkey, because ParseProgId adds a key only after finding one.
        /// </summary>
        private List<string> searchUnickPrograms(List<SftKeyEntity> keysWithDiffProg)
        {
            var targetsList = new List<string>();
            foreach (var item in keysWithDiffProg)
            {
                var shellKey = item.RegisterEntities.Find(a => a.ShortName.Equals("shell", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;
                // Each verb is a subkey of "shell"; a "(Default)" entry there names the default
                // verb and is not a verb itself.
                var openKeys = shellKey.RegisterEntities.FindAll(a => (!a.ShortName.Equals("(Default)", StringComparison.CurrentCultureIgnoreCase))
                                                                   && (a is SftKeyEntity));
                foreach (SftKeyEntity key in openKeys)
                {
                    var commandKey = key.RegisterEntities.Find(a => a.ShortName.Equals("Command", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;
                    SftValueEntity default_key = null;
                    string exeStr = null;
                    if (commandKey != null)
                    {
                        default_key = commandKey.RegisterEntities.Find(a => a.ShortName.Equals("(Default)", StringComparison.CurrentCultureIgnoreCase)) as SftValueEntity;
                    }
                    if (default_key != null)
                    {
                        exeStr = default_key.ValueStr;
                    }

                    // A verb is used only when it has a "Command" subkey whose default value holds
                    // text.
                    if ((commandKey != null) && (default_key != null) && (exeStr != null))
                    {
                        bool is_cont = false;
                        // The test is a substring match that ignores case. With listOfNames
                        // ["APP.EXE"], the command "c:\app\app.exe %1" is skipped and
                        // "c:\tools\viewer.exe %1" is kept.
                        foreach (string p_name in listOfNames)
                        {
                            if (exeStr.ToUpper().Contains(p_name.ToUpper()))
                            {
                                is_cont = true;
                            }

                        }

                        // Duplicates are found ignoring case, and each command is stored
                        // lower-cased, so "C:\V.EXE %1" and "c:\v.exe %1" give one entry.
                        if ((!is_cont) && (!targetsList.Contains(exeStr, System.StringComparer.CurrentCultureIgnoreCase)))
                            targetsList.Add(exeStr.ToLower());
                    };
                }

            }

            return targetsList;
        }
        #endregion

        //save ico files in the current directory
        private void saveIcons(List<LnkIcons> arr)
        {
            // The folder is created through ZetaLongPaths, which also handles paths beyond the
            // classic length limit.
            if (!Directory.Exists(IconDirectory))
            {
                ZlpDirectoryInfo di = new ZlpDirectoryInfo(IconDirectory);
                di.Create();
            }
            foreach (var icon in arr)
            {
                // The destination is "<current dir>\<IconDirectory>\<source file name>". Later
                // icons that share a file name overwrite earlier ones there.
                var repath = string.Format(@"{0}\{1}\{2}",
                                           Directory.GetCurrentDirectory(), IconDirectory, Path.GetFileName(icon.sourcePath));
                // Some entries carry the %SFT_MIME_SOURCE% token in their source; removing it
                // leaves the remaining text to be tried as a file path.
                if (icon.sourcePath != null && icon.sourcePath.Contains("%SFT_MIME_SOURCE%"))
                {
                    icon.sourcePath = icon.sourcePath.Replace("%SFT_MIME_SOURCE%", String.Empty);
                }
                if (!string.IsNullOrEmpty(icon.sourcePath))
                {
                    // An icon is copied only when its source exists and is neither its own
                    // destination nor already the target file.
                    if (System.IO.File.Exists(icon.sourcePath) && (icon.sourcePath != icon.destPath && icon.sourcePath != repath))
                    {

                        if (System.IO.File.Exists(repath))
                        {
                            ZlpFileInfo fileInfo = new ZlpFileInfo(repath);// attention to TFS 1747 - cyrilic in path
                        }


                        // The version is looked up by the icon's file name among the package
                        // executables, so an icon whose name matches no executable gets no suffix.
                        var packageVersion = this.getFileVersion(Path.GetFileName(icon.sourcePath));
                        if (packageVersion != OSDtemplate.DefaultPackageVersion)
                        {
                            repath = repath.Insert(repath.Length - Path.GetExtension(repath).Length, " " + packageVersion);
                            ZlpFileInfo SourseFile = new ZlpFileInfo(icon.sourcePath);
                            SourseFile.CopyTo(repath, true);
                        }
                        else if (icon.sourcePath != repath)
                        {
                            // A failed copy, for example because the destination is locked, is
                            // ignored and the old file stays.
                            try
                            {
                                File.Copy(icon.sourcePath, repath, true);
                            }
                            catch (Exception)
                            {
                            }
                        }

                    }
                    else if (!(System.IO.File.Exists(icon.sourcePath)))
                    {
                        // When the source is missing, the embedded default icon is written in its
                        // place; the encoder used writes PNG data under the .ico name.
                        var source = new BitmapImage();
                        source.BeginInit();

                        source.UriSource = new Uri(@"pack://application:,,,/Images/DefaultIcon.ico");

                        source.EndInit();

                        var encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(source));
                        using (var filestream = new FileStream(repath, FileMode.Create))
                            encoder.Save(filestream);
                    }
                }
           }

            //copy defaultIcon

            string source2 = SftConfig.TempFolder;
            // Every file in TempFolder is also copied into the icon folder, and names that already
            // exist there are skipped.
            if (Directory.Exists(source2))
            {
                var info = new DirectoryInfo(source2);

                foreach (var fileToCopy in info.GetFiles())
                {
                    if (File.Exists(Path.Combine(source2, fileToCopy.Name)))
                    {
                        var destination = String.Format(@"{0}\{1}",
                                           Directory.GetCurrentDirectory(), IconDirectory);

                        if (!File.Exists(Path.Combine(destination, fileToCopy.Name)))
                        {
                            fileToCopy.CopyTo(Path.Combine(destination, fileToCopy.Name));
                        }
                    }
                    
                }
            }
        }
        

        /// <summary>
        /// Output slot of SearchFile, read straight after each call.
        /// </summary>
        private string pathToFile;
        /// <summary>
        /// Dotted lower-case extensions such as ".txt" seen during the current GetOsdFiles run. It
        /// stays null until GetOsdFiles creates it.
        /// </summary>
        private List<string> extList;

        /// <summary>
        /// Leaves pathToFile at the last package executable whose name matches exactly
        /// (case-sensitive). When nothing matches, it is null.
        /// </summary>
        private void SearchFile(string sDir, string inputfile)
        {
            // Cleared first, so a stale result from an earlier search never survives an empty or
            // unmatched name.
            pathToFile = null;
            if (string.IsNullOrEmpty(inputfile)) return;

            try
            {
                // Every executable is checked and no loop exits early, so with duplicate names the
                // last one in tree order wins.
                foreach (var t in exeFiles)
                {
                    if (t.Name.Equals(Path.GetFileName(inputfile)))
                    {
                        pathToFile = t.FullName;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Builds one SoftPkg for a shortcut, with its own GUID and a single shortcut entry. As
        /// side effects it adds the OSD name to FileNames, icons to iconsArray, and ProgId findings
        /// to listOfNames and keysWithDiffProg.
        /// </summary>
        private SoftPkg CreateOsdStructure(SftFileEntity linkFile, bool isDiffLoading = false)
        {
            var folder = Path.GetDirectoryName(linkFile.FullName);
            var filename = Path.GetFileName(linkFile.FullName);
            var osdFile = Path.ChangeExtension(filename, "osd");
            var osdFilePath = !String.IsNullOrEmpty(ParentFolder) ? String.Format("{0}\\{1}", ParentFolder, osdFile) : osdFile;
            // Example: "App.lnk" with ParentFolder "Out" adds "Out\App.osd"; with no ParentFolder
            // it adds "App.osd".
            this.FileNames.Add(osdFilePath);
            var targetName = linkFile.ShTarget;
            // Without a working directory on the shortcut, the target's folder is used, so the
            // target must then contain a backslash; "C:\App\app.exe" gives "C:\App".
            var workingDir =
                SpecialFolders.GetRegisterValue(!string.IsNullOrEmpty(linkFile.ShWorkingDir)
                                                                    ? linkFile.ShWorkingDir
                                                                    : targetName.Substring(0, targetName.LastIndexOf("\\")));

            var folder2 = String.Empty;
            // A normal load takes the shortcut's folder in the package tree. A diff load takes the
            // MapTo folder, and stays empty when there is no MapTo.
            if (!isDiffLoading)
            {
                folder2 = SpecialFolders.GetRegisterValue(Path.GetDirectoryName(linkFile.FullName));
            }
            else if (!String.IsNullOrEmpty(linkFile.MapTo))
            {
                folder2 = linkFile.MapTo.Replace(@"\" + linkFile.Name, String.Empty);
            }

            var type = GetApplicationType(linkFile.ShTarget);
            // A target missing from disk is looked up by file name among the package executables.
            // Associations are then read for the found path, or for the original target when
            // nothing matched.
            if (!File.Exists(linkFile.ShTarget))
            {
                SearchFile(Path.GetDirectoryName(DiffFilePath), Path.GetFileName(linkFile.ShTarget));
            }
            MgmtFileAssociation fileAssocs;
            if (!File.Exists(linkFile.ShTarget) && pathToFile != null)
            {
                fileAssocs = GetFileAssociations(pathToFile, ref iconsArray);
            }
            else
            {
                fileAssocs = GetFileAssociations(linkFile.ShTarget, ref iconsArray);
            }


            string packageVersion = OSDtemplate.DefaultPackageVersion;
             packageVersion = getFileVersion(Path.GetFileName(linkFile.ShTarget));

            // Without a package name, the configured product name is used, both here and for every
            // later package.
            if (String.IsNullOrEmpty(PackageName))
            {
                PackageName = SftConfig.ProductName;
            }
            var osdItem = new SoftPkg
                              {
                                  Guid = Guid.NewGuid().ToString().ToUpper(),
                                  Name = Path.GetFileNameWithoutExtension(linkFile.FullName),
                                  DiffFileLocation = Path.GetDirectoryName(DiffFilePath),
                                  Version = packageVersion,
                                  Dependency = new Dependency { ClientVersion = new ClientVersion { Version = this.SoftGridVersion } },
                                  Package = new Process.OSD.Package { Name = this.PackageName },
                                  Abstract = this.Description,
                                  MgmtShortcutList = new ObservableCollection<Shortcut>(),
                                  MgmtFileAssociation = fileAssocs != null ? fileAssocs : new MgmtFileAssociation()
                              };


            var exe = new exeInfo();
            // The VM and subsystem values are read from the shortcut's target.
            exe = ExecutableInfo.getVmSubsystem(linkFile.ShTarget);
           
            var argumentList = new StringBuilder();
            // The shortcut's own ArgList is sorted in place by Pos. Example: (Pos 2, "x") and (Pos
            // 1, "a b", quoted) join as "\"a b\" x" after trimming.
            linkFile.ArgList.Sort((a, b) =>
                                  a.Pos.CompareTo(b.Pos)
                );
            foreach (Argument arg in linkFile.ArgList)
            {
                argumentList.AppendFormat(arg.Quotes == 1 ? "\"{0}\" " : "{0} ", arg.Value);
            }
            argumentList = new StringBuilder(argumentList.ToString().Trim());

            // The CodeBase HRef is "<ServerHref>/<SftName>.sft", while Generate later fills in the
            // package GUID, the size and the package file name.
            osdItem.Implementation = new Process.OSD.Implementation
                                         {
                                             CodeBase = new CodeBase
                                                            {
                                                                HRef = String.Format("{0}/{1}.sft", this.ServerHref, BindingHelper.Instance.SftName),
                                                                Parameters = SpecialFolders.GetRegisterValue(argumentList.ToString()),
                                                                FileName = SpecialFolders.GetRegisterValue(linkFile.ShTarget),
                                                                SysGuardFile = SysGuardFile
                                                            },
                                             VirtualEnv = new VirtualEnv
                                                              {
                                                                  TerminateChildren = "FALSE",
                                                                  EnvironmentList = new ObservableCollection<Environment>()
                                                              },
                                            WorkingDir = workingDir + (workingDir.EndsWith(@"\") ? string.Empty : @"\"),
                                             VM = new Process.OSD.VM
                                                      {
                                                          Value = exe.vm,
                                                          SubSystem = new SubSystem() {Value = exe.subsystem}
                                                      },
                                                                OSList = new List<OS>()
                                         };
            // PATH inside the virtual environment becomes a fixed program-files folder, then the
            // existing %PATH%, then the working directory.
            osdItem.Implementation.VirtualEnv.EnvironmentList.Add(new Process.OSD.Environment()
                                                                       {
                                                                           Variable = "PATH",
                                                                           Value =
                                                                               "%CSIDL_PROGRAM_FILES%\\Microsoft Application Virtualization Sequencer\\;%PATH%;" +
                                                                               workingDir + ";"
                                                                       });
            //get shortcut icon
                var iconName = String.Format("{0}.ico", Path.GetFileNameWithoutExtension(linkFile.Name));
                // Here the target is passed as the file name, and since it normally does not end
                // in ".ico", the temp file takes iconName instead, for example "App.ico".
                var fileIconPath = storeTempIco(linkFile.ShIcon, iconName, linkFile.ShTarget);
                if (fileIconPath == null)
                {
                    fileIconPath = getDefaultIcon();
                }
                if (!String.IsNullOrEmpty(fileIconPath))
                {
                    iconsArray.Add(new LnkIcons(fileIconPath, iconName));
                }
                // Overridden is "TRUE" only for shortcuts built here. BaseLink keeps the source
                // entity so that the manifest can read the shortcut's arguments later.
                osdItem.MgmtShortcutList.Add(new Shortcut
                                                 {
                                                      Location = folder2,
                                                      FileName = linkFile.Name,
                                                      Overridden = "TRUE",
                                                      Display = Path.GetFileNameWithoutExtension(linkFile.Name),
                                                      Icon = string.Format("%SFT_MIME_SOURCE%/{0}/{1}", this.IconDirectory, iconName),
                                                      BaseLink = linkFile
                                                 });

            return osdItem;
        }

        /// <summary>
        /// Example: "run.BAT" and "x.cmd" give "console", while "app.exe" or any other extension
        /// gives "windows".
        /// </summary>
        private static string GetApplicationType(string file)
        {
            var extension = Path.GetExtension(file);
            return !extension.Equals(".bat", StringComparison.CurrentCultureIgnoreCase)
                   && !extension.Equals(".cmd", StringComparison.CurrentCultureIgnoreCase)
                       ? "windows"
                       : "console";
        }

       

        /// <summary>
        /// Builds a SoftPkg for a program found only through a registry shell command. It carries
        /// the instance-wide GUID, starts with no shortcuts, and its icon comes from the program
        /// file itself.
        /// </summary>
        private SoftPkg CreateOsdStructure(string targetFile, string Arguments)
        {
            if (targetFile.Equals(string.Empty)|| targetFile == null)
            {
                return null;
            }
            // NUL characters and quotes are removed, so "\"c:\app\viewer.exe\"" becomes
            // "c:\app\viewer.exe".
            targetFile = targetFile.Replace("\0", string.Empty).Trim();
            targetFile = targetFile.Replace("\"", string.Empty).Trim();
            // A bare name such as "tool.exe" is looked up along PATH. A path is rewritten with
            // registry-style folder tokens.
            targetFile = Path.GetDirectoryName(targetFile).Equals(String.Empty)? getSpecialPath(targetFile): SpecialFolders.GetRegisterValue(targetFile);

            var fullPath = SpecialFolders.GetStandartFolderPath(targetFile);
            var filename = Path.GetFileName(fullPath);
            // When an executable of the same name is in the package, its entity name becomes the
            // package name.
            var relateEnt = getFileEntity(filename);
            var osdFile = Path.ChangeExtension(filename, "osd");
            var osdFilePath = !String.IsNullOrEmpty(ParentFolder) ? String.Format("{0}\\{1}", ParentFolder, osdFile) : osdFile;
            this.FileNames.Add(osdFilePath);
            var workingDir = SpecialFolders.GetRegisterValue(Path.GetDirectoryName(fullPath));

            var type = GetApplicationType(targetFile);
            // Associations are matched by file name only, so verbs pointing at any folder's copy
            // of the program count.
            var fileAssocs = GetFileAssociations(Path.GetFileName(SpecialFolders.GetStandartFolderPath(targetFile)), ref iconsArray);
            string packageVersion = OSDtemplate.DefaultPackageVersion;
            packageVersion = getFileVersion(fullPath);
            // All packages built here share SoftPackageGuid, unlike the shortcut-based ones.
            var osdItem = new SoftPkg
                              {
                                  Guid = this.SoftPackageGuid.ToString().ToUpper(),
                                  Name = relateEnt != null? Path.GetFileNameWithoutExtension(relateEnt.FullName) :Path.GetFileNameWithoutExtension(fullPath),
                                  Version = packageVersion,
                                  Dependency = new Dependency { ClientVersion = new ClientVersion { Version = this.SoftGridVersion } },
                                  Package = new Process.OSD.Package { Name = this.PackageName },
                                  Abstract = this.Description,
                                  MgmtShortcutList = new ObservableCollection<Shortcut>(),
                                  MgmtFileAssociation = fileAssocs != null ? fileAssocs : new MgmtFileAssociation()
                              };
            var exe = new exeInfo();
            exe = ExecutableInfo.getVmSubsystem(SpecialFolders.GetStandartFolderPath(targetFile));
            osdItem.Implementation = new Process.OSD.Implementation
                                         {
                                             CodeBase = new CodeBase
                                                            {
                                                                HRef = String.Format("{0}/{1}.sft", this.ServerHref, BindingHelper.Instance.SftName),
                                                                Parameters = SpecialFolders.GetRegisterValue(Arguments),
                                                                FileName = targetFile,
                                                                SysGuardFile = SysGuardFile
                                                            },
                                             VirtualEnv = new VirtualEnv
                                                              {
                                                                  TerminateChildren = "FALSE",
                                                                  EnvironmentList = new ObservableCollection<Environment>()
                                                              },
                                             WorkingDir = workingDir,
                                             VM = new Process.OSD.VM
                                                      {
                                                          Value = exe.vm,
                                                          SubSystem = new SubSystem() {Value = exe.subsystem}
                                                      },
                                                                OSList = new List<OS>()
                                         };
            osdItem.Implementation.VirtualEnv.EnvironmentList.Add(new Environment()
                                                                      {
                                                                          Variable = "PATH",
                                                                          Value =
                                                                                  "%CSIDL_PROGRAM_FILES%\\Microsoft Application Virtualization Sequencer\\;%PATH%;" +
                                                                                  workingDir + ";"
                                                                      });
            // The shortcut list is empty, so the manifest icon for this package is later found in
            // iconsArray by name or replaced with the default icon.
            osdItem.MgmtShortcutList = new ObservableCollection<Shortcut>();

            var IcoName = Path.GetFileNameWithoutExtension(targetFile)+ ".ico";


            // A null result means no icon could be taken from the program. In that case the
            // embedded default icon is written to TempFolder under the program's name.
            var iconsArrays = Win32Api.ShortcutIconGet(targetFile, IcoName);

            if (iconsArrays != null)
            {
                iconsArray.Add(iconsArrays);
            }
            else
            {
                // The name is cleaned of illegal characters and then loses its extension, so the
                // file written below ends in a single ".ico".
                IcoName = Path.GetFileNameWithoutExtension(StringHelper.TrimIllegalCharsFromFileName(IcoName));

                //...create ico file from default Icon source
                var source = new BitmapImage();
                source.BeginInit();
                source.UriSource = new Uri(@"pack://application:,,,/Images/DefaultIcon.ico");
                source.EndInit();
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(source));
                string tempPath = Tordadex.Sft.Configuration.SftConfig.TempFolder + "\\" + IcoName + ".ico";
                using (var filestream = new FileStream(tempPath, FileMode.Create))
                    encoder.Save(filestream);

                if (File.Exists(tempPath))
                {
                    iconsArray.Add(new LnkIcons(tempPath, string.Format("%SFT_MIME_SOURCE%/{0}/{1}.ico", this.IconDirectory, IcoName)));
                }
            }

            return osdItem;
        }

        /// <summary>
        /// get executables file version
        /// </summary>
        /// <param name="filenameOnly"></param>
        /// <returns></returns>
        private string getFileVersion(string filenameOnly)
        {
            // Accepts either a bare file name or a full path; an empty value gives the default
            // version straight away.
            if (String.IsNullOrEmpty(filenameOnly)) { return OSDtemplate.DefaultPackageVersion; }
            String parsedSource;
            if (!Path.GetDirectoryName(filenameOnly).Equals(String.Empty))
            {
                parsedSource = Path.GetFileName(filenameOnly);
            }
            else
            {
                parsedSource = filenameOnly;
            }
        
           
            // A package executable matching by Name or ShortName, ignoring case, wins when its
            // file exists on disk. Otherwise a full path that exists on disk is read directly.
            foreach (var exe in exeFiles)
            {
                if (exe.Name.Equals(parsedSource, StringComparison.CurrentCultureIgnoreCase)
                    || exe.ShortName.Equals(parsedSource, StringComparison.CurrentCultureIgnoreCase))
                {
                    if (File.Exists(exe.FullName))
                    {
                        // The version is built from the four numeric parts, for example
                        // "6.1.7600.16385"; the text version string of the file is not used.
                        var fileVersion = FileVersionInfo.GetVersionInfo(exe.FullName);
                        var optionalVersion = fileVersion.FileMajorPart + "." + fileVersion.FileMinorPart + "." +
                                              fileVersion.FileBuildPart + "." + fileVersion.FilePrivatePart;
                        return optionalVersion;
                    }
                }
            }
            if (!Path.GetDirectoryName(filenameOnly).Equals(String.Empty) && File.Exists(filenameOnly))
            {
                var fileVersion = FileVersionInfo.GetVersionInfo(filenameOnly);
                var optionalVersion = fileVersion.FileMajorPart + "." + fileVersion.FileMinorPart + "." +
                                      fileVersion.FileBuildPart + "." + fileVersion.FilePrivatePart;
                return optionalVersion;
            }
            else
            {
                return OSDtemplate.DefaultPackageVersion;
            }
        }

        /// <summary>
        /// Returns the first package executable whose ShortName or Name equals the given name
        /// ignoring case, or null.
        /// </summary>
        private SftFileEntity getFileEntity(string filenameOnly)
        {
            foreach (var exe in exeFiles)
            {
                if (exe.ShortName.Equals(filenameOnly, StringComparison.CurrentCultureIgnoreCase)||
                    exe.Name.Equals(filenameOnly, StringComparison.CurrentCultureIgnoreCase))
                {
                    return exe;
                }
            }
            return null;
        }

        /// <summary>
        /// Every PATH folder is listed, and the first match by file name, ignoring case, wins. A
        /// PATH entry that does not exist (or is empty) is skipped.
        /// </summary>
        private string getSpecialPath(string targetFile)
        {
            // Example: "tool.exe" found in "C:\Bin" returns GetSpecialFolderPath("C:\Bin\")
            // followed by "tool.exe". When nothing is found, the bare name goes through
            // GetRegisterValue.
            String path = System.Environment.GetEnvironmentVariable("Path");

            List<String> tokens = path.Split(';').ToList();

            foreach (String d in tokens)
            {
                if (!Directory.Exists(d)) continue;
                var filExeList = Directory.GetFiles(d, "*.exe");
                foreach (var file in filExeList)
                {
                    if (targetFile.Equals(System.IO.Path.GetFileName(file),StringComparison.CurrentCultureIgnoreCase))
                    {
                        return SpecialFolders.GetSpecialFolderPath(d+"\\") + targetFile;
                    }
                }
            }
            return SpecialFolders.GetRegisterValue(targetFile);
        }



        /// <summary>
        /// The manifest header wraps both GUIDs in braces, for example "{ABC...}", and always uses
        /// Version "1". Each SoftPkg becomes one App with its shortcuts, file types and ProgIds.
        /// </summary>
        private PkgsManifestData CreateManifestStructure(List<SoftPkg> osdList, string packageId, string versionId)
        {
            Tordadex.Sft.Process.Manifest.Package package = new Tordadex.Sft.Process.Manifest.Package
                                                                 {
                                                                     Guid = "{" +packageId+"}",
                                                                     Name = this.PackageName,
                                                                     Version = "1",
                                                                     VersionGuid = "{" + versionId+"}",
                                                                     AppList = new List<Tordadex.Sft.Process.Manifest.App>()
                                                                 };
            foreach (var item in osdList)
            {
                var packageVersion = String.Empty;
                var hasVersion = false;

                // Only a version read from a file counts; the default version marks a package
                // without one and keeps icons free of a suffix.
                if (!item.Version.Equals(OSDtemplate.DefaultPackageVersion))
                {
                    packageVersion = item.Version;
                    hasVersion = true;
                }
                else
                {
                    packageVersion = OSDtemplate.DefaultPackageVersion;
                }

                Tordadex.Sft.Process.Manifest.App appItem = null;

                appItem = GetManifestApp(hasVersion, appItem, item, packageVersion);

                CreateManifestShortcutList(appItem, item, hasVersion, packageVersion);
                // Every file extension of the package becomes one Filetype entry, in the same
                // order.
                foreach (var fileExtension in item.MgmtFileAssociation.FileExtensionList)
                {
                    appItem.TypeListList.FiletypeList.Add(new Filetype
                                                              {
                                                                  Extension = fileExtension.Ext,
                                                                  ContentType = fileExtension.ContentType,
                                                                  PerceivedType = fileExtension.PerceivedType,
                                                                  ProgId = fileExtension.ProgId ,
                                                                  ShellNewEnabled = fileExtension.ShellNewEnabled
                                                              });
                }
                // The manifest takes ProgIdList.Clone() rather than the OSD's own list object.
                appItem.TypeListList.ProgIdList = item.MgmtFileAssociation.ProgIdList.Clone();
                package.AppList.Add(appItem);
            }
            return package;
        }

        /// <summary>
        /// Add shortcut info in manifest.osx
        /// </summary>
        /// <param name="appItem">manifest application section</param>
        /// <param name="item">osd item pkg</param>
        /// <param name="hasVersion">if version in exe file was detected</param>
        /// <param name="version">application version</param>
       private void CreateManifestShortcutList(Tordadex.Sft.Process.Manifest.App appItem, SoftPkg item, bool hasVersion, string version)
        {
            // Each OSD shortcut becomes one manifest shortcut. Its Parameters are read from the
            // .lnk file through GetArguments. A shortcut without BaseLink is represented by an
            // entity whose FullName is Location plus FileName.
            foreach (var shortcut in item.MgmtShortcutList)
            {
                version = " " + version;
                appItem.ShortcutList.Add(new Tordadex.Sft.Process.Manifest.Shortcut
                                             {
                                                 Location = shortcut.Location,
                                                 Icon = shortcut.Icon,
                                                 Parameters =
                                                     SpecialFolders.GetRegisterValue(
                                                         GetArguments(shortcut.BaseLink==null? new SftFileEntity { FullName = shortcut.Location + shortcut.FileName } : shortcut.BaseLink)),
                                                 Display = shortcut.Display
                                             });
            }
        }

        /// <summary>
        /// Builds the manifest App for one package and fills in its icon. When no icon is known, it
        /// falls back to an icon in iconsArray with the package's name, and otherwise creates the
        /// default icon, which also rewrites that package's .osd file.
        /// </summary>
        private Tordadex.Sft.Process.Manifest.App GetManifestApp(bool hasVersion, Tordadex.Sft.Process.Manifest.App appItem, SoftPkg item, string version)
        {

            if (hasVersion)
            {
                var version2 = " " + version;
                appItem = new Tordadex.Sft.Process.Manifest.App
                                   {
                                       Name = item.Name,
                                       Version = version,
                                       OSD = String.IsNullOrEmpty(item.FileName) ? String.Format("%SFT_MIME_SOURCE%/{0}.osd", item.Name) : String.Format("%SFT_MIME_SOURCE%/{0}", item.FileName),
                                       ShortcutList = new List<Tordadex.Sft.Process.Manifest.Shortcut>(),
                                       TypeListList = new Tordadex.Sft.Process.Manifest.TypeList()
                                   };
                if (item.MgmtShortcutList.Count != 0 && !String.IsNullOrEmpty(item.MgmtShortcutList[0].Icon))
                {
                    if (!item.MgmtShortcutList[0].Icon.EndsWith(version2 + ".ico", StringComparison.CurrentCultureIgnoreCase))
                    {
                        appItem.Icon = item.MgmtShortcutList[0].Icon.Insert(item.MgmtShortcutList[0].Icon.IndexOf(".ico", StringComparison.CurrentCultureIgnoreCase), version2);
                    }
                    else
                    {
                        appItem.Icon = item.MgmtShortcutList[0].Icon;
                    }
                }
                else
                {
                    appItem.Icon = null;
                }
                // If the versioned file is not in the output icon folder, the version text is
                // removed again, so the manifest points at the unversioned icon.
                var imgPath = Path.Combine(BindingHelper.Instance.OutputFolder, this.IconDirectory);
                if (!String.IsNullOrEmpty(imgPath) && !String.IsNullOrEmpty(appItem.Icon))
                {
                    var fileName = Path.GetFileName(appItem.Icon);
                    if (!String.IsNullOrEmpty(fileName) && !File.Exists(Path.Combine(imgPath, fileName)))
                        appItem.Icon = appItem.Icon.Replace(version2, string.Empty);
                }
            }
            else
            {
                // Without a version, the first shortcut's icon is used as it is, or null when the
                // package has no shortcuts.
                appItem = new Tordadex.Sft.Process.Manifest.App
                               {
                                   Name = item.Name,
                                   Version = version,
                                   Icon = item.MgmtShortcutList.Count != 0 ? item.MgmtShortcutList[0].Icon : null,
                                   OSD = String.IsNullOrEmpty(item.FileName) ? String.Format("%SFT_MIME_SOURCE%/{0}.osd", item.Name) : String.Format("%SFT_MIME_SOURCE%/{0}", item.FileName),
                                   ShortcutList = new List<Tordadex.Sft.Process.Manifest.Shortcut>(),
                                   TypeListList = new Tordadex.Sft.Process.Manifest.TypeList()
                               };
            }

            // Reached for packages without a shortcut icon, such as those built from registry
            // commands. An icon already gathered under "<Name>.ico" is reused first.
            if (String.IsNullOrEmpty(appItem.Icon))
            {
                string icPath = String.Format("%SFT_MIME_SOURCE%/{0}/{1}.ico", IconDirectory, item.Name);
                var founded = iconsArray.Find(x => x.destPath.Equals(icPath, StringComparison.CurrentCultureIgnoreCase));
                if (founded != null)
                {
                    appItem.Icon = founded.destPath;
                }
                else
                {
                    //create default.ico file from Icon source
                    string iconName = String.Format("{0}.ico", item.Name);
                    iconName = Path.GetFileNameWithoutExtension(StringHelper.TrimIllegalCharsFromFileName(iconName));
                    var source = new BitmapImage();
                    source.BeginInit();
                    source.UriSource = new Uri(@"pack://application:,,,/Images/DefaultIcon.ico");
                    source.EndInit();
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(source));
                    // The default icon is written to TempFolder under the package name and then
                    // copied into the icon folder under the current directory.
                    string tempPath = SftConfig.TempFolder + "\\" + string.Format("{0}.ico", item.Name);
                    using (var filestream = new FileStream(tempPath, FileMode.Create))
                        encoder.Save(filestream);
                    if (File.Exists(tempPath))
                    {
                        icPath = String.Format("%SFT_MIME_SOURCE%/{0}/{1}.ico", IconDirectory, item.Name);
                        iconsArray.Add(new LnkIcons(tempPath, string.Format("%SFT_MIME_SOURCE%/{0}/{1}.ico", IconDirectory, iconName)));

                        appItem.Icon = icPath;
                        string copyDES = String.Format("{0}\\{1}\\{2}",
                                             Directory.GetCurrentDirectory(), IconDirectory, String.Format("{0}.ico", item.Name));
                        try
                        {
                            // File.Copy does not overwrite here, so an existing destination
                            // throws. The catch then skips the .osd rewrite and only logs at debug
                            // level.
                            File.Copy(tempPath, copyDES);
                            item.MgmtShortcutList[0].Icon = icPath;
                            var filename2 = UTF8Encode(string.Format("{0}.osd", item.Name));
                            if (File.Exists(filename2))
                            {
                                File.Delete(filename2);
                            }
                            item.Serialize(filename2);
                        }
                        catch (Exception ex)
                        {
                            Log.Debug("Icon cannot be saved", ex);
                        }
                    }
                }
            }

            return appItem;
        }



        /// <summary>
        /// Collects the ProgIds whose shell verbs launch targetName, and the extensions that map to
        /// them, first from the machine classes and then from the user classes. It returns null
        /// only when neither classes key exists; callers then use an empty MgmtFileAssociation.
        /// </summary>
        private MgmtFileAssociation GetFileAssociations(string targetName, ref List<LnkIcons> iconsArray)
        {
            var result = new MgmtFileAssociation();
            var classesKeys = GetRegestryClasses();
            if (classesKeys == null)
            {
                classesKeys = GetUserRegestryClasses();
                if (classesKeys == null)
                {
                    return null;
                }
            }
            // Extension keys are subkeys of the classes key whose names start with a dot, such as
            // ".txt".
            var extentions = classesKeys.RegisterEntities.FindAll(r => (r.ShortName.StartsWith(".")) && (r is SftKeyEntity)).ToList();
            foreach (SftKeyEntity extention in extentions)
            {
                var progIdName = extention.RegisterEntities.Find(r => (r is SftValueEntity) && (r.ShortName.Equals("(default)", StringComparison.CurrentCultureIgnoreCase))) as SftValueEntity;
                if ((progIdName != null) && (!string.IsNullOrEmpty(progIdName.ValueStr)))
                {
                    // The ProgId key is matched by prefix ignoring case, and it must have a
                    // "Shell" subkey. A ".txt" default of "txtfile" can therefore pick the first
                    // key whose name starts with "txtfile".
                    var progIdKey = classesKeys.RegisterEntities.Find(r => (r.ShortName.StartsWith(progIdName.ValueStr, StringComparison.CurrentCultureIgnoreCase)) && (r is SftKeyEntity) && (((SftKeyEntity)r).HasKey("Shell") >= 0)) as SftKeyEntity;
                    if (progIdKey != null)
                    {
                        ParseProgId(targetName, iconsArray, result, classesKeys, progIdKey);
                    }
                }
            }

            // Second phase: for each ProgId found, every classes key whose default value appears
            // inside the ProgId's Id, ignoring case, contributes one FileExtension.
            foreach (ProgId progIdItem in result.ProgIdList)
            {

                foreach (SftRegisterEntity regEntity in classesKeys.RegisterEntities)
                {
                    SftKeyEntity key = regEntity as SftKeyEntity;
                    string s = null;
                    if (key != null)
                    {
                        s = key.GetValue("(Default)") as string;
                    }
                    string str = String.Empty;
                    if (!String.IsNullOrEmpty(s))
                    {
                        str = s;
                    }
                    // Example: key ".txt" with default "txtfile" matches ProgId "txtfile" and
                    // gives Ext "txt". A key without a dot in its name gives an empty Ext.
                    if ((!String.IsNullOrEmpty(str)) && (progIdItem.Id.ToUpper().Contains(str.ToUpper())))
                    {
                        var contentType = ((SftKeyEntity)regEntity).RegisterEntities.Find(a => a.ShortName.Equals("Content Type", StringComparison.CurrentCultureIgnoreCase));
                        var contTVal = string.Empty;
                        if (contentType != null)
                        {
                            // Registry strings can carry NUL characters; these are stripped from
                            // the content and perceived types.
                            contTVal = ((SftValueEntity)contentType).Value.ToString().Replace("\0", "");
                        }

                        var percType = ((SftKeyEntity)regEntity).RegisterEntities.Find(a => a.ShortName.Equals("Perceived Type", StringComparison.CurrentCultureIgnoreCase));
                        var percTVal = string.Empty;
                        if (percType != null)
                        {
                            percTVal = ((SftValueEntity)percType).Value.ToString().Replace("\0", "");
                        }
                        // Ext is cut to its first 16 characters, so a 20-character extension keeps
                        // only 16.
                        var ext = System.IO.Path.GetExtension(regEntity.ShortName).Replace(".", string.Empty);
                        var final = new FileExtension
                                        {
                                            Ext = ext.Length> 16 ? ext.Substring(0, 16) : ext,
                                            ProgId = progIdItem.Id,
                                            ContentType = contTVal,
                                            PerceivedType = percTVal
                                        };
                        // extList gets each dotted extension only once, while FileExtensionList
                        // can receive the same extension from more than one ProgId.
                        if (!extList.Contains("."+final.Ext))
                        {
                            extList.Add("." + final.Ext);
                        }
                        result.FileExtensionList.Add(final);
                    }
                }

            }
            // The user hive is always scanned as well. The results are added to the same result
            // object, so ProgIds already found are matched against the user keys too.
            classesKeys = GetUserRegestryClasses();
            if (classesKeys != null)
            {
                var extentions2 = classesKeys.RegisterEntities.FindAll(r => r.ShortName.StartsWith(".") && r is SftKeyEntity).ToList();
                foreach (SftKeyEntity extention in extentions2)
                {
                    var progIdName = extention.RegisterEntities.Find(r => (r is SftValueEntity) && (r.ShortName.Equals("(default)", StringComparison.CurrentCultureIgnoreCase))) as SftValueEntity;
                    if ((progIdName != null) && (!String.IsNullOrEmpty(progIdName.ValueStr)))
                    {
                        var progIdKey = classesKeys.RegisterEntities.Find(r => r.ShortName.StartsWith(progIdName.ValueStr, StringComparison.CurrentCultureIgnoreCase) && r is SftKeyEntity && ((SftKeyEntity)r).HasKey("Shell") >= 0) as SftKeyEntity;
                        if (progIdKey != null)
                        {
                            ParseProgId(targetName, iconsArray, result, classesKeys, progIdKey);
                        }
                    }
                }

                foreach (ProgId progIdItem in result.ProgIdList)
                {
                    foreach (SftRegisterEntity regEntity in classesKeys.RegisterEntities)
                    {
                        SftKeyEntity key = regEntity as SftKeyEntity;
                        string s = null;
                        if (key != null)
                        {
                            s = key.GetValue("(Default)") as string;
                        }
                        string str = String.Empty;
                        if (!string.IsNullOrEmpty(s))
                        {
                            str = s;
                        }
                        if ((!String.IsNullOrEmpty(str)) && (progIdItem.Id.ToUpper().Contains(str.ToUpper())))
                        {
                            var contentType = ((SftKeyEntity)regEntity).RegisterEntities.Find(a => a.ShortName.Equals("Content Type", StringComparison.CurrentCultureIgnoreCase));
                            var contTVal = string.Empty;
                            if (contentType != null)
                            {
                                contTVal = ((SftValueEntity)contentType).Value.ToString().Replace("\0", "");
                            }

                            var percType = ((SftKeyEntity)regEntity).RegisterEntities.Find(a => a.ShortName.Equals("Perceived Type", StringComparison.CurrentCultureIgnoreCase));
                            var percTVal = string.Empty;
                            if (percType != null)
                            {
                                percTVal = ((SftValueEntity)percType).Value.ToString().Replace("\0", "");
                            }
                            var ext = System.IO.Path.GetExtension(regEntity.ShortName).Replace(".", string.Empty);
                            var final = new FileExtension
                                            {
                                                Ext = ext.Length > 16 ? ext.Substring(0, 16) : ext,
                                                ProgId = progIdItem.Id,
                                                ContentType = contTVal,
                                                PerceivedType = percTVal
                                            };
                            if (!extList.Contains("."+final.Ext))
                            {
                                extList.Add("." + final.Ext);
                            }
                            result.FileExtensionList.Add(final);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Parse progId(General key for extension) and check them on match
        /// </summary>
        /// <param name="targetName">destination target</param>
        /// <param name="iconsArray"></param>
        /// <param name="result"></param>
        /// <param name="classesKeys"></param>
        /// <param name="progIdKey">progId to checked</param>
        /// <returns></returns>
        private SftKeyEntity ParseProgId(string targetName, List<LnkIcons> iconsArray, MgmtFileAssociation result, SftKeyEntity classesKeys, SftKeyEntity progIdKey)
        {
           
            // Resolves CurVer, records the ProgId's icon, then checks each shell verb. Verbs whose
            // command names the target's file name are added to result; otherwise the key goes
            // into keysWithDiffProg. It returns the key actually used, which may be the CurVer
            // target.
            if (progIdKey != null)
            {
                // The CurVer key name is matched case-sensitively. Its default value names the
                // versioned ProgId, which is used only if that key exists and has a "Shell"
                // subkey.
                var curVer = progIdKey.RegisterEntities.Find(a => a.ShortName.Equals("CurVer")) as SftKeyEntity;
                if (curVer != null)
                {
                    var curValue = curVer.GetValue("(Default)");

                    if (curValue != null)
                    {
                        var curVerKey = classesKeys.RegisterEntities.Find(a => a.ShortName.Equals(curValue.ToString(), StringComparison.CurrentCultureIgnoreCase) && a is SftKeyEntity && ((SftKeyEntity)a).HasKey("Shell") >= 0) as SftKeyEntity;
                        if (curVerKey != null)
                        {
                            progIdKey = curVerKey;
                        }
                    }
                }
                var unvalue = progIdKey.GetValue("(Default)");
                string str = unvalue != null ? unvalue.ToString() : string.Empty;
                // FriendlyName is the key's default value, or its name when that value is empty;
                // the icon file name is derived from it.
                var progIdItem = new ProgId { Id = progIdKey.ShortName, FriendlyName = string.IsNullOrEmpty(str) ? progIdKey.ShortName : str };

                // A "DefaultIcon" key supplies an icon location such as "file,index". A missing
                // value falls back to the default icon path.
                var defaultIconKey = progIdKey.RegisterEntities.Find(a => a.ShortName.Equals("defaultIcon", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;
                if (defaultIconKey != null)
                {
                    var iconSource = defaultIconKey.GetValue("(Default)")?.ToString();
                    if (iconSource == null)
                    {
                        iconSource = getDefaultIcon();
                    }

                    string iconName = String.Format("{0}.ico",progIdItem.FriendlyName);
                    iconName = Path.GetFileNameWithoutExtension(StringHelper.TrimIllegalCharsFromFileName(iconName));
                    // The name passed ends in ".ico", so storeTempIco uses it directly and ignores
                    // the second argument.
                    var iconPath = storeTempIco(iconSource, iconSource, String.Format("{0}.ico", iconName));
                    if (!string.IsNullOrEmpty(iconPath))
                    {
                        iconsArray.Add(new LnkIcons(iconPath, string.Format("%SFT_MIME_SOURCE%/{0}/{1}.ico", this.IconDirectory, iconName)));
                    }
                    progIdItem.Icon = string.Format("%SFT_MIME_SOURCE%/{0}/{1}.ico", this.IconDirectory, iconName);
                }
                else
                {
                    //create default.ico file from Icon source
                    string iconName = String.Format("{0}.ico", progIdItem.FriendlyName);
                    iconName = Path.GetFileNameWithoutExtension(StringHelper.TrimIllegalCharsFromFileName(iconName));
                    var source = new BitmapImage();
                    source.BeginInit();
                    source.UriSource = new Uri(@"pack://application:,,,/Images/DefaultIcon.ico");
                    source.EndInit();
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(source));
                    // Without a DefaultIcon key, the embedded default icon is written to
                    // TempFolder under the friendly name.
                    string tempPath = Tordadex.Sft.Configuration.SftConfig.TempFolder + "\\" + string.Format("{0}.ico", iconName);
                    using (var filestream = new FileStream(tempPath, FileMode.Create))
                        encoder.Save(filestream);

                    if (File.Exists(tempPath))
                    {
                        var iconPath = storeTempIco(tempPath, tempPath, String.Format("{0}.ico", iconName));
                        iconsArray.Add(new LnkIcons(iconPath, string.Format("%SFT_MIME_SOURCE%/{0}/{1}.ico", this.IconDirectory, iconName)));
                        progIdItem.Icon = string.Format("%SFT_MIME_SOURCE%/{0}/{1}.ico", this.IconDirectory, iconName);
                    }
                }



                // A ProgId without a "shell" subkey has no verbs and is never added to
                // keysWithDiffProg.
                var shellKey = progIdKey.RegisterEntities.Find(a => a.ShortName.Equals("shell", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;
                if (shellKey == null) { return progIdKey; }


                var ParsedTargetText = String.Empty;
                var openKeys = shellKey.RegisterEntities.FindAll(a => (!a.ShortName.Equals("(Default)", StringComparison.CurrentCultureIgnoreCase))
                                                                   && (a is SftKeyEntity));
                foreach (SftKeyEntity key in openKeys)
                {
                    var commandKey = key.RegisterEntities.Find(a => a.ShortName.Equals("Command", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;
                    var default_key = key.RegisterEntities.Find(a => a.ShortName.Equals("(Default)", StringComparison.CurrentCultureIgnoreCase)) as SftValueEntity;
                    var resPath = string.Empty;

                    if ((default_key != null)&&(default_key.Value!=null))
                    {
               
                        resPath = default_key.ValueStr;
                    }
                    if (commandKey != null)
                    {
                      var qq = commandKey.RegisterEntities.Find(a => a.ShortName.Equals("(Default)", StringComparison.CurrentCultureIgnoreCase)) as SftValueEntity;

                        if (qq != null)
                      {
                      ParsedTargetText  = qq.ValueStr;
                      }
                    }

                    // The match is on file name only, ignoring case. Example: target
                    // "C:\Pkg\app.exe" matches the command "\"C:\Program Files\App\app.exe\"
                    // \"%1\"".
                    if (ParsedTargetText.ToUpper().Contains(System.IO.Path.GetFileName(targetName.ToUpper())))
                    {

                        var ex = GetDDEExec(key);
                        // Recorded so that searchUnickPrograms skips commands for programs that
                        // already have a package.
                        if (!listOfNames.Contains(System.IO.Path.GetFileName(targetName.ToUpper())))
                        {
                            listOfNames.Add(System.IO.Path.GetFileName(targetName.ToUpper()));
                        }
                            var foundedProgId = result.ProgIdList.FirstOrDefault(a => a.Id.Equals(progIdItem.Id, StringComparison.CurrentCultureIgnoreCase));

                        // Example: command "\"C:\App\app.exe\" \"%1\" /n" gives Params "\"%1\"
                        // /n".
                        var identical = GetParams(ParsedTargetText, targetName);
                        var item = new ShellCommand
                                       {
                                           Name = key.ShortName,
                                           FriendlyName = resPath.Equals(string.Empty) ? key.ShortName : resPath,
                                           Params = identical,
                                           DdeExec = ex != null ? ex : null
                                       };
                        // A ProgId already in result gains the verb unless IndexOf finds an equal
                        // one. Otherwise this new ProgId is added, with the verb as its first
                        // command.
                        if (foundedProgId != null)
                        {
                            if (foundedProgId.ShellCommandList.Items.IndexOf(item) < 0)
                            {
                                foundedProgId.ShellCommandList.Items.Add(item);
                            }
                        }
                        else
                        {
                            progIdItem.ShellCommandList.Items.Add(item);
                            result.ProgIdList.Add(progIdItem);
                        }
                    }
                    else
                    {
                        // Each key is stored once. It is added on the first non-matching verb even
                        // if another verb of the same key matches.
                        if (!keysWithDiffProg.Contains(progIdKey)) 
                        keysWithDiffProg.Add(progIdKey);
                    }
                }
            }

            return progIdKey;
        }

        /// <summary>
        /// Reads the DDE settings of one verb. The result is null when there is no "ddeexec"
        /// subkey. Otherwise it holds the ddeexec default command, with an empty string when that
        /// is missing, plus the application, topic and ifexec default values of the subkeys that
        /// exist.
        /// </summary>
        private DDEExec GetDDEExec(SftKeyEntity shellSubKey)
        {
            if (shellSubKey == null)
            {
                return null;
            }
            DDEExec result = null;
            var ddeexec = shellSubKey.RegisterEntities.Find(a => a.ShortName.Equals("ddeexec", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;
            if (ddeexec == null)
            {
                return result;
            }
            result = new DDEExec();
            var command = ddeexec.RegisterEntities.Find(a => a.ShortName.Equals("(Default)", StringComparison.CurrentCultureIgnoreCase)) as SftValueEntity;
            result.Command.Command = command != null ? command.ValueStr : string.Empty;
            var application = ddeexec.RegisterEntities.Find(a => a.ShortName.Equals("application", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;

            if (application != null)
            {
                var app = application.RegisterEntities.Find(a => a.ShortName.Equals("(Default)", StringComparison.CurrentCultureIgnoreCase)) as SftValueEntity;
                result.Application = app.ValueStr;
            }
            var topic = ddeexec.RegisterEntities.Find(a => a.ShortName.Equals("topic", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;

            if (topic != null)
            {
                var top = topic.RegisterEntities.Find(a => a.ShortName.Equals("(Default)", StringComparison.CurrentCultureIgnoreCase)) as SftValueEntity;
                result.Topic = top.ValueStr;
            }
            var ifexec = ddeexec.RegisterEntities.Find(a => a.ShortName.Equals("ifexec", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;

            if (ifexec != null)
            {
                var ifexecution = ifexec.RegisterEntities.Find(a => a.ShortName.Equals("(Default)", StringComparison.CurrentCultureIgnoreCase)) as SftValueEntity;
                result.IfExec.IfExec = ifexecution.ValueStr;
            }
            return result;
        }

        /// <summary>
        /// Walks MACHINE, then SOFTWARE, then Classes. Each step compares the last segment of the
        /// entry's Name, ignoring case, and returns null when a step is missing.
        /// </summary>
        private SftKeyEntity GetRegestryClasses()
        {
            var machine = Entities.Register.RegisterEntities.Find(a =>
                                                                  Path.GetFileName(a.Name).Equals("MACHINE", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;
            if (machine != null)
            {
                var software = machine.RegisterEntities.Find(a =>
                                                             Path.GetFileName(a.Name).Equals("SOFTWARE",
                                                                                             StringComparison.
                                                                                                 CurrentCultureIgnoreCase)) as
                               SftKeyEntity;
                if (software != null)
                {
                    var classes = software.RegisterEntities.Find(a =>
                                                                 Path.GetFileName(a.Name).Equals("Classes",
                                                                                                 StringComparison.
                                                                                                     CurrentCultureIgnoreCase)) as
                                  SftKeyEntity;
                    if (classes != null)
                    {
                        return classes;
                    }
                }
            }
            return null;
        }

        private SftKeyEntity GetRegestryClients()
        {
            var machine = Entities.Register.RegisterEntities.Find(a =>
                                                                  Path.GetFileName(a.Name).Equals("MACHINE", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;
            if (machine != null)
            {
                var software = machine.RegisterEntities.Find(a =>
                                                             Path.GetFileName(a.Name).Equals("SOFTWARE",
                                                                                             StringComparison.
                                                                                                 CurrentCultureIgnoreCase)) as
                               SftKeyEntity;
                if (software != null)
                {
                    var classes = software.RegisterEntities.Find(a =>
                                                                 Path.GetFileName(a.Name).Equals("Clients",
                                                                                                 StringComparison.
                                                                                                     CurrentCultureIgnoreCase)) as
                                  SftKeyEntity;
                    if (classes != null)
                    {
                        return classes;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks for a root whose name ends in "USER", then a child ending in "%SFT_SID%", then
        /// SOFTWARE, then Classes. When there is no such child, a child ending in
        /// "%SFT_SID%_Classes" is returned directly. Finding the SID key without SOFTWARE\Classes
        /// below it gives null.
        /// </summary>
        private SftKeyEntity GetUserRegestryClasses()
        {
            var user = Entities.Register.RegisterEntities.Find(a =>
                                                               Path.GetFileName(a.Name).EndsWith("USER", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;
            if (user != null)
            {
                var usr = user.RegisterEntities.Find(a =>
                                                     Path.GetFileName(a.Name).EndsWith("%SFT_SID%", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;
                if (usr != null)
                {
                    var software = usr.RegisterEntities.Find(a =>
                                                             Path.GetFileName(a.Name).EndsWith("SOFTWARE",
                                                                                               StringComparison.
                                                                                                   CurrentCultureIgnoreCase)) as
                                   SftKeyEntity;
                    if (software != null)
                    {
                        var classes = software.RegisterEntities.Find(a =>
                                                                     Path.GetFileName(a.Name).EndsWith("Classes",
                                                                                                       StringComparison.
                                                                                                           CurrentCultureIgnoreCase)) as
                                      SftKeyEntity;
                        if (classes != null)
                        {
                            return classes;
                        }
                    }
                }
                else
                {
                    usr = user.RegisterEntities.Find(a =>
                                                     Path.GetFileName(a.Name).EndsWith("%SFT_SID%_Classes", StringComparison.CurrentCultureIgnoreCase)) as SftKeyEntity;
                    if (usr != null)
                    {
                        return usr;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Takes the text after the target's file name in a command, removes quotes and splits it
        /// on spaces. Tokens holding "%" are quoted again. Example: "a.exe \"%1\" /p" with target
        /// "C:\x\a.exe" gives "\"%1\" /p". A command not naming the target gives an empty string.
        /// </summary>
        private string GetParams(string str, string target)
        {
            target = Path.GetFileName(target);
            string result = null;
            int index = str.ToUpper().IndexOf(target.ToUpper());
            if (index != -1)
            {
                var st = str.Substring(index + target.Length).Replace("\"", String.Empty).Trim().Split(' ');
                foreach (var s in st)
                {
                    if (!s.Equals(String.Empty) && s.Contains("%"))
                    {
                        result += "\"" + s + "\"";
                    }
                    else
                    {
                        result += s;
                    }
                    result += " ";
                }
                return result.Trim();
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion




        #region Shell link
        public static string GetShortcutTargetName(string link)
        {
            var shortcut = MsiShortcutParser.ParseShortcut(link);
            if (shortcut == null) { return null; }
            return shortcut;
        }
        private string GetShortcutTargetName(SftFileEntity linkFile)
        {
            var shell = new WshShellClass();
            var link = (IWshShortcut)shell.CreateShortcut(UTF8Encode(linkFile.FullName));
            var shortcut = GetShortcutTargetName(link.FullName);
            return shortcut;
        }

        /// <summary>
        /// The arguments are read by loading the .lnk file at FullName through the Windows Script
        /// Host shell. An entity without FileStream gets an empty string.
        /// </summary>
        private string GetArguments(SftFileEntity linkFile)
        {
            if (linkFile.FileStream != null)
            {
                 var shell = new WshShellClass();
                 var link = (IWshShortcut)shell.CreateShortcut(linkFile.FullName);
                return link.Arguments;
            }
            else
            {
                return "";
            }
        }
        #endregion

        #region ScriptCleanUp

        /// <summary>
        /// Each script keeps at most one form. A non-empty HRef wins and the body is dropped.
        /// Otherwise a body with text keeps its body and the HRef is removed. With neither, both
        /// are set to null. The object passed in is changed and returned.
        /// </summary>
        public static SoftPkg ScriptsCleanup(SoftPkg osd)
        {
            foreach (Script script in osd.Dependency.Scripts)
            {
                if (!String.IsNullOrEmpty(script.HRef))
                {
                    script.ScriptBody = null;
                }
                else if (script.ScriptBody != null && !String.IsNullOrEmpty(script.ScriptBody.ScriptBody))
                {
                    script.HRef = null;
                }
                else
                {
                    script.ScriptBody = null;
                    script.HRef = null;
                }
            }
            return osd;
        }

        #endregion

    }

}
