using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.ViewModels.Tree.ReverseLinkerRowsTree;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// The rows that refer to rows being deleted, or to a key being changed, for the user to
    /// choose which go with them (LinkedRowsSelectionWindow). Delete: the rows and every row that
    /// refers to them, down the references; Update: the rows that refer to the changed row.
    /// </summary>
    public class LinkedRowsSelectionViewModel : ViewModelBase, IDisposable
    {
        private Command okCommand;

        public LinkedRowsSelectionViewModel(SelectionMode selectionMode)
        {
            SelectionMode = selectionMode;
            CurrentRevlinkRowsTree = new RevLinkRowsTree(selectionMode);
        }

        public SelectionMode SelectionMode { get; private set; }

        public RevLinkRowsTree CurrentRevlinkRowsTree { get; private set; }

        /// <summary>
        /// Closes the window given as parameter with DialogResult true.
        /// </summary>
        public Command OkCommand
        {
            get
            {
                return okCommand ?? (okCommand = new Command(param =>
                    {
                        var window = param as Window;
                        if (window != null)
                        {
                            window.DialogResult = true;
                        }
                    }));
            }
        }

        /// <summary>
        /// The checked rows: for Delete the rows asked and the linked ones, for Update the linked
        /// ones only.
        /// </summary>
        public IEnumerable<MsiRowLink> GetSelectedRows()
        {
            return CurrentRevlinkRowsTree.Items.SelectMany(item => SelectionMode == SelectionMode.Update ? item.Children : new ObservableCollection<IRevLinkRowTreeItem> { item })
                                         .SelectMany(Flatten).Where(item => item.IsChecked).Select(item => item.RowLink).ToList();
        }

        public void Dispose()
        {
            CurrentRevlinkRowsTree.Items.Clear();
        }

        private static IEnumerable<IRevLinkRowTreeItem> Flatten(IRevLinkRowTreeItem item)
        {
            return new[] { item }.Concat(item.Children.SelectMany(Flatten));
        }
    }

    /// <summary>
    /// The tree of rows and the rows that refer to them (MsiRow.GetReverseLinkedRows).
    /// </summary>
    public class RevLinkRowsTree
    {
        private readonly SelectionMode selectionMode;

        public RevLinkRowsTree(SelectionMode selectionMode)
        {
            this.selectionMode = selectionMode;
            Items = new ObservableCollection<IRevLinkRowTreeItem>();
        }

        public ObservableCollection<IRevLinkRowTreeItem> Items { get; private set; }

        /// <summary>
        /// Builds the tree of the rows, every node checked; then calls onSuccess, or onError with
        /// what went wrong.
        /// </summary>
        public void BuildTree(IEnumerable<MsiRow> rows, Action onSuccess, Action<Exception> onError)
        {
            try
            {
                Items.Clear();
                var visited = new HashSet<MsiRow>();
                foreach (var row in rows)
                {
                    visited.Add(row);
                    var root = new RevLinkRowTreeItem(new MsiRowLink(row, null, null, false), null) { IsExpanded = true };
                    AddChildren(root, visited, selectionMode == SelectionMode.Delete);
                    Items.Add(root);
                }

                onSuccess();
            }
            catch (Exception e)
            {
                onError(e);
            }
        }

        private static void AddChildren(RevLinkRowTreeItem parent, HashSet<MsiRow> visited, bool deep)
        {
            foreach (var link in parent.RowLink.Row.GetReverseLinkedRows().Where(link => visited.Add(link.Row)))
            {
                var child = new RevLinkRowTreeItem(link, parent);
                parent.Children.Add(child);
                if (deep)
                {
                    AddChildren(child, visited, true);
                }
            }
        }
    }

    /// <summary>
    /// A row of the tree; checking or unchecking it does the same to the rows below it.
    /// </summary>
    public class RevLinkRowTreeItem : ViewModelBase, IRevLinkRowTreeItem
    {
        private bool isChecked = true;

        private bool isExpanded;

        public RevLinkRowTreeItem(MsiRowLink rowLink, IRevLinkRowTreeItem parent)
        {
            RowLink = rowLink;
            Parent = parent;
            Children = new ObservableCollection<IRevLinkRowTreeItem>();
        }

        public ObservableCollection<IRevLinkRowTreeItem> Children { get; set; }

        public bool HasParent
        {
            get { return Parent != null; }
        }

        /// <summary>
        /// "Table: keys", e.g. "FeatureComponents: Main.Core".
        /// </summary>
        public string Header
        {
            get { return string.Format("{0}: {1}", RowLink.TableName, RowLink.Row.GetDictionaryKey()); }
        }

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }

            set
            {
                isChecked = value;
                foreach (var child in Children)
                {
                    child.IsChecked = value;
                }

                OnPropertyChanged("IsChecked");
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

        public IRevLinkRowTreeItem Parent { get; set; }

        public MsiRowLink RowLink { get; private set; }

        /// <summary>
        /// How the row refers to its parent, e.g. "FeatureComponents.Component_ => Component.Component".
        /// </summary>
        public string ToolTipText
        {
            get { return RowLink.Target == null ? Header : string.Format("{0}.{1} => {2}.{3}", RowLink.TableName, RowLink.Target, Parent.RowLink.TableName, RowLink.Source); }
        }
    }
}
