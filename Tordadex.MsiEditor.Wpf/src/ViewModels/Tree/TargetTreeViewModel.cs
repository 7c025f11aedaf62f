using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Lookup.LookupMaps.Interfaces;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Tree
{
    /// <summary>
    /// A folder or file a shortcut can point at: a node of the directory tree with its files.
    /// GetMapItem gives its Directory or File row.
    /// </summary>
    public class UITargetTreeItem : ViewModelBase
    {
        private readonly MsiRow row;

        private bool isSelected;

        private bool isExpanded;

        public UITargetTreeItem(string name, TargetTreeItemType targetTreeItemType, MsiRow row)
        {
            Name = name;
            TargetTreeItemType = targetTreeItemType;
            this.row = row;
            Children = new ObservableCollection<UITargetTreeItem>();
        }

        public string Name { get; private set; }

        public TargetTreeItemType TargetTreeItemType { get; internal set; }

        public ObservableCollection<UITargetTreeItem> Children { get; private set; }

        /// <summary>
        /// A folder with no file in it or below it.
        /// </summary>
        public bool IsEmpty
        {
            get { return TargetTreeItemType == TargetTreeItemType.EmptySystemDirectory || TargetTreeItemType == TargetTreeItemType.EmptyStandardDirectory; }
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

        public MsiRow GetMapItem()
        {
            return row;
        }
    }

    /// <summary>
    /// The folders of the package as the directory tree nests them, each with its files: standard
    /// and root folders are system folders, and a folder with no file in it or below it is empty.
    /// </summary>
    public class TargetTreeViewModel
    {
        public TargetTreeViewModel(Msi msi)
        {
            var files = msi.LookupMaps.FileMap.Values.Where(file => file.DirectoryMapItem != null).ToLookup(file => file.DirectoryMapItem.MapItemId);
            TargetTree = new ObservableCollection<UITargetTreeItem>((msi.LookupMaps.DirectoryMap.DirectoryTree ?? new List<DirectoryTreeItem>()).Select(folder => Build(folder, files)));
        }

        public ObservableCollection<UITargetTreeItem> TargetTree { get; private set; }

        private static UITargetTreeItem Build(DirectoryTreeItem folder, ILookup<string, IFileMapItem> files)
        {
            var item = new UITargetTreeItem(folder.Name, TargetTreeItemType.StandardDirectory, folder.IdList.Count == 0 ? null : folder.IdList[0].CurrentMsiRow);
            foreach (var child in folder.Children.Cast<DirectoryTreeItem>())
            {
                item.Children.Add(Build(child, files));
            }

            foreach (var file in folder.IdList.SelectMany(id => files[id.MapItemId]).OrderBy(file => file.FileName))
            {
                item.Children.Add(new UITargetTreeItem(file.FileName, TargetTreeItemType.File, file.CurrentMsiRow));
            }

            bool isEmpty = item.Children.All(child => child.IsEmpty);
            item.TargetTreeItemType = folder.IsSystemFolder ? (isEmpty ? TargetTreeItemType.EmptySystemDirectory : TargetTreeItemType.SystemDirectory)
                                                            : (isEmpty ? TargetTreeItemType.EmptyStandardDirectory : TargetTreeItemType.StandardDirectory);
            return item;
        }
    }
}
