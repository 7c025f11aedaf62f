using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MSILayer;
using FileAttributes = System.IO.FileAttributes;
using Tordadex.MsiEditor.Exceptions;
using Tordadex.MsiEditor.Lookup.MsiStandartTables;
using Tordadex.MsiEditor.Schema;
using Tordadex.MsiEditor.Wpf.Configuration;

namespace Tordadex.MsiEditor
{
    /// <summary>
    /// An opened Windows Installer package, optionally with a transform applied. The model works
    /// on a copy of the package in a temporary folder: every change is written to the copy at
    /// once, Save copies it over a package file and SaveTransform writes its differences from
    /// the package file as a transform.
    /// </summary>
    public partial class Msi : IDisposable
    {
        private static readonly string[] CatalogTables = { "_Columns", "_Storages", "_Streams", "_Tables" };

        private readonly List<MsiTable> tableList = new List<MsiTable>();

        private readonly string tempFolder;

        private readonly string workFilePath;

        /// <summary>
        /// Opens the package, and applies the transform when one is given. The document
        /// (package, or "transform|package") is locked for this editor through
        /// GeneralConfig.ChangeMutex; when another editor holds it, or the file is read-only, the
        /// package opens in read-only mode.
        /// </summary>
        public Msi(string msiFilePath, string transformFilePath = null)
        {
            OriginalMsiFilePath = Path.GetFullPath(msiFilePath);
            if (!File.Exists(OriginalMsiFilePath))
            {
                throw new MsiException(string.Format("'{0}' does not exist.", OriginalMsiFilePath));
            }

            string documentName = transformFilePath == null
                                      ? OriginalMsiFilePath
                                      : string.Format("{0}|{1}", Path.GetFullPath(transformFilePath), OriginalMsiFilePath);
            IsReadOnlyMode = (File.GetAttributes(OriginalMsiFilePath) & FileAttributes.ReadOnly) != 0 ||
                             !GeneralConfig.ChangeMutex(documentName);

            tempFolder = Path.Combine(Path.GetTempPath(), "Tordadex.MsiEditor", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempFolder);
            workFilePath = Path.Combine(tempFolder, Path.GetFileName(OriginalMsiFilePath));
            File.Copy(OriginalMsiFilePath, workFilePath);
            File.SetAttributes(workFilePath, FileAttributes.Normal);

            Tables = new MsiTableCollection(tableList);
            FileName = Path.GetFileName(OriginalMsiFilePath);
            try
            {
                Database = new MsiDatabase(workFilePath, tempFolder);
                if (transformFilePath != null)
                {
                    Database.ApplyTransform(transformFilePath);
                    FileName = Path.GetFileName(transformFilePath);
                }

                LoadTables();
            }
            catch (MsiException)
            {
                Dispose();
                throw;
            }

            FileSystemCustomTable = new MsiCustomFileTable(this);
            RegistryCustomTable = new MsiCustomRegistryTable(this);
            PropertyCustomTable = new MsiCustomPropertyTable(this);
        }

        /// <summary>
        /// Raised when tables were added, dropped or read again (sender is the Msi).
        /// </summary>
        public event TableListChangedEventHandler TableListChanged;

        public event Action<string> StatusChanged;

        /// <summary>
        /// Asks the views to show a table, and a row and column of it when given.
        /// </summary>
        public event Action<MsiTable, MsiRow, MsiColumn> SelectTable;

        /// <summary>
        /// Raised after every change of a table, row or cell; table, row and column are null when
        /// the change is not about one of them.
        /// </summary>
        public event Action<MsiTable, MsiRow, MsiColumn, MsiChangeType> MsiChanged;

        public MsiTableCollection Tables { get; private set; }

        /// <summary>
        /// Name shown for the document: the package's, or the transform's when one was applied.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Full path of the package file: the one opened, or the one last saved as.
        /// </summary>
        public string OriginalMsiFilePath { get; private set; }

        public string OriginalMsiFileName
        {
            get { return Path.GetFileName(OriginalMsiFilePath); }
        }

        /// <summary>
        /// A folder of this document for icons taken out of files.
        /// </summary>
        public string TempMsiIconsFolderPath
        {
            get { return Directory.CreateDirectory(Path.Combine(tempFolder, "Icons")).FullName; }
        }

        /// <summary>
        /// Whether the tables differ from the package as opened or last saved.
        /// </summary>
        public bool IsChanged { get; internal set; }

        public bool IsLoading { get; private set; }

        /// <summary>
        /// Set when the document is locked by another editor or the file is read-only: editors
        /// offer no changes, and Save refuses to overwrite the package file.
        /// </summary>
        public bool IsReadOnlyMode { get; private set; }

        public bool IsReopening { get; set; }

        /// <summary>
        /// Name of the table the views show.
        /// </summary>
        public string SelectedTable { get; set; }

        public bool NeedToSelectTable { get; set; }

        public MsiSummaryInformation SummaryInformation { get; private set; }

        public MsiCustomFileTable FileSystemCustomTable { get; private set; }

