/*
 * Reads a merge module's language and File rows through the Windows Installer automation object,
 * merges a module into an MSI, and unpacks a module's files or cabinet through the mergemod COM
 * object. OpenDb first checks for the merge type library and tries to copy and register
 * mergemod.dll when it is absent. It then creates a new Installer and opens the file read-only.
 * The Installer lives in one static field, so each reader pairs OpenDb with CloseDb and only one
 * database is open at a time. Merge work creates a merge object, optionally opens its log, and
 * ends with DeleteMergeObject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using MsmMergeTypeLib;
using WindowsInstaller;
using ZetaLongPaths;
using Application = System.Windows.Forms.Application;
using Path = System.IO.Path;

namespace MsmApply {
    /// <summary>
    /// Расширение для Windows Instaler, позволяющее подключать модули слияния
    /// </summary>
    public static class MsmApply {
        /// <summary>
        /// Set by OpenDb and cleared by CloseDb; OpenDb releases any leftover instance before
        /// creating a new one, so overlapping opens replace each other.
        /// </summary>
        private static Installer installerObject;
        /// <summary>
        /// When OpenDb returns null, the Database overload hits a null reference inside its try
        /// block and yields null, so a missing or unreadable file gives null here.
        /// </summary>
        public static short? GetMsmLanguage(String msm) {
            var database = OpenDb(msm);
            var result = GetMsmLanguage(database);
            CloseDb();
            return result;
        }

        /// <summary>
        /// Reads the language as GetMsmLanguage does, and the key and sequence of each row of the
        /// module's File table (an empty list when it has none); null when either cannot be read.
        /// </summary>
        public static short? GetMsmLanguageAndSequence(String msm, out List<KeyValuePair<string, int>> seqs) {
            // The list is created before anything can fail, so callers always get a list, empty
            // when nothing was read.
            seqs = new List<KeyValuePair<string, int>>();
            var database = OpenDb(msm);
            var result = GetMsmLanguage(database);
            try {
                if (result != null && database["File"] == MsiEvaluateCondition.msiEvaluateConditionTrue) {
                    WindowsInstaller.View v = database.OpenView("SELECT `File`, `Sequence` FROM `File`");
                    v.Execute(null);
                    // Fetch returns null after the last row; field 1 is the file key read as a
                    // string and field 2 the sequence read as an integer.
                    for (Record r = v.Fetch(); r != null; r = v.Fetch()) {
                        seqs.Add(new KeyValuePair<string, int>(r[1], r.get_IntegerData(2)));
                    }
                    v.Close();
                }
            } catch {
                // A COM failure while reading rows nulls the language, but rows added before the
                // failure stay in seqs.
                result = null;
            }
            CloseDb();
            return result;
        }

        /// <summary>
        /// The language is read first because OpenModule needs it. The merge then writes into the
        /// given feature and directory. The merge-object collections are indexed from 1, so the
        /// loops run from 1 to Count, and any reported error turns the result into OkWithWarnings.
        /// </summary>
        public static MsmApplyResult Apply(string msi, string msm, string feature, string directoryId, string log = null) {
            var lang = GetMsmLanguage(msm);
            if (lang == null) {
                return MsmApplyResult.CanNotGetMsmLanguage;
            }

            IMsmMerge2 objMerge = CreateMergeObject(log);
            if (objMerge == null) {
                return MsmApplyResult.CanNotCreateMergeInstance;
            }
            objMerge.OpenDatabase(msi);
            objMerge.OpenModule(msm, lang.Value);
            objMerge.Merge(feature, directoryId);

            var errors = new List<MsmError>();
            for (int i = 1; i <= objMerge.Errors.Count; i++) {
                IMsmError error = objMerge.Errors[i];
                var keys = new List<string>();
                for (int j = 1; j <= error.DatabaseKeys.Count; j++) {
                    keys.Add(error.DatabaseKeys[j]);
                }
                errors.Add(new MsmError { Keys = keys.ToArray(), Table = error.DatabaseTable });
            }

            objMerge.CloseModule();
            // The true argument commits the merged tables into the MSI before the object is
            // released.
            objMerge.CloseDatabase(true);
            DeleteMergeObject(objMerge);

            return errors.Count != 0 ? MsmApplyResult.OkWithWarnings : MsmApplyResult.Ok;
        }

        /// <summary>
        /// The caller supplies the language, unlike Apply and ExtractCAB, which read it themselves.
        /// The return value is the number of entries in the module's ModuleFiles collection after
        /// extraction.
        /// </summary>
        public static int ExtractFiles(string extractFilesDirectory, string msm, short lang, string log = null) {
            IMsmMerge2 objMerge = CreateMergeObject(log);
            objMerge.OpenModule(msm, lang);

            IMsmStrings errors;
            // The true argument asks for long file names; the list of extracted paths returned in
            // errors is not read.
            objMerge.ExtractFilesEx(extractFilesDirectory, true, out errors);
            int uniqueFilesCount = objMerge.ModuleFiles.Count;

            objMerge.CloseModule();
            DeleteMergeObject(objMerge);

            return uniqueFilesCount;
        }

        /// <summary>
        /// Writes the module's embedded cabinet to a fixed file name inside extractFilesDirectory
        /// and unpacks it there with the bundled 7-Zip. It returns null when the language cannot be
        /// read; otherwise it returns cabdirs, which nothing fills, so it is always an empty list.
        /// </summary>
        public static List<KeyValuePair<string, string>> ExtractCAB(string extractFilesDirectory, string msm, string log = null) {
            var cabdirs = new List<KeyValuePair<string, string>>();
            IMsmMerge2 objMerge = CreateMergeObject(log);

            short? lang = GetMsmLanguage(msm);
            if (lang == null) {
                return null;
            }
            objMerge.OpenModule(msm, lang.Value);

            string cabFile = extractFilesDirectory + @"\MergeModuleExtractedCAB.cab";
            // The directory must exist before ExtractCAB writes the cabinet into it.
            if (!ZlpIOHelper.DirectoryExists(extractFilesDirectory)) {
                ZlpIOHelper.CreateDirectory(extractFilesDirectory);
            }
            objMerge.ExtractCAB(cabFile);

            // Any file already in the directory whose name matches a module file key is deleted
            // before unpacking.
            foreach (var file in objMerge.ModuleFiles) {
                string filePath = extractFilesDirectory + @"\" + file;
                if (ZlpIOHelper.FileExists(filePath)) {
                    ZlpIOHelper.DeleteFile(filePath);
                }
            }

            string sevenZip = AppDomain.CurrentDomain.BaseDirectory + @"Tools\7Zip\x32\7z.exe";
            // 7-Zip command "x" extracts with paths, -o sets the output folder, and -y answers
            // every prompt with yes; the call waits for exit and ignores the exit code.
            var startInfo = new ProcessStartInfo(sevenZip, "x \"" + cabFile + "\" -o\"" + extractFilesDirectory + "\" -y") {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false
            };
            var process = Process.Start(startInfo);
            process.WaitForExit();
            ZlpIOHelper.DeleteFile(cabFile);

            objMerge.CloseModule();
            DeleteMergeObject(objMerge);

            return cabdirs;
        }

        /// <summary>
        /// The log is opened only when a path is given; DeleteMergeObject closes the log whether or
        /// not one was opened.
        /// </summary>
        private static IMsmMerge2 CreateMergeObject(string log = null) {
            var objMerge = new MsmMerge2Class();
            if (log != null) {
                objMerge.OpenLog(log);
            }
            return objMerge;
        }
        private static void DeleteMergeObject(IMsmMerge2 obj) {
            if (obj == null) {
                return;
            }
            obj.CloseLog();
            Marshal.ReleaseComObject(obj);
        }

        /// <summary>
        /// The presence of this TypeLib key under HKEY_CLASSES_ROOT is taken as proof that the
        /// merge object is registered.
        /// </summary>
        private static bool IsMergeModRegistered() {
            RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"TypeLib\{0ADDA82F-2C26-11D2-AD65-00A0C9AF11A6}");
            return key != null;
        }
        /// <summary>
        /// Copies mergemod.dll into the system folder and runs regsvr32 silently. It waits for
        /// regsvr32 and returns true when its exit code is 0.
        /// </summary>
        private static bool RegisterMergeMod() {
            String sysfolder = Environment.GetFolderPath(Environment.SpecialFolder.System);

            // Registration runs only after the DLL has been copied into the system folder.
            if (!CopyMergeMod(sysfolder)) {
                return false;
            }

            try {
                // register mergemod.dll
                var proc = new Process();
                var startInfo = new ProcessStartInfo(sysfolder + @"\regsvr32.exe", sysfolder + @"\mergemod.dll /s") {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = sysfolder
                };
                proc.StartInfo = startInfo;
                proc.Start();
                proc.WaitForExit();

                return proc.ExitCode == 0;
            } catch (Exception) {
                return false;
            }
        }
        /// <summary>
        /// Overwrites any existing copy; a missing source or any exception returns false.
        /// </summary>
        private static bool CopyMergeMod(String destinationFolder) {
            try {
                String source = AppDomain.CurrentDomain.BaseDirectory + @"\mergemod.dll";
                if (!ZlpIOHelper.FileExists(source)) {
                    return false;
                }

                ZlpIOHelper.CopyFile(source, destinationFolder + @"\mergemod.dll", true);
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Opens an msm type windows installer Database
        /// </summary>
        /// <param name="dbpath">Path to the MSM to open</param>
        /// <returns>A database object if successful, null if not</returns>
        private static Database OpenDb(String dbpath) {
            /* Проверяем если со стороны системы отсутствует доступ к MergeMod.dll (через IMsmMerge), то копируем и регистрируем его в систем_ной папке */
            if (!IsMergeModRegistered() && !RegisterMergeMod()) {
                MessageBox.Show(@"Cannot register mergemod.dll. Please register it manualy. (regsvr32 mergemod.dll)", @"Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
            }

            // Releases an Installer left by an earlier OpenDb that was not followed by CloseDb.
            if (installerObject != null) {
                CloseDb();
            }

            // Late-bound creation by ProgID; if the object does not cast to the Installer
            // interface, the method throws.
            var installerType = Type.GetTypeFromProgID("WindowsInstaller.Installer");
            installerObject = Activator.CreateInstance(installerType) as Installer;
            if (installerObject == null) {
                throw new NullReferenceException("Can not create Installer object");
            }

            Database openedDb;
            try {
                // Any COMException from opening turns into a null return, which the language
                // readers then report as a null language.
                openedDb = installerObject.OpenDatabase(dbpath, MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
            } catch (COMException) {
                return null;
            }
            if (openedDb == null) {
                throw new NullReferenceException("Can not open database '" + dbpath + "'");
            }

            return openedDb;
        }
        /// <summary>
        /// Необходимо для закрытия базы, чтобы была возможность переприсвоить unmanaged-объект
        /// </summary>
        private static void CloseDb() {
            // Must only follow OpenDb, since it releases the field without checking it for null.
            Marshal.ReleaseComObject(installerObject);
            installerObject = null;
        }
        /// <summary>
        /// Checks the TablePersistent indexer for the ModuleSignature table, then takes Language
        /// from the first row only. A missing table, an empty table or any other exception returns
        /// null.
        /// </summary>
        private static short? GetMsmLanguage(Database db) {
            try {
                if (db["ModuleSignature"] != MsiEvaluateCondition.msiEvaluateConditionTrue) {
                    throw new NullReferenceException("Database does not contain 'ModuleSignature' table");
                }

                WindowsInstaller.View v = db.OpenView("SELECT `Language` FROM `ModuleSignature`");
                v.Execute(null);
                Record r = v.Fetch();
                if (r == null) {
                    throw new NullReferenceException("No ModuleSignatureRecords in MSM");
                }
                v.Close();

                return (short)r.get_IntegerData(1);
            } catch {
                return null;
            }
        }
    }

    /// <summary>
    /// Program treats only the last two values as failures; Ok and OkWithWarnings both mean the
    /// merge ran.
    /// </summary>
    public enum MsmApplyResult {
        Ok = 0,
        OkWithWarnings = 1,
        CanNotCreateMergeInstance = 2,
        CanNotGetMsmLanguage = 3
    }

    /// <summary>
    /// Holds the table name and database key values of one error reported by the merge object.
    /// </summary>
    public class MsmError {
        public String Table { get; set; }
        public String[] Keys { get; set; }
    }
}

