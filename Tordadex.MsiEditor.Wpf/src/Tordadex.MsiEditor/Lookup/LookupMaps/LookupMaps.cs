using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tordadex.MsiEditor.Lookup.LookupMaps.Interfaces;

namespace Tordadex.MsiEditor.Lookup.LookupMaps
{
    public class UpdateEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Maps and trees of the tables of a package (Msi.LookupMaps), kept up to date: a change of a
    /// table builds the maps that read it again at once, then raises DirectoryMapUpdated or
    /// FeatureMapUpdated for those, and LookupsUpdated. The first load runs after the work of the
    /// creating thread (in the background) when that thread has a synchronization context (a
    /// window's), at once otherwise; it ends with IsLoaded and Msi.OnCompletelyLoaded.
    /// </summary>
    public class LookupMaps
    {
        /// <summary>
        /// These are the tables each map reads; a change of any of them builds that map again.
        /// </summary>
        private static readonly string[] ComponentTables = { "Component", "Directory" };

        private static readonly string[] FileTables = { "File", "Component", "Directory" };

        private static readonly string[] IniFileTables = { "IniFile", "Directory" };

        /// <summary>
        /// FeatureMap gets this object so it can share Msi and the Sync lock.
        /// </summary>
        internal LookupMaps(Msi msi)
        {
            Msi = msi;
            Sync = new object();
            FeatureMap = new FeatureMap(this);
            ComponentMap = new ComponentMap();
            DirectoryMap = new DirectoryMap();
            RegistryMap = new RegistryMap();
            FileMap = new FileMap();
            IniFileMap = new IniFileMap();
            IconMap = new LookupMap<IconMapItem>();
            ShortCutItemList = new LookupMap<ShortcutMapItem>();
            OdbcDataSourceMap = new LookupMap<MapItem>();
        }

        /// <summary>
        /// Raised after any map was built again.
        /// </summary>
        public event EventHandler<UpdateEventArgs> LookupsUpdated;

        public event EventHandler<UpdateEventArgs> FeatureMapUpdated;

        public event EventHandler<UpdateEventArgs> DirectoryMapUpdated;

        public bool IsLoaded { get; private set; }

        public FeatureMap FeatureMap { get; private set; }

        public ComponentMap ComponentMap { get; private set; }

        public DirectoryMap DirectoryMap { get; private set; }

        public RegistryMap RegistryMap { get; private set; }

        public FileMap FileMap { get; private set; }

        public IniFileMap IniFileMap { get; private set; }

        public LookupMap<IconMapItem> IconMap { get; private set; }

        public LookupMap<ShortcutMapItem> ShortCutItemList { get; private set; }

        public LookupMap<MapItem> OdbcDataSourceMap { get; private set; }

        internal Msi Msi { get; private set; }

        internal object Sync { get; private set; }

        /// <summary>
        /// The map of the File or the IniFile table; null for another table.
        /// </summary>
        public IFileMap GetFileMap(string tableName)
        {
            return tableName == "File" ? FileMap : tableName == "IniFile" ? (IFileMap)IniFileMap : null;
        }

        /// <summary>
        /// The rows of a table, none when the package has no such table.
        /// </summary>
        internal static List<MsiRow> Rows(Msi msi, string tableName)
        {
            var table = msi.Tables[tableName];
            return table == null ? new List<MsiRow>() : table.Rows.ToList();
        }

        internal void BeginLoad()
        {
            // Subscribing before the first load means no change made after it starts is missed.
            Msi.MsiChanged += OnMsiChanged;
            var context = SynchronizationContext.Current;
            if (context == null)
            {
                Update(null);
            }
            else
            {
                // Post waits until the current work of the creating thread ends, and the build
                // then runs on a pool thread. Handlers of the events are therefore called off that
                // thread.
                context.Post(state => Task.Factory.StartNew(() => Update(null)), null);
            }
        }

