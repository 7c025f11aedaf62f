/*
 * Builds a static table that maps folder names to absolute paths and uses it to convert between
 * real paths and %KEY% token form. The names are CSIDL shell folder names and SFT_ keys, and most
 * have a "~" twin that holds the short 8.3 path. The static constructor fills Folders from the
 * shell, the environment and the registry, drops empty values, overrides some entries on 64-bit
 * systems, and then takes length-sorted snapshots. GetSpecialFolderPath and GetRegisterValue turn
 * paths into tokens by matching the longest folder value. GetStandartFolderPath and
 * AddPersentToSpecialPath work from keys instead. The SftMnt and AssetDir setters write
 * Folders["SFT_MNT"] after construction, so the sorted snapshots never contain it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.Linq;
using Tordadex.Sft.Helpers;
using System.Windows;

namespace Tordadex.Sft.Utils
{
    public static class SpecialFolders
    {
        /// <summary>
        /// Fills lpszPath with the folder for a CSIDL value; fCreate is false, so a missing folder
        /// is not created.
        /// </summary>
        [DllImport("shell32.dll")] 
        private static extern bool SHGetSpecialFolderPath( //Get path for special folders
            IntPtr hwndOwner,
            [Out] StringBuilder lpszPath,
            int nFolder,
            bool fCreate);

        /// <summary>
        /// Callers here ignore the returned length and read the buffer, so a path that cannot be
        /// resolved gives an empty string.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetShortPathName( //Get short path (8 simbols logic)  
            [MarshalAs(UnmanagedType.LPTStr)] string path,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath,
            int shortPathLength);

        /// <summary>
        /// Holds the drive root of the last path given to SftMnt or AssetDir, with its trailing
        /// backslash, e.g. "D:\".
        /// </summary>
        private static string sftMnt;
        public static string AssetFolder
        {
            get { return assetFolder; }
            set { assetFolder = value; }
        }
        public static string SftMnt
        {
            get { return sftMnt; }
            set
            {
                // A null or empty value leaves both the field and Folders unchanged.
                if (string.IsNullOrEmpty(value)) return;
                // For "D:\Apps\x" the root is "D:\"; a relative path gives "" and falls back to
                // "C:".
                sftMnt = Path.GetPathRoot(value);
                if (string.IsNullOrEmpty(sftMnt)) sftMnt = "C:";
                // Dictionary.Add throws on an existing key, hence the check. The stored value has
                // its backslash trimmed ("D:"), so "%SFT_MNT%\x" expands in GetStandartFolderPath
                // to "D:\x".
                if (Folders.ContainsKey("SFT_MNT")) Folders["SFT_MNT"] = sftMnt.TrimEnd("\\".ToCharArray());
                else Folders.Add("SFT_MNT", sftMnt.TrimEnd("\\".ToCharArray()));
            }
        }

        private static string assetDir;
        private static string assetFolder;
        public static string AssetDir
        {
            get { return assetDir; }
            set
            {
                if (string.IsNullOrEmpty(value)) return;
                // Repeats the SftMnt setter logic but writes the field directly rather than going
                // through the property.
                sftMnt = Path.GetPathRoot(value);
                if (string.IsNullOrEmpty(sftMnt)) sftMnt = "C:";
                if (Folders.ContainsKey("SFT_MNT")) Folders["SFT_MNT"] = sftMnt.TrimEnd("\\".ToCharArray());
                else Folders.Add("SFT_MNT", sftMnt.TrimEnd("\\".ToCharArray()));
                
                // For "D:\Assets\Pkg" this gives "Pkg"; a trailing backslash gives "".
                assetFolder = Path.GetFileName(value);
                assetDir = value;
            }
        }

        /// <summary>
        /// Replaces specific system environment variables to standard that start with % symbol
        /// </summary>
        /// <param name="input">строка для замены системного env variable</param>
        /// <returns>updated input string</returns>
        public static string ReplaceEnvironmentVariables(string input)
        {
            // Text without any % is returned unchanged before the environment is scanned.
            if (string.IsNullOrEmpty(input) || input.Contains("%") == false) return input;

            string result = input;
            Dictionary<string, string> variables = new Dictionary<string, string>();
            // Collects every process variable whose %NAME% appears in the input, compared without
            // regard to case.
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process))
            {
                if (result.ToUpper().Contains("%" + ((String)variable.Key).ToUpper() + "%"))
                {
                    variables.Add((String)variable.Key, (String)variable.Value);
                }
            }
            // Only the variable with the longest value is expanded in each call. For
            // "%TEMP%\%USERNAME%", %TEMP% is expanded and %USERNAME% stays as written. On equal
            // lengths the strict > keeps the first one seen.
            string[] maxStrKV = new string[] { "", "" };
            {
                int maxLengthValue = 0;
                foreach (KeyValuePair<string, string> val in variables)
                {
                    if (val.Value.Length > maxLengthValue)
                    {
                        maxStrKV[0] = val.Key;
                        maxStrKV[1] = val.Value;
                        maxLengthValue = val.Value.Length;
                    }
                }
                if (variables.Count > 0)
                {
                    result = result.ReplaceString(String.Format("%{0}%", maxStrKV[0]), maxStrKV[1], StringComparison.CurrentCultureIgnoreCase);
                }

                return result;
            }
        }
        /// <summary>
        /// Maps a key to a path; keys ending in "~" hold the short form of the same path.
        /// </summary>
        public static Dictionary<string, string> Folders { get; set; }
        /// <summary>
        /// Token names that IsPartOfStandardFolder accepts even when Folders lacks them, as it does
        /// for the X64 keys on a 32-bit system.
        /// </summary>
        public static List<string> SFT_Folders;
        public static List<string> PerUserFolders;

        public static string GetShortPathName(string longPath)
        {
            // The 255-character buffer receives the short form; a path that does not exist yields
            // "".
            StringBuilder shortPath = new StringBuilder(255);
            GetShortPathName(longPath, shortPath, shortPath.Capacity);
            return shortPath.ToString();
        }
        public static string GetStandardFolderName(string source)
        {
            string result = source;
            // Expands only when a %KEY% token is present, then trims any trailing backslash from
            // the expanded result.
            if (IsPartOfStandardFolder(source))
            {
                result = GetStandartFolderPath(source).TrimEnd("\\".ToCharArray());
            }
            return result;
        }

        /// <summary>
        /// Order matters: shell folders, then AddSftDirs, then removal of empty values, then 64-bit
        /// overrides, then the snapshots. Entries written after the cleanup are kept even when
        /// empty.
        /// </summary>
        static SpecialFolders()
        {
            Folders = new Dictionary<string, string>();
            StringBuilder sb = new StringBuilder(260);
            // Each CSIDL enum member name becomes a key. The long path is stored upper-cased
            // invariant, while its "~" twin keeps the case GetShortPathName returns.
            foreach (CSIDL csidl in Enum.GetValues(typeof(CSIDL)))
            {
                SHGetSpecialFolderPath(IntPtr.Zero, sb, (int)csidl, false);
                if (sb.Length > 0)
                {
                    Folders.Add(csidl.ToString(), sb.ToString().ToUpperInvariant());
                    Folders.Add(csidl.ToString() + "~", GetShortPathName(sb.ToString()));
                }
            }  
            // AddSftDirs uses Add, so a key that already exists would throw inside the type
            // initializer.
            AddSftDirs();

            // An empty value would match every input in the Contains and IndexOf scans below, so
            // such entries are removed.
            var listToDelete = Folders.Where(r => String.IsNullOrEmpty(r.Value)).ToList();
            foreach (var toDelete in listToDelete)
                Folders.Remove(toDelete.Key);

            // The indexer overwrites existing entries, pointing program files and system at their
            // x86 locations (SysWOW64 for system).
            if (Win32Api.Is64BitOperatingSystem())
            {
                Folders["CSIDL_PROGRAM_FILES"] = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                Folders["CSIDL_PROGRAM_FILES~"] = GetShortPathName(Folders["CSIDL_PROGRAM_FILES"]);

                Folders["CSIDL_PROGRAM_FILES_COMMON"] = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
                Folders["CSIDL_PROGRAM_FILES_COMMON~"] = GetShortPathName(Folders["CSIDL_PROGRAM_FILES_COMMON"]);

                Folders["CSIDL_SYSTEM"] = Environment.GetEnvironmentVariable("SystemRoot") + "\\SysWOW64";
                Folders["CSIDL_SYSTEM~"] = GetShortPathName(Folders["CSIDL_SYSTEM"]);
            }
            FoldersSortedByKey = new Dictionary<string, string>();
            // The snapshot is filled longest key first. Loops over it stop at the first match, so
            // they depend on enumeration following that insertion order.
            FoldersSortedByKey = Folders.OrderByDescending(kvp => kvp.Key.Length).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            FoldersSortedByValue = new Dictionary<string, string>();
            FoldersSortedByValue = Folders.OrderByDescending(kvp => kvp.Value.Length).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            SFT_Folders = new List<string>();
            SFT_Folders.Add("SFT_MNT");
            SFT_Folders.Add("SFT_PROGRAM_FILES_X64");
            SFT_Folders.Add("SFT_PROGRAM_FILES_COMMON_X64");
            SFT_Folders.Add("SFT_PROGRAM_FILES_COMMON_X64~");
            SFT_Folders.Add("SFT_PROGRAM_FILES_X64~");
            SFT_Folders.Add("SFT_VREG_COMMON_PROGRAM_FILES_X64");
            SFT_Folders.Add("SFT_SYSTEM32_X64");
            SFT_Folders.Add("SFT_SYSTEM32_X64~");
            SFT_Folders.Add("SFT_VREG_PROGRAM_FILES_X64");

            PerUserFolders = new List<string>();
            PerUserFolders.Add(@"%CSIDL_LOCAL_APPDATA%");
            PerUserFolders.Add(@"%USERPROFILE%");
            PerUserFolders.Add(@"%CSIDL_PERSONAL%");
            PerUserFolders.Add(@"%CSIDL_DESKTOPDIRECTORY%");
            PerUserFolders.Add(@"%CSIDL_FAVORITES%");
        }

        // Add system folders
        private static void AddSftDirs()
        {
            // Values come from this process's environment, not from the shell.
            string commonProgramFiles = Environment.GetEnvironmentVariable("CommonProgramFiles");
            string programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
            string systemDir = Environment.GetEnvironmentVariable("SystemRoot") + "\\System32";
            string catroot = systemDir + "\\catroot";
            string catroot2 = systemDir + "\\catroot2";
            string drivers_etc = systemDir + "\\drivers\\etc";
            string logFilesDir = systemDir + "\\logfiles";
            string spoolDir = systemDir + "\\spool";

            if (Win32Api.Is64BitOperatingSystem())
            {
                Folders.Add("SFT_PROGRAM_FILES_COMMON_X64", commonProgramFiles);
                Folders.Add("SFT_PROGRAM_FILES_COMMON_X64~", GetShortPathName(commonProgramFiles));

                Folders.Add("SFT_PROGRAM_FILES_X64", programFiles);
                Folders.Add("SFT_PROGRAM_FILES_X64~", GetShortPathName(programFiles));

                // These two values are literal %...% tokens rather than paths.
                Folders.Add("SFT_VREG_COMMON_PROGRAM_FILES_X64", "%commonprogramfiles%");
                Folders.Add("SFT_VREG_PROGRAM_FILES_X64", "%ProgramFiles%");
                Folders.Add("SFT_SYSTEM32_X64", systemDir);
                Folders.Add("SFT_SYSTEM32_X64~", GetShortPathName(systemDir));

                Folders.Add("commonprogramfiles", "%CommonProgramFiles(x86)%");
                Folders.Add("programfiles", "%ProgramFiles(x86)%");
            }
            // DRIVERS_ETC and SPOOL get no "~" twin.
            Folders.Add("SFT_SYSTEM32_CATROOT", catroot);
            Folders.Add("SFT_SYSTEM32_CATROOT~", GetShortPathName(catroot));
            Folders.Add("SFT_SYSTEM32_CATROOT2", catroot2);
            Folders.Add("SFT_SYSTEM32_CATROOT2~", GetShortPathName(catroot2));
            Folders.Add("SFT_SYSTEM32_DRIVERS_ETC", drivers_etc);
            Folders.Add("SFT_SYSTEM32_LOGFILES", logFilesDir);
            Folders.Add("SFT_SYSTEM32_LOGFILES~", GetShortPathName(logFilesDir));
            Folders.Add("SFT_SYSTEM32_SPOOL", spoolDir);
            

            // A missing ProfileList key or ProfilesDirectory value leads to an exception here,
            // which makes every use of the class fail with TypeInitializationException.
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine;
            regKey = regKey.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\");
            String strProfilesDirRaw = regKey.GetValue("ProfilesDirectory") as string;
            // The raw value may hold variables (such as %SystemDrive%), which are expanded before
            // use.
            String strProfilesDir = Environment.ExpandEnvironmentVariables(strProfilesDirRaw);
            String strAllUserProfileDir = strProfilesDir + "\\All Users";
            Folders.Add("SFT_ALLUSERS_DIR", strAllUserProfileDir);
            Folders.Add("SFT_ALLUSERS_DIR~", GetShortPathName(strAllUserProfileDir));
            Folders.Add("SFT_PROFILES_DIR", strProfilesDir);
            Folders.Add("SFT_PROFILES_DIR~", GetShortPathName(strProfilesDir));
        }

        public static string GetSpecialFolderPath(string folderPath)
        { 
            Dictionary<string, string> respectivefolders = new Dictionary<string, string>();

            // Collects every snapshot entry whose path occurs anywhere in folderPath, compared
            // without regard to case.
            foreach (KeyValuePair<string, string> folder in FoldersSortedByKey)
            {
                if (folderPath.ToUpper().Contains(folder.Value.ToUpper()))
                {
                    respectivefolders.Add(folder.Key, folder.Value);
                }
            }

            // When two matches have the same path, the entry with the longer key is removed; on
            // equal key lengths, the later one is removed.
            for (int i = 0; i < respectivefolders.Count - 1; i++)
            {
                for (int j = i + 1; j < respectivefolders.Count; j++)
                {
                    if (respectivefolders.Values.ElementAt(i).Equals(respectivefolders.Values.ElementAt(j), StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (respectivefolders.Keys.ElementAt(i).Length > respectivefolders.Keys.ElementAt(j).Length)
                        {
                            respectivefolders.Remove(respectivefolders.Keys.ElementAt(i));
                        }
                        else
                        {
                            respectivefolders.Remove(respectivefolders.Keys.ElementAt(j));
                        }
                    }
                }
            }
         
            if (respectivefolders.Count > 0)
            {
                // The longest matching path wins. Suppose C:\WINDOWS and C:\WINDOWS\SYSTEM32 both
                // match "c:\windows\system32\x.dll". The second is chosen, giving "%KEY%\x.dll"
                // with that entry's key. On ties the first in enumeration order is used.
                var maxValueLength = respectivefolders.Max(i => i.Value.Length);
                var maxPair = respectivefolders.Where(item => maxValueLength == item.Value.Length).Select(item => new Pair<string, string>(item.Key, item.Value)).ToList().First();  
                folderPath = folderPath.ReplaceString(maxPair.Value, String.Format("%{0}%", maxPair.Key), StringComparison.CurrentCultureIgnoreCase);
            }
           
            return folderPath;    
         
        }

        public static string GetSpecialFolderName(string folderName)
        {
            // The lookup is by exact path, ignoring case. When a path has no long segments, its
            // "~" twin holds the same path, so which key comes back depends on enumeration order.
            // No match returns "".
            KeyValuePair<string, string> pair = Folders.FirstOrDefault(folder => folder.Value.Equals(folderName, StringComparison.CurrentCultureIgnoreCase));
            if(String.IsNullOrEmpty(pair.Key))
                return String.Empty;
            return pair.Key;
        }

        private static Dictionary<string, string> FoldersSortedByKey;
        private static Dictionary<string, string> FoldersSortedByValue;

        public static string GetStandartFolderPath(string specialPath)
        {
            if (string.IsNullOrEmpty(specialPath)) return specialPath;

            // Splitting "%CSIDL_WINDOWS%\x" on % gives ["", "CSIDL_WINDOWS", "\x"]. Any text
            // before the first % is dropped, and for "%A%\%B%" only the value of A plus "\" is
            // returned.
            string[] paths = specialPath.Split(new char[] { '%' });
            if (paths.Length > 1)
            {
                KeyValuePair<string, string> folder =
                    Folders.FirstOrDefault(folders => folders.Key.Equals(paths[1], StringComparison.CurrentCultureIgnoreCase));
                if (!string.IsNullOrEmpty(folder.Value))
                    return folder.Value + (paths.Length > 2 ? paths[2] : string.Empty);
            }

            // Falls back to raw key text without % marks, matched with case. Longest first means
            // "SFT_SYSTEM32_CATROOT2" and "KEY~" are found before "SFT_SYSTEM32_CATROOT" and
            // "KEY".
            foreach (KeyValuePair<string, string> folder in FoldersSortedByKey)
            {
                if (specialPath.Contains(folder.Key))
                {
                    specialPath = specialPath.Replace(folder.Key, folder.Value);
                    break;
                }
            }
            return specialPath;
        }
        
        /// <summary>
        /// The Path parameter hides System.IO.Path inside this method.
        /// </summary>
        public static string AddPersentToSpecialPath(string Path) //Add persent to key part of specia path
        {
            if (!string.IsNullOrEmpty(Path))
            {
                foreach (KeyValuePair<string, string> folder in FoldersSortedByKey)
                {
                    if (Path.Contains(folder.Key))
                    {
                        // Every occurrence of the first key found is wrapped, so input that is
                        // already "%KEY%" becomes "%%KEY%%".
                        Path = Path.Replace(folder.Key, "%" + folder.Key + "%"); //Added percent symbol to the path
                        break;
                    }
                }
            }
            return Path;
        }
        
        public static string GetRegisterValue(string registerValue)
        {
            if (string.IsNullOrEmpty(registerValue))
                return registerValue;
            // Replaces repeatedly until no folder value remains in the string, other than the
            // %KEY% tokens written here. Each pass swaps the longest matching path for its token.
            List<string> tokens = new List<string>();
            while (true)
            {
                // Uses the live Folders, so SFT_MNT takes part here, unlike in
                // GetSpecialFolderPath. A value equal to a token already written is skipped. After
                // a match becomes %programfiles%, the entry whose value is "%ProgramFiles%" equals
                // that token without regard to case and is not matched against it.
                List<KeyValuePair<string, string>> respectivefolders = Folders.Where
                    (folder => (registerValue.IndexOf(folder.Value, StringComparison.CurrentCultureIgnoreCase) >= 0)
                        && !tokens.Contains(folder.Value, System.StringComparer.CurrentCultureIgnoreCase)).ToList();
                if (respectivefolders.Count == 0)
                    break;
                // OrderByDescending is stable, so values of equal length keep the order in which
                // Folders enumerates them.
                respectivefolders = respectivefolders.OrderByDescending(key => key.Value.Length).ToList();
                KeyValuePair<string, string> respectivefolder = respectivefolders[0];
                registerValue = registerValue.ReplaceString(respectivefolder.Value,
                    string.Format("%{0}%", respectivefolder.Key),
                    StringComparison.CurrentCultureIgnoreCase);
                tokens.Add(string.Format("%{0}%", respectivefolder.Key));
            }
            return registerValue;
        }
        public static string GetShortName(string fileName)
        {
            try
            {
                StringBuilder shortPath = new StringBuilder(255);
                GetShortPathName(fileName, shortPath, shortPath.Capacity);
                // Only the last segment of the short path is returned; an unresolved name gives ""
                // because the buffer stays empty.
                return Path.GetFileName(shortPath.ToString());
            }
            catch
            {
                return string.Empty;
            }
        }
        public static long GetFileSize(string fileName)
        {
            // FileInfo.Length throws FileNotFoundException when the file does not exist.
            FileInfo fileInfo = new FileInfo(fileName);
            return fileInfo.Length;
        }
        public static bool IsPartOfSpecialFolder(string folder)
        {
            // True when some key or value contains the upper-cased argument, so "windows" matches
            // "C:\WINDOWS". Values that AddSftDirs took from the environment keep their own case
            // and may not match.
            var result = !string.IsNullOrEmpty(Folders.FirstOrDefault(folders => folders.Value.Contains(folder.ToUpper()) || folders.Key.Contains(folder.ToUpper())).Value);
            return result;
        }
        public static bool IsPartOfStandardFolder(string folder)
        {
            foreach (string folderName in Folders.Keys)
            {
                // The match is for the full %KEY% token and is case-sensitive.
                if (folder.IndexOf("%" + folderName + "%") != -1)
                {
                    return true;
                }
            }
            foreach (string folderName in SFT_Folders)
            {
                if (folder.Contains("%" + folderName + "%"))
                {
                    return true;
                }
            }
            return false;
        }

        public static int IndexOfStandardFolder(string value, int startIndex, out int endOfStandardFolder)
        {
            // A startIndex at or past the last character returns -1 in both outputs.
            if (startIndex >= value.Length - 1)
            {
                endOfStandardFolder = -1;
                return -1;
            }
            foreach (string folderName in Folders.Keys.OrderByDescending(k => k.Length))
            {
                int key = value.IndexOf(folderName, startIndex);
                if (key != -1)
                {
                    // For "%CSIDL_WINDOWS%\x" and startIndex 0, the key is found at 1, so the
                    // method returns 0. endOfStandardFolder is 14, the index of the closing %.
                    endOfStandardFolder = key + folderName.Length;
                    // The returned index points one character before the key, where the opening %
                    // would be. Keys are tried longest first, not by their position in
                    // value.
                    return key - 1;
                }
            }
            endOfStandardFolder = -1;
            return -1;
        }

        public static string CombineSpecialPath(string begin, string end)
        {
            // Expands the Start Menu token, joins end under it, then turns the result back into
            // token form. A rooted end replaces the root in Path.Combine. The final token can name
            // a longer matching folder than CSIDL_STARTMENU.
            string root = GetStandartFolderPath("%CSIDL_STARTMENU%");
            string root1 = System.IO.Path.Combine(root, end);
            string root2 = GetSpecialFolderPath(root1);
            return root2;
        }
    }
}
