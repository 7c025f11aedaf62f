/*
 * Describes a displayed tree node that wraps an ITreeItem, with a read-only name, type, parent and
 * children, settable selection and expansion flags, and UpdateTreeItem to hand it a new ITreeItem.
 */
using System;
using System.Collections.ObjectModel;
using Tordadex.MsiEditor.Lookup.LookupMaps.Tree;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Trees
{
    public interface IUITreeItem
    {
        
        string Name { get; }
        Type TreeItemType { get; }
        IUITreeItem Parent { get; }
        ITreeItem CurrentItem { get; }

        ObservableCollection<IUITreeItem> Children { get; }
        bool IsSelected { get; set; }
        bool IsExpanded { get; set; }

        void UpdateTreeItem(ITreeItem treeItem);
    }
}