        internal void OnFeatureMapUpdated()
        {
            Raise(FeatureMapUpdated);
        }

        private void OnMsiChanged(MsiTable table, MsiRow row, MsiColumn column, MsiChangeType changeType)
        {
            // Clear and InternalData changes build nothing.
            if (changeType == MsiChangeType.Clear || changeType == MsiChangeType.InternalData)
            {
                return;
            }

            // A change without a table, a reload, a newly opened database or a change of the file
            // on disk rebuilds every map.
            bool all = table == null || changeType == MsiChangeType.Reload || changeType == MsiChangeType.DatabaseOpened ||
                       changeType == MsiChangeType.DirectFileChange;
            Update(all ? null : table.TableName);
        }

        /// <summary>
        /// Builds the maps that read the table again, all of them for null.
        /// </summary>
        private void Update(string tableName)
        {
            // A null tableName counts as reading every table.
            Func<string[], bool> reads = tables => tableName == null || tables.Contains(tableName);
            bool directories, features, others;
            lock (Sync)
            {
                if (tableName == null)
                {
                    IsLoaded = false;
                }

                var msi = Msi;
                // Directory is built first, because the component, file and INI maps look their
                // folders up in DirectoryMap.
                if (directories = reads(new[] { "Directory" }))
                {
                    DirectoryMap.Update(msi, msi.LookupConfig);
                }

                // others only decides whether LookupsUpdated is raised. Property is not part of
                // it.
                others = reads(ComponentTables) | reads(FileTables) | reads(IniFileTables) |
                         reads(new[] { "Registry", "Icon", "Shortcut", "ODBCDataSource" });
                if (reads(ComponentTables))
                {
                    ComponentMap.Update(msi, DirectoryMap);
                }

                if (reads(FileTables))
                {
                    FileMap.Update(msi, DirectoryMap);
                }

                if (reads(IniFileTables))
                {
                    IniFileMap.Update(msi, DirectoryMap);
                }

                if (reads(new[] { "Registry" }))
                {
                    RegistryMap.Update(msi);
                }

                if (reads(new[] { "Icon" }))
                {
                    IconMap.Set(Rows(msi, "Icon").Select(row => new IconMapItem(row, msi)));
                }

                if (reads(new[] { "Shortcut" }))
                {
                    ShortCutItemList.Set(Rows(msi, "Shortcut").Select(row => new ShortcutMapItem(row)));
                }

                if (reads(new[] { "ODBCDataSource" }))
                {
                    OdbcDataSourceMap.Set(Rows(msi, "ODBCDataSource").Select(row => new MapItem(row)));
                }

                // DependsOn follows _Validation, so a change of any table tied to Component also
                // rebuilds the feature tree. UpdateTree(false) raises nothing here; the event
                // comes after the lock.
                if (features = tableName == null || FeatureMap.DependsOn(tableName))
                {
                    FeatureMap.UpdateMap();
                    FeatureMap.UpdateTree(false);
                }

                // Only a full build sets IsLoaded. A partial build leaves it as it was, false
                // before the first load.
                IsLoaded |= tableName == null;
            }

            // Events are raised after the lock is released, so a handler that waits on another
            // thread taking Sync cannot deadlock with the build.
            if (directories)
            {
                Raise(DirectoryMapUpdated);
            }

            if (features)
            {
                Raise(FeatureMapUpdated);
            }

            if (directories || features || others)
            {
                Raise(LookupsUpdated);
            }

            // No map here reads Property, so a Property change only notifies Msi. A full build
            // notifies it too.
            if (reads(new[] { "Property" }))
            {
                Msi.OnPropertyMapsUpdated();
            }

            // Only a full build reports the load to Msi.
            if (tableName == null)
            {
                Msi.OnLookupsLoaded();
            }
        }

        private void Raise(EventHandler<UpdateEventArgs> handler)
        {
            if (handler != null)
            {
                handler(this, new UpdateEventArgs());
            }
        }
    }
}
