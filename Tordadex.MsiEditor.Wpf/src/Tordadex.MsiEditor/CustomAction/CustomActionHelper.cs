using System;
using System.Collections.Generic;
using System.Linq;
using Tordadex.MsiEditor.Helpers;
using Tordadex.MsiEditor.SoftValidation;
using Tordadex.MsiEditor.UndoRedo;

namespace Tordadex.MsiEditor.CustomAction
{
    /// <summary>
    /// The custom actions of a package (CustomAction table) and their places in the sequence
    /// tables. Every change goes through the package's history.
    /// </summary>
    public static class CustomActionHelper
    {
        public static readonly string[] SequenceTables = { "InstallExecuteSequence", "InstallUISequence", "AdminExecuteSequence", "AdminUISequence", "AdvtExecuteSequence" };

        /// <summary>
        /// A custom action's name is an identifier (key of CustomAction and the sequence tables);
        /// message says why not.
        /// </summary>
        public static bool ValidateActionName(string name, out string message, SoftValidationConfig config)
        {
            return config.ValidateIdentifier(name, out message);
        }

        /// <summary>
        /// A custom action's source is an identifier: a key of Binary, File or Directory, or a
        /// property; message says why not.
        /// </summary>
        public static bool ValidateActionSource(string source, out string message, SoftValidationConfig config)
        {
            return config.ValidateIdentifier(source, out message);
        }

        /// <summary>
        /// The rows of a sequence table by their Sequence number; none when the table is missing.
        /// </summary>
        public static List<SequenceItem> GetSequenceItems(Msi msi, string sequenceTable)
        {
            var table = msi.Tables[sequenceTable];
            return table == null
                       ? new List<SequenceItem>()
                       : table.Rows.Select(row => new SequenceItem(row)).OrderBy(item => item.Sequence ?? int.MinValue).ToList();
        }

        /// <summary>
        /// Adds a custom action named after "NewCustomAction" (numbered on when taken), of type 51
        /// (sets a property), and runs it last in the sequence table, as one history entry. The
        /// CustomAction and sequence tables are created when missing.
        /// </summary>
        public static SequenceItem AddCustomAction(Msi msi, string sequenceTable)
        {
            var customActions = CreateTableIfNotExist(msi, "CustomAction");
            var sequence = CreateTableIfNotExist(msi, sequenceTable);
            string name = Helper.GetUniqueIdentifier(customActions.Rows.DictionaryOfRows.Keys.Concat(sequence.Rows.DictionaryOfRows.Keys), "NewCustomAction");
            var customAction = customActions.NewRow();
            customAction["Action"] = name;
            customAction["Type"] = 51;
            var sequenceRow = sequence.NewRow();
            sequenceRow["Action"] = name;
            sequenceRow["Sequence"] = sequence.Rows.Select(row => row["Sequence"]).Where(value => value != DBNull.Value).Select(Convert.ToInt32).DefaultIfEmpty(0).Max() + 1;
            Run(msi, new GroupOperation(new List<BaseUndoRedo> { new AddRowOperation(customAction), new AddRowOperation(sequenceRow) }, msi, "Create New Custom Action", sequenceTable, new List<string> { name }));
            return new SequenceItem(sequenceRow);
        }

        /// <summary>
        /// Renames a custom action in the CustomAction table and in every sequence table, as one
        /// history entry.
        /// </summary>
        public static void RenameCustomAction(Msi msi, string name, string newName)
        {
            var operations = new[] { "CustomAction" }.Concat(SequenceTables).Select(tableName => msi.Tables[tableName]).Where(table => table != null)
                                                      .Select(table => table.Rows.GetByKeys(name)).Where(row => row != null)
                                                      .Select(row => (BaseUndoRedo)new EditCellOperation(row, row.Table.Columns["Action"], name, newName)).ToList();
            Run(msi, new GroupOperation(operations, msi, "Rename Custom Action", "CustomAction", new List<string> { name, newName }));
        }

        /// <summary>
        /// Writes one cell through the history.
        /// </summary>
        internal static void EditCell(MsiRow row, string columnName, object value)
        {
            var column = row.Table.Columns[columnName];
            if (!Equals(row[column.IndexOf], column.Convert(value)))
            {
                Run(row.Table.Msi, new EditCellOperation(row, column, row[column.IndexOf], value));
            }
        }

        private static MsiTable CreateTableIfNotExist(Msi msi, string tableName)
        {
            if (msi.Tables[tableName] == null)
            {
                Run(msi, new AddPredefinedTableOperation(tableName, msi));
            }

            return msi.Tables[tableName];
        }

        private static void Run(Msi msi, BaseUndoRedo operation)
        {
            msi.UndoRedoHistory.Do(operation);
            operation.Do();
        }
    }
}