        public MsiCustomRegistryTable RegistryCustomTable { get; private set; }

        public MsiCustomPropertyTable PropertyCustomTable { get; private set; }

        internal MsiDatabase Database { get; private set; }

        /// <summary>
        /// Adds a table of the Windows Installer schema (Schema.TableBase.SchemaStorage), or gives
        /// the table when the package has it already.
        /// </summary>
        public MsiTable AddPredefinedTable(string tableName)
        {
            var table = Tables[tableName];
            if (table != null)
            {
                return table;
            }

            var definition = TableBase.SchemaStorage.FindTable(tableName);
            if (definition == null)
            {
                throw new MsiException(string.Format("The schema has no table '{0}'.", tableName));
            }

            Database.Execute(definition.GetCreateSql(), new object[0]);
            table = ReadTable(tableName);
            table.TableState = MsiTableState.Added;
            tableList.Add(table);
            OnSchemaChanged(table, TableListChangeType.Added);
            return table;
        }

        public MsiTable AddPredefinedTable(MsiStandardTables table)
        {
            return AddPredefinedTable(GetTableName(table));
        }

        /// <summary>
        /// Drops the table and its rows from the package.
        /// </summary>
        public void DropTable(MsiTable table)
        {
            Database.Execute(string.Format("DROP TABLE `{0}`", table.TableName), new object[0]);
            tableList.Remove(table);
            OnSchemaChanged(table, TableListChangeType.Removed);
        }

        /// <summary>
        /// Applies a transform to the open package: its new rows become Added, changed rows
        /// Modified, new tables Added and touched tables Changed. A transform that does not fit
        /// throws MsiApplyTransformException.
        /// </summary>
        public void ApplyTransform(string transformFilePath)
        {
            var before = new Dictionary<string, Dictionary<string, string>>();
            foreach (var table in tableList.Where(t => !t.IsSystem))
            {
                before[table.TableName] = table.Rows.ToDictionary(row => row.GetDictionaryKey(), RowText);
            }

            Database.ApplyTransform(transformFilePath);
            LoadTables();
            foreach (var table in tableList.Where(t => !t.IsSystem))
            {
                Dictionary<string, string> oldRows;
                if (!before.TryGetValue(table.TableName, out oldRows))
                {
                    oldRows = new Dictionary<string, string>();
                    table.TableState = MsiTableState.Added;
                }

                foreach (var row in table.Rows)
                {
                    string oldText;
                    if (!oldRows.TryGetValue(row.GetDictionaryKey(), out oldText))
                    {
                        row.RowState = MsiRowState.Added;
                    }
                    else if (oldText != RowText(row))
                    {
                        row.RowState = MsiRowState.Modified;
                    }
                }

                if (table.TableState == MsiTableState.Unchanged && (table.Rows.Count != oldRows.Count || table.Rows.Any(row => row.RowState != MsiRowState.Unchanged)))
                {
                    table.TableState = MsiTableState.Changed;
                }
            }

            IsChanged = true;
            FileName = Path.GetFileName(transformFilePath);
            OnMsiChanged(null, null, null, MsiChangeType.Reload);
            OnRefreshTableList();
        }

