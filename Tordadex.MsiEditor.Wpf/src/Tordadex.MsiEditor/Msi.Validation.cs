using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using MSILayer;
using FileAttributes = System.IO.FileAttributes;
using Tordadex.MsiEditor.Exceptions;
using Tordadex.MsiEditor.Plugins.API.Validation;

namespace Tordadex.MsiEditor
{
    public partial class Msi
    {
        private readonly List<MsiIceValidationResult> iceValidationResults = new List<MsiIceValidationResult>();

        /// <summary>
        /// Raised when validation results were added or cleared, from the validating thread.
        /// </summary>
        public event Action<Msi> IceValidationResultsChanged;

        /// <summary>
        /// The messages of the last validations, in the order the ICEs reported them.
        /// </summary>
        public List<MsiIceValidationResult> IceValidationResults
        {
            get { return iceValidationResults; }
        }

        public bool IsValidating { get; private set; }

        /// <summary>
        /// Validates the package as it stands with the ICEs of a .cub file, through Windows
        /// Installer (msi.dll, so on Windows only): a copy of the package, its _Validation table
        /// replaced by the file's, gets the file's tables merged in and runs _ICESequence; each
        /// message an ICE sends becomes a result. A package or file that cannot be opened throws
        /// MsiException.
        /// </summary>
        public void Validate(string cubFilePath)
        {
            IsValidating = true;
            try
            {
                Database.Commit();
                string folder = Directory.CreateDirectory(Path.Combine(tempFolder, "Validation", Guid.NewGuid().ToString("N"))).FullName;
                string copy = Path.Combine(folder, Path.GetFileName(workFilePath));
                File.Copy(workFilePath, copy);
                IceValidator.Run(copy, cubFilePath, message => AddIceValidationResult(message, cubFilePath));
            }
            finally
            {
                IsValidating = false;
                OnIceValidationResultsChanged();
            }
        }

        /// <summary>
        /// Forgets the results of earlier validations.
        /// </summary>
        public void UnsetValidationResults()
        {
            lock (iceValidationResults)
            {
                iceValidationResults.Clear();
            }

            OnIceValidationResultsChanged();
        }

        /// <summary>
        /// Adds the result of an ICE message: "ICE03\t1\tdescription\thelp\ttable\tcolumn\tkey1\tkey2...",
        /// its type 1 for an error (0, an ICE that failed, too), 2 for a warning, 3 for information.
        /// </summary>
        internal void AddIceValidationResult(string message, string cubFilePath)
        {
            var fields = message.TrimEnd('\r', '\n').Split('\t');
            Func<int, string> field = index => fields.Length > index && fields[index].Length > 0 ? fields[index] : null;
            int type;
            var result = new MsiIceValidationResult
                {
                    Ice = field(0),
                    Type = !int.TryParse(field(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out type) ? IceValidationMessageType.Unknown
                         : type <= 1 ? IceValidationMessageType.Error
                         : type == 2 ? IceValidationMessageType.Warning
                         : IceValidationMessageType.Info,
                    Description = field(2),
                    Help = field(3),
                    Table = field(4),
                    Column = field(5),
                    Key = fields.Length > 6 ? fields.Skip(6).ToArray() : null,
                    Cub = cubFilePath
                };
            lock (iceValidationResults)
            {
                iceValidationResults.Add(result);
            }

            OnIceValidationResultsChanged();
        }

        /// <summary>
        /// Makes the tables read again from the package file, as when it was opened: the changes
        /// since the last save are gone, and so is a transform applied at opening.
        /// </summary>
        public void ReopenOriginalPackage()
        {
            Database.Dispose();
            File.Copy(OriginalMsiFilePath, workFilePath, true);
            File.SetAttributes(workFilePath, FileAttributes.Normal);
            Database = new MsiDatabase(workFilePath, tempFolder);
            FileName = OriginalMsiFileName;
            IsChanged = false;
            NeedReloadMsi();
        }

        /// <summary>
        /// Asks the views to show a cell: table, row and column (row and column may be null).
        /// </summary>
        public void FireSelectTable(MsiTable table, MsiRow row, MsiColumn column)
        {
            var handler = SelectTable;
            if (handler != null)
            {
                handler(table, row, column);
            }
        }

        private void OnIceValidationResultsChanged()
        {
            var handler = IceValidationResultsChanged;
            if (handler != null)
            {
                handler(this);
            }
        }
    }

