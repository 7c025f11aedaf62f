using System;
using Tordadex.MsiEditor.UndoRedo;

namespace Tordadex.MsiEditor.Helpers
{
    /// <summary>
    /// Tables of the schema created when missing, and new rows for them. The tables are added
    /// through the history; the rows are filled but not added: callers add them with an
    /// AddRowOperation. Values follow the table's columns in schema order.
    /// </summary>
    public static class TableHelper
    {
        public static void CreateComponentTableIfNotExist(Msi msi)
        {
            CreateTableIfNotExist(msi, "Component");
        }

        public static void CreateRegistryTableIfNotExist(Msi msi)
        {
            CreateTableIfNotExist(msi, "Registry");
        }

        public static void CreateShortcutTableIfNotExist(Msi msi)
        {
            CreateTableIfNotExist(msi, "Shortcut");
        }

        /// <summary>
        /// A component with a new ComponentId.
        /// </summary>
        public static MsiRow AddRowToComponentTable(Msi msi, string component, string directory, int attributes, string keyPath)
        {
            return NewRow(msi, "Component", component, Guid.NewGuid().ToString("B").ToUpperInvariant(), directory, attributes, null, keyPath);
        }

        /// <summary>
        /// A feature named "NewFeature" (numbered on when taken), shown and installed by default.
        /// </summary>
        public static MsiRow AddRowToFeatureTable(Msi msi)
        {
            string feature = Helper.GetUniqueIdentifier(CreateTableIfNotExist(msi, "Feature").Rows.DictionaryOfRows.Keys, "NewFeature");
            return NewRow(msi, "Feature", feature, null, feature, null, 1, 1, null, 0);
        }

        public static MsiRow AddRowToFeatureComponentsTable(Msi msi, string feature, string component)
        {
            return NewRow(msi, "FeatureComponents", feature, component);
        }

        public static MsiRow AddRowToIconTable(Msi msi, string name, string filePath, long size)
        {
            return NewRow(msi, "Icon", name, new MsiBinary { FilePath = filePath, Size = size });
        }

        public static MsiRow AddRowToIniFileTable(Msi msi, string iniFile, string dirProperty, string fileName, string section, string key, string component, string value, int action)
        {
            return NewRow(msi, "IniFile", iniFile, fileName, dirProperty, section, key, value, action, component);
        }

        public static MsiRow AddRowToRegistryTable(Msi msi, string registry, int root, string key, string name, string value, string component)
        {
            return NewRow(msi, "Registry", registry, root, key, name, value, component);
        }

        public static MsiRow AddRowToShortcutTable(Msi msi, string shortcut, string directory, string name, string component, string target, string arguments, string description, int hotkey, string icon, int iconIndex, string workingDirectory)
        {
            return NewRow(msi, "Shortcut", shortcut, directory, name, component, target, arguments, description, hotkey, icon, iconIndex, null, workingDirectory);
        }

        /// <summary>
        /// Adds a row of these values through the history when no row has its key.
        /// </summary>
        internal static void AddRowIfNotExist(Msi msi, string tableName, params object[] values)
        {
            if (CreateTableIfNotExist(msi, tableName).Rows.GetByKeys(values[0]) == null)
            {
                Run(msi, new AddRowOperation(NewRow(msi, tableName, values)));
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

        private static MsiRow NewRow(Msi msi, string tableName, params object[] values)
        {
            var row = CreateTableIfNotExist(msi, tableName).NewRow();
            for (int i = 0; i < values.Length; i++)
            {
                row[i] = values[i];
            }

            return row;
        }

        private static void Run(Msi msi, BaseUndoRedo operation)
        {
            msi.UndoRedoHistory.Do(operation);
            operation.Do();
        }
    }
}
