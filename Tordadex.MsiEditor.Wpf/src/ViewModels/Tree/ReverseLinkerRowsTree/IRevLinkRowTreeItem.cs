using System.Collections.ObjectModel;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Tree.ReverseLinkerRowsTree
{
    /// <summary>
    /// Parent and Children are both settable on their own, so a node added to Children needs its
    /// Parent set too, or HasParent and the tree disagree.
    /// </summary>
    public interface IRevLinkRowTreeItem
    {
        /// <summary>
        /// Gets/sets collection of children tree nodes.
        /// </summary>
        ObservableCollection<IRevLinkRowTreeItem> Children { get; set; }

        /// <summary>
        /// Gets whether this tree node has parent.
        /// </summary>
        bool HasParent { get; }

        /// <summary>
        /// Gets the tree node header to display in UI ie table name.
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Gets/sets whether the tree node is checked (selected).
        /// </summary>
        bool IsChecked { get; set; }

        /// <summary>
        /// Gets/sets whether the tree node is expanded.
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// Gets/sets tree node parent.
        /// </summary>
        IRevLinkRowTreeItem Parent { get; set; }

        /// <summary>
        /// Gets the MsiRowLink
        /// </summary>
        MsiRowLink RowLink { get; }

        string ToolTipText { get; }
    }
}