    /// <summary>
    /// A validation result as the results list shows it: the keys of the row in one text.
    /// </summary>
    public class MsiIceValidationResultExt : MsiIceValidationResult
    {
        public MsiIceValidationResultExt(MsiIceValidationResult result)
        {
            Ice = result.Ice;
            Type = result.Type;
            Description = result.Description;
            Help = result.Help;
            Table = result.Table;
            Column = result.Column;
            Key = result.Key;
            Cub = result.Cub;
        }

        public string KeyText
        {
            get { return Key == null ? string.Empty : string.Join("|", Key); }
        }
    }

    /// <summary>
    /// Runs the ICE custom actions of a .cub file over a package copy with Windows Installer and
    /// hands on the messages they send (INSTALLMESSAGE_USER).
    /// </summary>
    internal static class IceValidator
    {
        private const uint InstallUiLevelNone = 2;

        private const uint InstallMessageUser = 0x03000000;

        private const uint InstallLogModeUser = 1 << 3;

        private const uint ErrorFunctionFailed = 1627;

        private delegate int InstallUiHandler(IntPtr context, uint messageType, [MarshalAs(UnmanagedType.LPWStr)] string message);

        public static void Run(string packageCopy, string cubFilePath, Action<string> onMessage)
        {
            IntPtr database = IntPtr.Zero, cub = IntPtr.Zero, install = IntPtr.Zero;
            InstallUiHandler handler = (context, type, message) =>
                {
                    if ((type & 0xFF000000) == InstallMessageUser && !string.IsNullOrEmpty(message))
                    {
                        onMessage(message);
                    }

                    return 1;
                };
            try
            {
                Check(MSIAPI.MsiOpenDatabase(packageCopy, MSIDBOPEN.MSIDBOPEN_TRANSACT, out database), packageCopy);
                Check(MSIAPI.MsiOpenDatabase(cubFilePath, MSIDBOPEN.MSIDBOPEN_READONLY, out cub), cubFilePath);
                if (MSIAPI.MsiDatabaseIsTablePersistent(database, "_Validation") == MSICONDITION.MSICONDITION_TRUE)
                {
                    Execute(database, "DROP TABLE `_Validation`");
                }

                uint merged = MsiDatabaseMerge(database, cub, "_MergeErrors");
                if (merged != 0 && merged != ErrorFunctionFailed)
                {
                    throw new MsiException(string.Format("The tables of '{0}' cannot be merged ({1}).", cubFilePath, merged));
                }

                Check(MSIAPI.MsiDatabaseCommit(database), packageCopy);
                MsiSetInternalUI(InstallUiLevelNone, IntPtr.Zero);
                MsiSetExternalUI(handler, InstallLogModeUser, IntPtr.Zero);
                Check(MSIAPI.MsiOpenPackage("#" + database.ToInt64().ToString(CultureInfo.InvariantCulture), out install), packageCopy);
                MsiSequence(install, "_ICESequence", 0);
            }
            finally
            {
                MsiSetExternalUI(null, 0, IntPtr.Zero);
                GC.KeepAlive(handler);
                foreach (var handle in new[] { install, cub, database }.Where(h => h != IntPtr.Zero))
                {
                    MSIAPI.MsiCloseHandle(handle);
                }
            }
        }

        private static void Check(MSIERROR error, string file)
        {
            if (error != MSIERROR.ERROR_SUCCESS)
            {
                throw new MsiException(string.Format("'{0}' cannot be opened for validation ({1}).", file, error));
            }
        }

        private static void Execute(IntPtr database, string sql)
        {
            IntPtr view;
            if (MSIAPI.MsiDatabaseOpenView(database, sql, out view) == MSIERROR.ERROR_SUCCESS)
            {
                MSIAPI.MsiViewExecute(view, IntPtr.Zero);
                MSIAPI.MsiCloseHandle(view);
            }
        }

        [DllImport("msi.dll")]
        private static extern uint MsiSetInternalUI(uint uiLevel, IntPtr window);

        [DllImport("msi.dll", EntryPoint = "MsiSetExternalUIW")]
        private static extern IntPtr MsiSetExternalUI(InstallUiHandler handler, uint messageFilter, IntPtr context);

        [DllImport("msi.dll", EntryPoint = "MsiDatabaseMergeW", CharSet = CharSet.Unicode)]
        private static extern uint MsiDatabaseMerge(IntPtr database, IntPtr merge, string tableName);

        [DllImport("msi.dll", EntryPoint = "MsiSequenceW", CharSet = CharSet.Unicode)]
        private static extern uint MsiSequence(IntPtr install, string table, int sequenceMode);
    }
}
