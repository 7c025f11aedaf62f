using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Tordadex.MsiEditor.Helpers;
using Tordadex.MsiEditor.ImportRegistryFile;

namespace Tordadex.MsiEditor.UndoRedo
{
    /// <summary>
    /// Writes the items of .reg files to the Registry table as one entry of the history. Each
    /// item goes to its Component: the DefaultComponent when one is given, else the component
    /// of Registry rows of its root and key (UpdateComponentFields), else a new component for
    /// its key (AddNewComponents), which Do adds with the item's row as key path and links to
    /// the selected feature (a new feature row is added too). Do stops and undoes what it did
    /// when isCanceled is set, or when a row fails.
    /// </summary>
    public class ImportRegFileOperation : BaseUndoRedo
    {
        public volatile bool isCanceled;

        private readonly Msi msi;

        private readonly List<BaseUndoRedo> operations = new List<BaseUndoRedo>();

        private int done;

        public ImportRegFileOperation(Msi msi)
            : base(OperationType.AddRows, "Registry")
        {
            this.msi = msi;
            Description = "Import registry files";
        }

        public IList<RegItem> RegItems { get; set; }

        public string DefaultComponent { get; set; }

        public string SelectedNewFeatureName { get; set; }

        /// <summary>
        /// A feature row made for the import and not yet added; Do adds it when it is the
        /// selected feature.
        /// </summary>
        public MsiRow SelectedNewFeatureRow { get; set; }

        /// <summary>
        /// When set, the tables are asked to show their rows again on its thread.
        /// </summary>
        public Dispatcher Dispatcher { get; set; }

        internal override IEnumerable<string> TableNames
        {
            get { return operations.SelectMany(operation => operation.TableNames).Distinct(); }
        }

        /// <summary>
        /// Gives every item the default component, or, when none is given, the component of the
        /// Registry rows of its root and key, if there are any.
        /// </summary>
        public void UpdateComponentFields()
        {
            var registry = msi.Tables["Registry"];
            var components = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in registry == null ? Enumerable.Empty<MsiRow>() : registry.Rows)
            {
                string key = row["Root"] + "\\" + row["Key"];
                if (!components.ContainsKey(key))
                {
                    components[key] = row["Component_"].ToString();
                }
            }

            foreach (var item in RegItems)
            {
                string component;
                if (!string.IsNullOrEmpty(DefaultComponent))
                {
                    item.Component = DefaultComponent;
                }
                else if (string.IsNullOrEmpty(item.Component) && components.TryGetValue(item.Root + "\\" + item.KeyWithoutRoot, out component))
                {
                    item.Component = component;
                }
            }
        }

        /// <summary>
        /// Gives the items without a component the component of another item of their key, or
        /// a new one for the key, named like the Registry rows: "reg" and a GUID's 32 digits.
        /// </summary>
        public void AddNewComponents(IEnumerable<RegItem> items)
        {
            var components = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in items.OrderBy(item => string.IsNullOrEmpty(item.Component)))
            {
                string key = item.Root + "\\" + item.KeyWithoutRoot;
                if (string.IsNullOrEmpty(item.Component))
                {
                    item.Component = components.ContainsKey(key) ? components[key] : NewId();
                }

                if (!components.ContainsKey(key))
                {
                    components[key] = item.Component;
                }
            }
        }

        public override void Do()
        {
            try
            {
                if (operations.Count == 0)
                {
                    Build();
                }

                for (; done < operations.Count; done++)
                {
                    if (isCanceled)
                    {
                        Undo();
                        return;
                    }

                    operations[done].Do();
                }
            }
            catch
            {
                Undo();
                operations.Clear();
                throw;
            }

            Refresh();
        }

        public override void Undo()
        {
            for (; done > 0; done--)
            {
                operations[done - 1].Undo();
            }

            Refresh();
        }

        internal override void Rebind(MsiTableCollection tables)
        {
            operations.ForEach(operation => operation.Rebind(tables));
        }

        private static string NewId()
        {
            return "reg" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The rows to add: the new feature, the new components with their feature links, and a
        /// Registry row for each item that adds a key or value under a root the table knows.
        /// </summary>
        private void Build()
        {
            var rows = new List<MsiRow>();
            if (SelectedNewFeatureRow != null && SelectedNewFeatureRow.IndexOf < 0 && Equals(SelectedNewFeatureRow["Feature"], SelectedNewFeatureName))
            {
                rows.Add(SelectedNewFeatureRow);
            }

            var keyPaths = new Dictionary<string, string>();
            var registryRows = new List<MsiRow>();
            foreach (var item in RegItems.Where(item => item.State == StateType.Add && item.Root >= 0))
            {
                string id = NewId();
                registryRows.Add(TableHelper.AddRowToRegistryTable(msi, id, item.Root, item.KeyWithoutRoot, item.ValueName, item.Value, item.Component));
                if (!keyPaths.ContainsKey(item.Component))
                {
                    keyPaths[item.Component] = id;
                }
            }

            TableHelper.CreateComponentTableIfNotExist(msi);
            foreach (var component in keyPaths.Where(pair => msi.Tables["Component"].Rows.GetByKeys(pair.Key) == null))
            {
                rows.Add(TableHelper.AddRowToComponentTable(msi, component.Key, "TARGETDIR", 4, component.Value));
                if (!string.IsNullOrEmpty(SelectedNewFeatureName))
                {
                    rows.Add(TableHelper.AddRowToFeatureComponentsTable(msi, SelectedNewFeatureName, component.Key));
                }
            }

            rows.AddRange(registryRows);
            foreach (var row in rows)
            {
                operations.Add(new AddRowOperation(row) { IsInGroup = true });
            }
        }

        private void Refresh()
        {
            if (Dispatcher != null)
            {
                Invoke(UpdateLayouts);
            }
            else
            {
                UpdateLayouts();
            }
        }

        private void Invoke(Action action)
        {
            Dispatcher.Invoke(action);
        }

        private void UpdateLayouts()
        {
            foreach (var table in TableNames.Select(name => msi.Tables[name]).Where(table => table != null))
            {
                table.UpdateLayout();
            }
        }
    }
}
