using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Tordadex.MsiEditor.Lookup.LookupMaps.Tree;

namespace Tordadex.MsiEditor.Lookup.LookupMaps
{
    public enum TreeItemType
    {
        Component,
        ComponentChild,
        Feature,
        File
    }

    /// <summary>
    /// The registry roots by their Root values in the Registry table; HKMU (-1) is HKCU for a
    /// per-user install and HKLM for a per-machine one.
    /// </summary>
    public enum RegistryHive
    {
        HKMU = -1,
        HKCR = 0,
        HKCU = 1,
        HKLM = 2,
        HKU = 3
    }

    /// <summary>
    /// A node of the feature, directory or registry tree, with the state the views bind: selection,
    /// expansion and renaming (IsInEdit while the name is edited, IsCancelEdit when that was given
    /// up, EditedName to rename). A map keeps the node of a path when it builds its tree again, so
    /// this state stays; Children is then a new list.
    /// </summary>
    public abstract partial class TreeItemBase : ITreeItem, INotifyPropertyChanged
    {
        private IList<TreeItemBase> children = new List<TreeItemBase>();

        private bool isSelected;

        private bool isExpanded;

        private bool isInEdit;

        private bool isCancelEdit;

        protected TreeItemBase(TreeItemBase parent, string name, Msi msi)
        {
            Parent = parent;
            Name = name;
            Msi = msi;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; private set; }

        public TreeItemBase Parent { get; private set; }

        public IEnumerable<TreeItemBase> Children
        {
            get { return children; }
        }

        /// <summary>
        /// Set for the nodes of the feature tree.
        /// </summary>
        public TreeItemType TreeItemType { get; protected set; }

        public string FullPathInTree
        {
            get { return Parent == null ? Name : Parent.FullPathInTree + "\\" + Name; }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetState(ref isSelected, value, "IsSelected"); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { SetState(ref isExpanded, value, "IsExpanded"); }
        }

        public bool IsInEdit
        {
            get { return isInEdit; }
            set { SetState(ref isInEdit, value, "IsInEdit"); }
        }

        public bool IsCancelEdit
        {
            get { return isCancelEdit; }
            set { SetState(ref isCancelEdit, value, "IsCancelEdit"); }
        }

        ITreeItem ITreeItem.Parent
        {
            get { return Parent; }
        }

        IEnumerable<ITreeItem> ITreeItem.Children
        {
            get { return children; }
        }

        protected Msi Msi { get; private set; }

        /// <summary>
        /// The node of the path (FullPathInTree) in the tree; an empty path gives the first root,
        /// null when there is no such node. With expandParents the nodes above it are expanded.
        /// </summary>
        public static TreeItemBase FindTreeItem(IEnumerable<TreeItemBase> tree, string path, bool expandParents)
        {
            if (tree == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(path))
            {
                return tree.FirstOrDefault();
            }

            var item = Flatten(tree).FirstOrDefault(node => node.FullPathInTree == path);
            for (var parent = item == null || !expandParents ? null : item.Parent; parent != null; parent = parent.Parent)
            {
                parent.IsExpanded = true;
            }

            return item;
        }

