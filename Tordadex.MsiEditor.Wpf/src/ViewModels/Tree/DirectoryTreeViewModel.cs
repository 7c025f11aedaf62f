using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.ViewModels.Trees;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Tree
{
    /// <summary>
    /// The folders of the Files tab: the directory map's tree, made again on the UI thread after
    /// each change of the maps; HasFiles marks the folders with files in or below them.
    /// </summary>
    public class DirectoryTreeViewModel : ViewModelBase
    {
        private readonly Msi msi;

        public DirectoryTreeViewModel(Msi msi)
        {
            this.msi = msi;
            DirectoryTree = new ObservableCollection<IUITreeItem>();
            // LookupsUpdated can come from any thread, but DirectoryTree is bound to the view, so
            // the tree is rebuilt on the UI thread.
            msi.LookupMaps.LookupsUpdated += (sender, e) => DispatcherHelper.CheckBeginInvokeOnUI(UpdateTree);
            UpdateTree();
        }

        public ObservableCollection<IUITreeItem> DirectoryTree { get; private set; }

        private void UpdateTree()
        {
            var maps = msi.LookupMaps;
            var roots = maps.DirectoryMap.DirectoryTree;
            // With no tree in the map, the collection keeps the items it already has.
            if (roots == null)
            {
                return;
            }

            UITreeItemBase.Update(DirectoryTree, roots, root => new UIDirectoryTreeItem(null, (Lookup.LookupMaps.DirectoryTreeItem)root));
            var withFiles = new HashSet<string>();
            foreach (var file in maps.FileMap.Values.Concat(maps.IniFileMap.Values).Where(file => file.DirectoryMapItem != null))
            {
                // Marks the file's folder and every folder above it by cutting the path at its
                // last backslash, so "A\B\C" marks "A\B\C", "A\B" and "A". The walk stops once Add
                // finds a path already marked, because its parents are marked too.
                for (string path = file.DirectoryMapItem.FullTreePath; path != null && withFiles.Add(path); path = path.Contains("\\") ? path.Substring(0, path.LastIndexOf('\\')) : null)
                {
                }
            }

            // Visits every item at every depth with a stack instead of recursion.
            var items = new Stack<IUITreeItem>(DirectoryTree);
            while (items.Count > 0)
            {
                var item = (UIDirectoryTreeItem)items.Pop();
                item.HasFiles = withFiles.Contains(item.FullPathInTree);
                item.Children.ToList().ForEach(items.Push);
            }
        }
    }
}
