using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Tordadex.MsiEditor.Lookup.ConfigurationXmlStructure;
using Tordadex.MsiEditor.Lookup.LookupMaps.Interfaces;

namespace Tordadex.MsiEditor.Lookup.LookupMaps
{
    /// <summary>
    /// Map items by their key; the indexer gives null for a key the map does not hold.
    /// </summary>
    public class LookupMap<T> : ConcurrentDictionary<string, T> where T : class, IMapItem
    {
        /// <summary>
        /// Because this hides the base indexer, a missing or null key gives null instead of
        /// throwing. Through a ConcurrentDictionary reference the throwing indexer still applies.
        /// </summary>
        public new T this[string key]
        {
            get
            {
                T item;
                return key != null && TryGetValue(key, out item) ? item : null;
            }
        }

        /// <summary>
        /// Puts these items in place of the ones the map holds.
        /// </summary>
        internal void Set(IEnumerable<T> items)
        {
            // Among items with the same id the last one wins.
            var fresh = new Dictionary<string, T>();
            foreach (var item in items)
            {
                fresh[item.MapItemId] = item;
            }

            // Stale keys are removed and the rest are overwritten in place, so readers never see
            // the map emptied. They can, however, see old and new items mixed during Set.
            foreach (var key in Keys.Where(key => !fresh.ContainsKey(key)).ToList())
            {
                T removed;
                TryRemove(key, out removed);
            }

            foreach (var pair in fresh)
            {
                base[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>
    /// The features, and FeatureTree: under the root "Features" the features as Feature_Parent
    /// nests them, under a feature its components (FeatureComponents), under a component a node for
    /// each table with rows of it (the tables that _Validation ties to Component).
    /// </summary>
    public class FeatureMap : LookupMap<FeatureMapItem>
    {
        /// <summary>
        /// Besides these tables, any table that _Validation ties to Component also rebuilds the
        /// feature map and tree.
        /// </summary>
        private static readonly string[] Tables = { "Feature", "FeatureComponents", "Component", "_Validation" };

        private readonly LookupMaps owner;

        internal FeatureMap(LookupMaps owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// The root "Features"; null until the maps are loaded.
        /// </summary>
        public List<FeatureTreeItem> FeatureTree { get; private set; }

        public void UpdateMap()
        {
            // These methods lock Sync themselves so they can be called outside a build. The lock
            // is reentrant, so calling them from Update is fine.
            lock (owner.Sync)
            {
                Set(LookupMaps.Rows(owner.Msi, "Feature").Select(row => new FeatureMapItem(row)));
            }
        }

        /// <summary>
        /// Builds FeatureTree again from the tables; with notify, raises FeatureMapUpdated.
        /// </summary>
        public void UpdateTree(bool notify)
        {
            lock (owner.Sync)
            {
                var msi = owner.Msi;
                var build = new TreeBuild(FeatureTree, StringComparer.Ordinal);
                var root = build.Node<FeatureTreeItem>(null, "Features", () => new FeatureTreeItem(null, "Features", msi));
                var features = LookupMaps.Rows(msi, "Feature");
                var names = new HashSet<string>(features.Select(row => MapItem.Text(row, "Feature")));
                var subFeatures = features.ToLookup(row =>
                    {
                        string parent = MapItem.Text(row, "Feature_Parent");
                        // A feature whose parent is empty, itself, or not in the table goes under
                        // the root (key empty). Features in a parent cycle never reach the root,
                        // so they are left out, which also stops the recursion. For example, A (no
                        // parent), B (parent A) and C (parent X) give root: A, C; A: B.
                        return parent != null && parent != MapItem.Text(row, "Feature") && names.Contains(parent) ? parent : string.Empty;
                    });
                // A feature with no components gets an empty group from the lookup.
                var components = LookupMaps.Rows(msi, "FeatureComponents").ToLookup(row => MapItem.Text(row, "Feature_"), row => MapItem.Text(row, "Component_"));
                var links = new Dictionary<string, SortedDictionary<string, List<MsiRowLink>>>();
                // links maps a component to table names in ordinal order, and each table name to
                // that table's rows that reference the component. For example, File rows f1 and f2
                // with Component_ C1 give links[C1][File] = [f1, f2].
                foreach (var reference in ComponentReferences(msi))
                {
                    foreach (var row in LookupMaps.Rows(msi, reference[0]))
                    {
                        string component = MapItem.Text(row, reference[1]);
                        if (component == null)
                        {
                            continue;
                        }

                        if (!links.ContainsKey(component))
                        {
                            links[component] = new SortedDictionary<string, List<MsiRowLink>>(StringComparer.Ordinal);
                        }

                        if (!links[component].ContainsKey(reference[0]))
                        {
                            links[component][reference[0]] = new List<MsiRowLink>();
                        }

                        links[component][reference[0]].Add(new MsiRowLink(row, "Component", reference[1], false));
                    }
                }

                Action<TreeItemBase, MsiRow> addFeature = null;
                addFeature = (parent, row) =>
                    {
                        string name = MapItem.Text(row, "Feature");
                        var node = build.Node(parent, name, () => new FeatureTreeItem(parent, name, msi));
                        foreach (var subFeature in subFeatures[name])
                        {
                            addFeature(node, subFeature);
                        }

                        // A component listed under several features appears under each of them.
                        foreach (var component in components[name].Where(component => component != null))
                        {
                            var componentNode = build.Node(node, component, () => new ComponentTreeItem(node, component, msi));
                            SortedDictionary<string, List<MsiRowLink>> tables;
                            if (!links.TryGetValue(component, out tables))
                            {
                                continue;
                            }

                            foreach (var table in tables)
                            {
                                build.Node(componentNode, table.Key, () => new ComponentChildTreeItem(componentNode, table.Key, msi)).LinkedRows.AddRange(table.Value);
                            }
                        }
                    };
                foreach (var row in subFeatures[string.Empty])
                {
                    addFeature(root, row);
                }

                FeatureTree = build.Commit<FeatureTreeItem>();
            }

            if (notify)
            {
                owner.OnFeatureMapUpdated();
            }
        }

        /// <summary>
        /// Because _Validation is read on each call, the answer changes whenever _Validation
        /// changes.
        /// </summary>
        internal bool DependsOn(string tableName)
        {
            return Tables.Contains(tableName) || ComponentReferences(owner.Msi).Any(reference => reference[0] == tableName);
        }

        /// <summary>
        /// Table and column of each reference to a component that _Validation names, but
        /// FeatureComponents.
        /// </summary>
        private static IEnumerable<string[]> ComponentReferences(Msi msi)
        {
            // Only columns whose KeyTable list, split at ';', holds Component and whose KeyColumn
            // is "1" count; a null KeyColumn gives "" and does not count. FeatureComponents is
            // left out because the tree nests it itself.
            return LookupMaps.Rows(msi, "_Validation")
                .Where(row => (MapItem.Text(row, "KeyTable") ?? string.Empty).Split(';').Contains("Component") &&
                              Convert.ToString(row["KeyColumn"]) == "1" && MapItem.Text(row, "Table") != "FeatureComponents")
                .Select(row => new[] { MapItem.Text(row, "Table"), MapItem.Text(row, "Column") })
                .ToList();
        }
    }

    public class ComponentMap : LookupMap<ComponentMapItem>
    {
        internal void Update(Msi msi, DirectoryMap directories)
        {
            Set(LookupMaps.Rows(msi, "Component").Select(row => new ComponentMapItem(row, directories)));
        }
    }

    /// <summary>
    /// The folders, with their target and source paths, and DirectoryTree: the folders as
    /// Directory_Parent nests them, each named by its long target name; a standard folder of the
    /// lookup configuration or a root folder stands by its key.
    /// </summary>
    public class DirectoryMap : LookupMap<DirectoryMapItem>
    {
        /// <summary>
        /// The root folders; null until the maps are loaded.
        /// </summary>
        public List<DirectoryTreeItem> DirectoryTree { get; private set; }

        internal void Update(Msi msi, LookupConfig config)
        {
            var items = LookupMaps.Rows(msi, "Directory").Select(row => new DirectoryMapItem(row)).ToList();
            // Two rows with the same key make ToDictionary throw.
            var byId = items.ToDictionary(item => item.MapItemId);
            foreach (var item in items)
            {
                DirectoryMapItem parent;
                string parentId = MapItem.Text(item.CurrentMsiRow, "Directory_Parent");
                // A missing, self or unknown parent leaves the folder as a root.
                if (parentId != null && parentId != item.MapItemId && byId.TryGetValue(parentId, out parent))
                {
                    item.Parent = parent;
                }
            }

            // A folder whose parents lead back to it stands as a root.
            foreach (var item in items)
            {
                // For example, with A→B→C→A the walk from A meets A again and clears A's parent,
                // so A becomes a root with C under it and B under C. This keeps resolve finite.
                var seen = new HashSet<DirectoryMapItem>();
                for (var folder = item; folder.Parent != null; folder = folder.Parent)
                {
                    if (!seen.Add(folder))
                    {
                        folder.Parent = null;
                        break;
                    }
                }
            }

            var standard = new HashSet<string>(config.RootDirectories.Select(folder => folder.DirecotryId));
            var build = new TreeBuild(DirectoryTree, StringComparer.OrdinalIgnoreCase);
            var nodes = new Dictionary<DirectoryMapItem, DirectoryTreeItem>();
            Func<DirectoryMapItem, DirectoryTreeItem> resolve = null;
            resolve = item =>
                {
                    DirectoryTreeItem node;
                    if (nodes.TryGetValue(item, out node))
                    {
                        return node;
                    }

                    var parent = item.Parent;
                    // Parents resolve first, so the paths of the parent are set before the child's
                    // paths are derived from them.
                    var parentNode = parent == null ? null : resolve(parent);
                    // DefaultDir is split at ':' into the target and the source; with no source
                    // part, the source is the target. A missing value counts as ".".
                    var defaultDir = (MapItem.Text(item.CurrentMsiRow, "DefaultDir") ?? ".").Split(':');
                    string target = MapItem.LongName(defaultDir[0]);
                    string source = defaultDir.Length > 1 ? MapItem.LongName(defaultDir[1]) : target;
                    bool isSystem = parent == null || standard.Contains(item.MapItemId);
                    // A folder with target "." that is not standard shares its parent's node and
                    // target paths. Its parent cannot be null here, because isSystem is false.
                    if (!isSystem && target == ".")
                    {
                        node = parentNode;
                        item.CurrentTarget = parent.CurrentTarget;
                        item.FullTargetPath = parent.FullTargetPath;
                    }
                    else
                    {
                        // A root or standard folder is named by its key, and its full target path
                        // is just that key.
                        string name = isSystem ? item.MapItemId : target;
                        node = build.Node(parentNode, name, () => new DirectoryTreeItem(parentNode, name, msi));
                        node.IsSystemFolder |= isSystem;
                        item.CurrentTarget = name;
                        item.FullTargetPath = isSystem ? name : MapItem.Combine(parent.FullTargetPath, name);
                    }

                    // Source paths are relative: a root starts them empty, and a source of "."
                    // keeps the parent's path.
                    item.RelativeSourcePath = parent == null ? string.Empty
                                              : source == "." ? parent.RelativeSourcePath
                                              : MapItem.Combine(parent.RelativeSourcePath, source);
                    item.FullTreePath = node.FullPathInTree;
                    // Several folders can share one node, and IdList holds all of them.
                    node.IdList.Add(item);
                    nodes[item] = node;
                    return node;
                };
            foreach (var item in items)
            {
                resolve(item);
            }

            DirectoryTree = build.Commit<DirectoryTreeItem>();
            Set(items);
        }
    }

    /// <summary>
    /// The registry values, and RegistryTree: the hives, under each the keys of its values.
    /// </summary>
    public class RegistryMap : LookupMap<RegistryMapItem>
    {
        private static readonly RegistryHive[] Hives = { RegistryHive.HKCR, RegistryHive.HKCU, RegistryHive.HKLM, RegistryHive.HKU, RegistryHive.HKMU };

        /// <summary>
        /// The hives; null until the maps are loaded.
        /// </summary>
        public List<RegistryTreeItem> RegistryTree { get; private set; }

        internal void Update(Msi msi)
        {
            var items = LookupMaps.Rows(msi, "Registry").Select(row => new RegistryMapItem(row)).ToList();
            var build = new TreeBuild(RegistryTree, StringComparer.OrdinalIgnoreCase);
            // Hive nodes are keyed by the enum's integer value, which is matched against the Root
            // column. A value whose Root is none of these hives stays in the map but not in the
            // tree.
            var hives = Hives.ToDictionary(hive => (int)hive, hive => build.Node(null, hive.ToString(), () => new RegistryTreeItem(null, hive.ToString(), msi, hive)));
            foreach (var item in items)
            {
                RegistryTreeItem key;
                if (!hives.TryGetValue(Convert.ToInt32(item.CurrentMsiRow["Root"]), out key))
                {
                    continue;
                }

                // Empty parts are dropped, so Software\\App\ gives the nodes Software and App. A
                // value with no Key hangs on its hive.
                foreach (var name in (MapItem.Text(item.CurrentMsiRow, "Key") ?? string.Empty).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parent = key;
                    // The factory captures parent, a fresh variable on each step, not key, which
                    // this step reassigns.
                    key = build.Node(parent, name, () => new RegistryTreeItem(parent, name, msi, parent.RegistryHive));
                }

                key.Items.Add(item);
            }

            RegistryTree = build.Commit<RegistryTreeItem>();
            Set(items);
        }
    }

    public class FileMap : LookupMap<IFileMapItem>, IFileMap
    {
        public LookupMapType MapType
        {
            get { return LookupMapType.FileTable; }
        }

        internal void Update(Msi msi, DirectoryMap directories)
        {
            var components = msi.Tables["Component"];
            Set(LookupMaps.Rows(msi, "File").Select(row =>
                {
                    // A file whose component is missing, or a package without a Component table,
                    // gets a null folder. An unknown folder key also gives null.
                    var component = components == null ? null : components.Rows.GetByKeys(MapItem.Text(row, "Component_"));
                    return new FileMapItem(row, component == null ? null : directories[MapItem.Text(component, "Directory_")]);
                }));
        }
    }

    /// <summary>
    /// The lines of the INI files; the lines of one file (same folder and name) are related.
    /// </summary>
    public class IniFileMap : LookupMap<IFileMapItem>, IFileMap
    {
        public LookupMapType MapType
        {
            get { return LookupMapType.IniFileTable; }
        }

        /// <summary>
        /// The lines of the INI file of the item, the item too; none for an item of another map.
        /// </summary>
        public IEnumerable<IFileMapItem> FindAllRelatedIniFileItems(IMapItem item)
        {
            var line = item as IniFileMapItem;
            // Lines match on folder id and on file name ignoring case. The result is a list taken
            // now, not a live view.
            return line == null ? Enumerable.Empty<IFileMapItem>()
                   : Values.Cast<IniFileMapItem>().Where(other => other.DirectoryId == line.DirectoryId &&
                                                                  string.Equals(other.FileName, line.FileName, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// The icon of an internet shortcut: the file name that ends the IconFile line of its
        /// file, null when it has none.
        /// </summary>
        public string GetUrlShortcutIconId(IniFileMapItem item)
        {
            var iconLine = FindAllRelatedIniFileItems(item).Cast<IniFileMapItem>()
                .FirstOrDefault(line => line.Section == "InternetShortcut" && line.Key == "IconFile" && line.Value != null);
            // Section and key must match case exactly. The result is the text after the last
            // backslash, or the whole value when there is none. For example,
            // [INSTALLDIR]img\site.ico gives site.ico.
            return iconLine == null ? null : iconLine.Value.Substring(iconLine.Value.LastIndexOf('\\') + 1);
        }

        internal void Update(Msi msi, DirectoryMap directories)
        {
            // An unknown DirProperty gives the line a null folder.
            Set(LookupMaps.Rows(msi, "IniFile").Select(row => new IniFileMapItem(row, directories[MapItem.Text(row, "DirProperty")])));
        }
    }
}