        /// <summary>
        /// Writes the package to the destination, or over the package file when it is null; the
        /// saved file becomes the package file. A file that cannot be written, or the package file
        /// in read-only mode, throws MsiOriginalFileIOException.
        /// </summary>
        public void Save(string destinationFilePath = null)
        {
            string target = Path.GetFullPath(destinationFilePath ?? OriginalMsiFilePath);
            if (IsReadOnlyMode && string.Equals(target, OriginalMsiFilePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new MsiOriginalFileIOException(string.Format("'{0}' is opened read-only.", target));
            }

            Database.Commit();
            try
            {
                File.Copy(workFilePath, target, true);
            }
            catch (Exception e)
            {
                if (e is IOException || e is UnauthorizedAccessException)
                {
                    throw new MsiOriginalFileIOException(string.Format("'{0}' cannot be written.", target), e);
                }

                throw;
            }

            OriginalMsiFilePath = target;
            FileName = Path.GetFileName(target);
            AcceptChanges();
        }

        /// <summary>
        /// Writes the differences between the tables and the package file as a transform. No
        /// difference, or a transform that cannot be written, throws MsiException.
        /// </summary>
        public void SaveTransform(string transformFilePath)
        {
            Database.Commit();
            Database.GenerateTransform(OriginalMsiFilePath, Path.GetFullPath(transformFilePath));
            AcceptChanges();
        }

        /// <summary>
        /// Writes the bytes of a binary cell to a file; a null cell gives an empty file.
        /// </summary>
        public void SaveBinaryToFile(string tableName, int rowIndex, string columnName, string filePath)
        {
            var table = Tables[tableName];
            var row = table.Rows[rowIndex];
            var column = table.Columns[columnName];
            var binary = row[column.IndexOf] as MsiBinary;
            if (binary == null)
            {
                File.WriteAllBytes(filePath, new byte[0]);
            }
            else if (binary.SourceFile != null)
            {
                File.Copy(binary.SourceFile, filePath, true);
            }
            else
            {
                Database.ExportStream(table, column, row.Keys, filePath);
            }
        }

        /// <summary>
        /// Reads every table again from the package the model works on.
        /// </summary>
        public void NeedReloadMsi()
        {
            LoadTables();
            OnMsiChanged(null, null, null, MsiChangeType.Reload);
            OnRefreshTableList();
        }

        public void SetStatus(string status)
        {
            var handler = StatusChanged;
            if (handler != null)
            {
                handler(status);
            }
        }

        public void OnTableListChanged(TableListChangedEventArgs e)
        {
            var handler = TableListChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void OnRefreshTableList()
        {
            OnTableListChanged(new TableListChangedEventArgs(null, null, string.Empty, TableListChangeType.Updated));
        }

        public void FireSelectTable(string tableName)
        {
            var handler = SelectTable;
            if (handler != null)
            {
                handler(Tables[tableName], null, null);
            }
        }

        /// <summary>
        /// Closes the package, lets go of the document's lock and removes the document's temporary
        /// folder.
        /// </summary>
        public void Dispose()
        {
            if (Database != null)
            {
                Database.Dispose();
            }

            GeneralConfig.ReleaseMutex();

            try
            {
                Directory.Delete(tempFolder, true);
            }
            catch (IOException)
            {
            }

            OnMsiChanged(null, null, null, MsiChangeType.Clear);
        }

        internal static string GetTableName(MsiStandardTables table)
        {
            string name = table.ToString();
            return table == MsiStandardTables.Validation ? "_Validation" : name.EndsWith("Table") ? name.Substring(0, name.Length - 5) : name;
        }

        internal void OnMsiChanged(MsiTable table, MsiRow row, MsiColumn column, MsiChangeType changeType)
        {
            var handler = MsiChanged;
            if (handler != null)
            {
                handler(table, row, column, changeType);
            }
        }

        private static string RowText(MsiRow row)
        {
            return string.Join("\u0001", row.Values);
        }

        /// <summary>
        /// Reads the tables, keeping the MsiTable of a name whose columns stayed the same, and the
        /// summary information.
        /// </summary>
        private void LoadTables()
        {
            IsLoading = true;
            var names = Database.GetTableNames().Concat(CatalogTables).OrderBy(name => name, StringComparer.Ordinal).ToList();
            var tables = new List<MsiTable>();
            foreach (var name in names)
            {
                try
                {
                    var table = ReadTable(name);
                    var existing = Tables[name];
                    if (existing != null && existing.Columns.Select(c => c.ColumnName + c.DataType).SequenceEqual(table.Columns.Select(c => c.ColumnName + c.DataType)))
                    {
                        existing.Load(table.Rows.Select(row => new MsiRow(existing, row.Values, MsiRowState.Unchanged)));
                        existing.TableState = MsiTableState.Unchanged;
                        table = existing;
                    }

                    tables.Add(table);
                }
                catch (MsiException)
                {
                    if (!CatalogTables.Contains(name))
                    {
                        throw;
                    }
                }
            }

            tableList.Clear();
            tableList.AddRange(tables);
            SummaryInformation = new MsiSummaryInformation(Database.GetSummaryInfo());
            IsLoading = false;
        }

        private MsiTable ReadTable(string name)
        {
            Dictionary<string, MSIColumnInfo> fields;
            var table = new MsiTable(this, name, Database.GetColumns(name, out fields));
            table.Load(Database.ReadRows(name, table.Columns, fields).Select(values => new MsiRow(table, values, MsiRowState.Unchanged)));
            return table;
        }

        private void AcceptChanges()
        {
            foreach (var table in tableList)
            {
                table.AcceptChanges();
            }

            IsChanged = false;
        }

        private void OnSchemaChanged(MsiTable table, TableListChangeType changeType)
        {
            foreach (var name in new[] { "_Columns", "_Tables" })
            {
                var catalog = Tables[name];
                if (catalog != null)
                {
                    catalog.Load(ReadTable(name).Rows.Select(row => new MsiRow(catalog, row.Values, MsiRowState.Unchanged)));
                }
            }

            IsChanged = true;
            OnTableListChanged(new TableListChangedEventArgs(table, null, string.Empty, changeType));
            OnMsiChanged(table, null, null, MsiChangeType.SchemaUpdated);
        }
    }

    /// <summary>
    /// Summary information of the package (MSILayer's SummaryInfo), with the names the editor reads.
    /// </summary>
    public class MsiSummaryInformation
    {
        public MsiSummaryInformation(SummaryInfo info)
        {
            Info = info;
        }

        public SummaryInfo Info { get; private set; }

        /// <summary>
        /// The schema the package needs (PID_PAGECOUNT), e.g. 200.
        /// </summary>
        public int PageCount
        {
            get { return Info.Schema; }
        }

        public bool IsCompressed
        {
            get { return Info.Compressed; }
        }
    }
}