namespace WindowsInstaller {
    /// <summary>
    /// Open database mode flags
    /// </summary>
    [TypeIdentifier(@"000c1092-0000-0000-c000-000000000046", "WindowsInstaller.MsiOpenDatabaseMode")]
    public enum MsiOpenDatabaseMode {
        /// <summary>
        /// Values are passed as the OpenMode argument, so they must match the automation numbering:
        /// implicit 0 to 4, then 32.
        /// </summary>
        msiOpenDatabaseModeReadOnly,
        msiOpenDatabaseModeTransact,
        msiOpenDatabaseModeDirect,
        msiOpenDatabaseModeCreate,
        msiOpenDatabaseModeCreateDirect,
        msiOpenDatabaseModePatchFile = 32
    }
    /// <summary>
    /// Condition evaluation results
    /// </summary>
    [TypeIdentifier(@"000c1092-0000-0000-c000-000000000046", "WindowsInstaller.MsiEvaluateCondition")]
    public enum MsiEvaluateCondition {
        /// <summary>
        /// Compared with the TablePersistent indexer result, where True (1) means the table exists.
        /// </summary>
        msiEvaluateConditionFalse,
        msiEvaluateConditionTrue,
        msiEvaluateConditionNone,
        msiEvaluateConditionError
    }

    /// <summary>
    /// Database interface from the Windows installer type libraries
    /// </summary>
    [TypeIdentifier, Guid("000C109D-0000-0000-C000-000000000046"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Database {
        /// <summary>
        /// DispIds must match the automation interface, because calls are dispatched through
        /// IDispatch by these numbers.
        /// </summary>
        [DispId(3), MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.Interface)]
        View OpenView([MarshalAs(UnmanagedType.BStr), In] String Sql);
        /// <summary>
        /// IndexerName maps this indexer to the TablePersistent property, DispId 12.
        /// </summary>
        [IndexerName("TablePersistent")]
        MsiEvaluateCondition this[[MarshalAs(UnmanagedType.BStr), In] String Table] { [DispId(12), MethodImpl(MethodImplOptions.PreserveSig)] get; }
    }
    /// <summary>
    /// Record interface
    /// </summary>
    [TypeIdentifier, Guid("000C1093-0000-0000-C000-000000000046"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Record {
        /// <summary>
        /// Fields are numbered from 1, which is why readers use r[1] and get_IntegerData(2).
        /// </summary>
        [IndexerName("StringData")]
        String this[[In] int Field] { [DispId(1), MethodImpl(MethodImplOptions.PreserveSig)][return: MarshalAs(UnmanagedType.BStr)]get; [DispId(1), MethodImpl(MethodImplOptions.PreserveSig)][param: In, MarshalAs(UnmanagedType.BStr)]set; }
        /// <summary>
        /// Getter and setter share DispId 2 as the get and put halves of the IntegerData property.
        /// </summary>
        [SpecialName, DispId(2), MethodImpl(MethodImplOptions.PreserveSig)]
        int get_IntegerData([In] int Field);
        [SpecialName, DispId(2), MethodImpl(MethodImplOptions.PreserveSig)]
        void set_IntegerData([In] int Field, [In] int value);
    }

    /// <summary>
    /// View interface
    /// </summary>
    [TypeIdentifier, Guid("000C109C-0000-0000-C000-000000000046"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface View {
        /// <summary>
        /// Readers pass null because their queries have no parameters.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.PreserveSig)]
        void Execute([MarshalAs(UnmanagedType.Interface), In] Record Params = null);
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(2), MethodImpl(MethodImplOptions.PreserveSig)]
        Record Fetch();
        [DispId(4), MethodImpl(MethodImplOptions.PreserveSig)]
        void Close();
    }

    /// <summary>
    /// Installer interface
    /// </summary>
    [TypeIdentifier, Guid("000C1090-0000-0000-C000-000000000046"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Installer {
        /// <summary>
        /// OpenMode is marshalled as a VARIANT, so the enum value is boxed by the caller.
        /// </summary>
        [DispId(4), MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Database OpenDatabase([MarshalAs(UnmanagedType.BStr), In] String DatabasePath, [MarshalAs(UnmanagedType.Struct), In] Object OpenMode);
    }
}
