using System.Collections.Generic;

namespace Tordadex.MsiEditor.Lookup.LookupMaps.Tree
{
    /// <summary>
    /// A node of a tree of the lookup maps, as the views' own tree items wrap it.
    /// </summary>
    public interface ITreeItem
    {
        string Name { get; }

        ITreeItem Parent { get; }

        IEnumerable<ITreeItem> Children { get; }

        /// <summary>
        /// The names from the root to this node joined by "\".
        /// </summary>
        string FullPathInTree { get; }
    }
}