        /// <summary>
        /// Selects the node of the path under root, and expands the nodes above it.
        /// </summary>
        public static void SelectTreeItem(TreeItemBase root, string path)
        {
            var item = FindTreeItem(new[] { root }, path, true);
            if (item != null)
            {
                item.IsSelected = true;
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override string ToString()
        {
            return Name;
        }

        internal static IEnumerable<TreeItemBase> Flatten(IEnumerable<TreeItemBase> tree)
        {
            return tree.SelectMany(node => new[] { node }.Concat(Flatten(node.Children)));
        }

        /// <summary>
        /// Called when a build of the tree takes this node: data of the last build is let go.
        /// </summary>
        internal virtual void Reset()
        {
        }

        internal void SetChildren(IList<TreeItemBase> nodes)
        {
            if (!nodes.SequenceEqual(children))
            {
                children = nodes;
                OnPropertyChanged("Children");
            }
        }

        private void SetState(ref bool field, bool value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }
    }

    /// <summary>
    /// A feature; the root of FeatureMap.FeatureTree is a FeatureTreeItem named "Features".
    /// </summary>
    public partial class FeatureTreeItem : TreeItemBase
    {
        public FeatureTreeItem(TreeItemBase parent, string name, Msi msi)
            : base(parent, name, msi)
        {
            TreeItemType = TreeItemType.Feature;
        }
    }

    /// <summary>
    /// A component of the feature above it.
    /// </summary>
    public partial class ComponentTreeItem : TreeItemBase
    {
        public ComponentTreeItem(TreeItemBase parent, string name, Msi msi)
            : base(parent, name, msi)
        {
            TreeItemType = TreeItemType.Component;
        }
    }

    /// <summary>
    /// A table with rows of the component above it, named by the table; LinkedRows are those rows,
    /// Target the column that holds the component.
    /// </summary>
    public partial class ComponentChildTreeItem : TreeItemBase
    {
        public ComponentChildTreeItem(TreeItemBase parent, string name, Msi msi)
            : base(parent, name, msi)
        {
            TreeItemType = TreeItemType.ComponentChild;
        }

        public List<MsiRowLink> LinkedRows { get; private set; }

        internal override void Reset()
        {
            LinkedRows = new List<MsiRowLink>();
        }
    }

    /// <summary>
    /// A folder of the directory tree. IdList holds the Directory rows that resolve to it (a "."
    /// DefaultDir resolves to the parent's folder, two rows may name the same folder); DirectoryId is
    /// the first of them.
    /// </summary>
    public partial class DirectoryTreeItem : TreeItemBase
    {
        public DirectoryTreeItem(TreeItemBase parent, string name, Msi msi)
            : base(parent, name, msi)
        {
        }

        public List<DirectoryMapItem> IdList { get; private set; }

        public string DirectoryId
        {
            get { return IdList.Count == 0 ? null : IdList[0].MapItemId; }
        }

        /// <summary>
        /// A standard or root folder: its name is its key and fixed.
        /// </summary>
        public bool IsSystemFolder { get; internal set; }

        internal override void Reset()
        {
            IdList = new List<DirectoryMapItem>();
            IsSystemFolder = false;
        }
    }

    /// <summary>
    /// A registry key; the roots (Depth 0) are the hives.
    /// </summary>
    public partial class RegistryTreeItem : TreeItemBase
    {
        public RegistryTreeItem(TreeItemBase parent, string name, Msi msi, RegistryHive hive)
            : base(parent, name, msi)
        {
            RegistryHive = hive;
        }

        public RegistryHive RegistryHive { get; private set; }

        public int Depth
        {
            get { return Parent == null ? 0 : ((RegistryTreeItem)Parent).Depth + 1; }
        }

        /// <summary>
        /// The values written in this key itself.
        /// </summary>
        internal List<RegistryMapItem> Items { get; private set; }

        /// <summary>
        /// The values of this key and of the keys below it.
        /// </summary>
        public IEnumerable<RegistryMapItem> FindMapItemsInSubKeys()
        {
            return Flatten(new[] { this }).Cast<RegistryTreeItem>().SelectMany(key => key.Items).ToList();
        }

        internal override void Reset()
        {
            Items = new List<RegistryMapItem>();
        }
    }

    /// <summary>
    /// One build of a tree: Node gives the node of a path, the one of the last build when there is
    /// one, and Commit gives the nodes their new children.
    /// </summary>
    internal class TreeBuild
    {
        private readonly Dictionary<string, TreeItemBase> old;

        private readonly Dictionary<string, TreeItemBase> built;

        private readonly Dictionary<TreeItemBase, List<TreeItemBase>> children = new Dictionary<TreeItemBase, List<TreeItemBase>>();

        public TreeBuild(IEnumerable<TreeItemBase> tree, StringComparer comparer)
        {
            old = new Dictionary<string, TreeItemBase>(comparer);
            built = new Dictionary<string, TreeItemBase>(comparer);
            foreach (var node in TreeItemBase.Flatten(tree ?? Enumerable.Empty<TreeItemBase>()))
            {
                old[Key(node.GetType(), node.FullPathInTree)] = node;
            }

            Roots = new List<TreeItemBase>();
        }

        public List<TreeItemBase> Roots { get; private set; }

        public T Node<T>(TreeItemBase parent, string name, Func<T> create) where T : TreeItemBase
        {
            string key = Key(typeof(T), parent == null ? name : parent.FullPathInTree + "\\" + name);
            TreeItemBase node;
            if (built.TryGetValue(key, out node))
            {
                return (T)node;
            }

            if (!old.TryGetValue(key, out node))
            {
                node = create();
            }

            node.Reset();
            built[key] = node;
            children[node] = new List<TreeItemBase>();
            if (parent == null)
            {
                Roots.Add(node);
            }
            else
            {
                children[parent].Add(node);
            }

            return (T)node;
        }

        public List<T> Commit<T>() where T : TreeItemBase
        {
            foreach (var pair in children)
            {
                pair.Key.SetChildren(pair.Value);
            }

            return Roots.Cast<T>().ToList();
        }

        private static string Key(Type type, string path)
        {
            return type.Name + ":" + path;
        }
    }
}
