using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tordadex.MsiEditor.Lookup.LookupMaps.Tree;
using Tordadex.MsiEditor.Wpf.ViewModels.Trees;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Tree
{
    /// <summary>
    /// A node of a tree view: it shows a node of a lookup tree (CurrentItem) and keeps its own
    /// selection and expansion. UpdateTreeItem takes the node of a new build of the tree and
    /// brings the children in line with its children, keeping the items of names that stay.
    /// </summary>
    public abstract class UITreeItemBase : ViewModelBase, IUITreeItem
    {
        private bool isSelected;

        private bool isExpanded;

        protected UITreeItemBase(IUITreeItem parent)
        {
            Parent = parent;
            Children = new ObservableCollection<IUITreeItem>();
        }

        public string Name
        {
            get { return CurrentItem.Name; }
        }

        public Type TreeItemType
        {
            get { return CurrentItem.GetType(); }
        }

        public IUITreeItem Parent { get; private set; }

        public ITreeItem CurrentItem { get; private set; }

        public ObservableCollection<IUITreeItem> Children { get; private set; }

        public string FullPathInTree
        {
            get { return CurrentItem.FullPathInTree; }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }

            set
            {
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// The item of the path of names (compared without case) in the tree; null when there is
        /// none. With expand the items above it are expanded.
        /// </summary>
        public static IUITreeItem FindTreeItem(IEnumerable<IUITreeItem> tree, List<string> path, bool expand)
        {
            IUITreeItem item = null;
            foreach (var name in path)
            {
                item = tree == null ? null : tree.FirstOrDefault(node => string.Equals(node.Name, name, StringComparison.OrdinalIgnoreCase));
                if (item == null)
                {
                    return null;
                }

                if (expand && name != path.Last())
                {
                    item.IsExpanded = true;
                }

                tree = item.Children;
            }

            return item;
        }

        public void UpdateTreeItem(ITreeItem treeItem)
        {
            CurrentItem = treeItem;
            Update(Children, treeItem.Children, CreateChild);
            OnPropertyChanged("Name");
        }

        /// <summary>
        /// Makes the items show the nodes, in their order: an item of a node's name takes the node,
        /// a new item (create) stands for a new name, items of names gone are removed.
        /// </summary>
        internal static void Update(ObservableCollection<IUITreeItem> items, IEnumerable<ITreeItem> nodes, Func<ITreeItem, IUITreeItem> create)
        {
            var list = nodes.ToList();
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (list.All(node => node.Name != items[i].Name))
                {
                    items.RemoveAt(i);
                }
            }

            for (int i = 0; i < list.Count; i++)
            {
                var item = items.FirstOrDefault(existing => existing.Name == list[i].Name);
                if (item == null)
                {
                    items.Insert(i, create(list[i]));
                }
                else
                {
                    item.UpdateTreeItem(list[i]);
                    if (items.IndexOf(item) != i)
                    {
                        items.Move(items.IndexOf(item), i);
                    }
                }
            }
        }

        protected abstract IUITreeItem CreateChild(ITreeItem treeItem);
    }
}
