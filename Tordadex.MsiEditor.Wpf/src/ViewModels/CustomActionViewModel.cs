using System.Collections.Generic;
using System.Linq;
using Tordadex.MsiEditor.CustomAction;
using Tordadex.MsiEditor.Wpf.Commands;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// The custom actions tab: the actions of a sequence table, optionally only its custom
    /// actions, and a new custom action at the end of that table.
    /// </summary>
    public class CustomActionViewModel : ViewModelBase
    {
        private readonly Msi msi;
        /// <summary>
        /// The tab starts on the first sequence table.
        /// </summary>
        private string selectedSequenceTable = CustomActionHelper.SequenceTables[0];
        private SequenceItem selectedSequenceItem;
        private bool showOnlyCustomActions;
        private Command addCustomActionCommand;
        private Command resetFiltersCommand;

        public CustomActionViewModel(Msi msi)
        {
            this.msi = msi;
            // Edits, undo and redo of these tables show at once.
            this.msi.MsiChanged += (table, row, column, changeType) =>
            {
                // A change with no table refreshes as well; SelectedSequenceItem is raised too, so
                // the details view reads the edited item again.
                if (table == null || table.TableName == "CustomAction" || CustomActionHelper.SequenceTables.Contains(table.TableName))
                {
                    OnPropertyChanged("SequenceItems");
                    OnPropertyChanged("SelectedSequenceItem");
                }
            };
        }

        public Msi Msi
        {
            get { return msi; }
        }

        public string[] SequenceTables
        {
            get { return CustomActionHelper.SequenceTables; }
        }

        public string SelectedSequenceTable
        {
            get
            {
                return selectedSequenceTable;
            }

            set
            {
                selectedSequenceTable = value;
                OnPropertyChanged("SelectedSequenceTable");
                OnPropertyChanged("SequenceItems");
            }
        }

        public bool ShowOnlyCustomActions
        {
            get
            {
                return showOnlyCustomActions;
            }

            set
            {
                showOnlyCustomActions = value;
                OnPropertyChanged("ShowOnlyCustomActions");
                OnPropertyChanged("SequenceItems");
            }
        }

        public List<SequenceItem> SequenceItems
        {
            // Rebuilt from the package on every read, so a bound list always shows the current
            // rows.
            get { return CustomActionHelper.GetSequenceItems(msi, selectedSequenceTable).Where(item => !showOnlyCustomActions || item.HasCustomAction).ToList(); }
        }

        public SequenceItem SelectedSequenceItem
        {
            get
            {
                return selectedSequenceItem;
            }

            set
            {
                selectedSequenceItem = value;
                OnPropertyChanged("SelectedSequenceItem");
            }
        }

        public Command AddCustomActionCommand
        {
            get
            {
                return addCustomActionCommand ??
                       (addCustomActionCommand = new Command(param => SelectedSequenceItem = CustomActionHelper.AddCustomAction(msi, selectedSequenceTable), canExecute => !msi.IsReadOnlyMode));
            }
        }

        public Command ResetFiltersCommand
        {
            // Reset clears only the custom-actions filter; the selected table stays.
            get { return resetFiltersCommand ?? (resetFiltersCommand = new Command(param => ShowOnlyCustomActions = false)); }
        }
    }
}
