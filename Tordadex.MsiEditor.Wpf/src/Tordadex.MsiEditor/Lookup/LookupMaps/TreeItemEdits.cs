using System.Collections.Generic;
using System.Linq;
using Tordadex.MsiEditor.Helpers;
using Tordadex.MsiEditor.UndoRedo;

namespace Tordadex.MsiEditor.Lookup.LookupMaps
{
    /// <summary>
    /// Renaming and removing the rows of a node, each as one operation of the history.
    /// </summary>
    public abstract partial class TreeItemBase
    {
        /// <summary>
        /// The name an edit ends with: another name than Name renames the node's rows.
        /// </summary>
        public string EditedName
        {
            get
            {
                return Name;
            }

            set
            {
                if (!string.IsNullOrEmpty(value) && value != Name)
                {
                    Run(Rename(value), string.Format("Rename '{0}' to '{1}'", Name, value));
                }
            }
        }

        /// <summary>
        /// Removes the rows of the node and, on and on, the rows that refer to a removed row
        /// through a column they need (_Validation): e.g. for a component its FeatureComponents,
        /// File and Registry rows, for a folder its subfolders and their components.
        /// </summary>
        public void DeleteLinkedMapItems()
        {
            var rows = new List<MsiRow>();
            foreach (var row in OwnRows())
            {
                Collect(row, rows);
            }

            Run(rows.Select(row => (BaseUndoRedo)new RemoveRowOperation(row)), string.Format("Remove '{0}'", Name));
        }

        /// <summary>
        /// The rows the node stands for.
        /// </summary>
        protected abstract IEnumerable<MsiRow> OwnRows();

        protected virtual IEnumerable<BaseUndoRedo> Rename(string newName)
        {
            return Enumerable.Empty<BaseUndoRedo>();
        }

        /// <summary>
        /// A new key for the row, written into the rows that refer to it too.
        /// </summary>
        protected static IEnumerable<BaseUndoRedo> RenameKey(MsiRow row, string newKey)
        {
            var key = row.Table.KeyColumns[0];
            var operations = new List<BaseUndoRedo> { new EditCellOperation(row, key, row[key.IndexOf], newKey) };
            operations.AddRange(row.GetReverseLinkedRows(false).Select(link => new EditCellOperation(link.Row, link.Row.Table.Columns[link.Target], link.Row[link.Target], newKey)));
            return operations;
        }

        protected IEnumerable<MsiRow> Row(string tableName, string key)
        {
            var table = Msi.Tables[tableName];
            var row = table == null ? null : table.Rows.GetByKeys(key);
            return row == null ? Enumerable.Empty<MsiRow>() : new[] { row };
        }

        private static void Collect(MsiRow row, List<MsiRow> rows)
        {
            if (rows.Contains(row))
            {
                return;
            }

            rows.Add(row);
            foreach (var link in row.GetReverseLinkedRows(false).Where(link => link.Row.Table == row.Table || link.Row.Table.Columns[link.Target].ColumnInfo.IsRequired))
            {
                Collect(link.Row, rows);
            }
        }

        private void Run(IEnumerable<BaseUndoRedo> operations, string name)
        {
            var list = operations.ToList();
            if (list.Count == 0)
            {
                return;
            }

            var group = new GroupOperation(list, Msi, name, list[0].TableName);
            Msi.UndoRedoHistory.Do(group);
            group.Do();
        }
    }

    public partial class FeatureTreeItem
    {
        protected override IEnumerable<MsiRow> OwnRows()
        {
            return Parent == null ? Enumerable.Empty<MsiRow>() : Row("Feature", Name);
        }

        protected override IEnumerable<BaseUndoRedo> Rename(string newName)
        {
            return OwnRows().SelectMany(row => RenameKey(row, newName));
        }
    }

    public partial class ComponentTreeItem
    {
        protected override IEnumerable<MsiRow> OwnRows()
        {
            return Row("Component", Name);
        }

        protected override IEnumerable<BaseUndoRedo> Rename(string newName)
        {
            return OwnRows().SelectMany(row => RenameKey(row, newName));
        }
    }

    public partial class ComponentChildTreeItem
    {
        protected override IEnumerable<MsiRow> OwnRows()
        {
            return LinkedRows.Select(link => link.Row);
        }
    }

    public partial class DirectoryTreeItem
    {
        protected override IEnumerable<MsiRow> OwnRows()
        {
            return IdList.Select(item => item.CurrentMsiRow);
        }

        /// <summary>
        /// A new long target name in the DefaultDir of the folder's rows (not of a standard folder,
        /// nor of a "." row); the source part stays.
        /// </summary>
        protected override IEnumerable<BaseUndoRedo> Rename(string newName)
        {
            if (IsSystemFolder)
            {
                return Enumerable.Empty<BaseUndoRedo>();
            }

            return IdList.Select(item => item.CurrentMsiRow).Where(row => row["DefaultDir"].ToString().Split(':')[0] != ".").Select(row =>
                {
                    string defaultDir = row["DefaultDir"].ToString();
                    int colon = defaultDir.IndexOf(':');
                    string renamed = Helper.GetComplexFileName(newName, null) + (colon < 0 ? string.Empty : defaultDir.Substring(colon));
                    return new EditCellOperation(row, row.Table.Columns["DefaultDir"], defaultDir, renamed);
                }).ToList();
        }
    }

    public partial class RegistryTreeItem
    {
        protected override IEnumerable<MsiRow> OwnRows()
        {
            return FindMapItemsInSubKeys().Select(item => item.CurrentMsiRow);
        }

        /// <summary>
        /// The key of every value in or below this key takes the new name in place of this key's.
        /// </summary>
        protected override IEnumerable<BaseUndoRedo> Rename(string newName)
        {
            if (Depth == 0)
            {
                return Enumerable.Empty<BaseUndoRedo>();
            }

            return OwnRows().Select(row =>
                {
                    var names = row["Key"].ToString().Split(new[] { '\\' }, System.StringSplitOptions.RemoveEmptyEntries);
                    names[Depth - 1] = newName;
                    return new EditCellOperation(row, row.Table.Columns["Key"], row["Key"], string.Join("\\", names));
                }).ToList();
        }
    }
}
