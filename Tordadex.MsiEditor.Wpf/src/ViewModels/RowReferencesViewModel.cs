/*
 * Shows which rows the selected MSI row references and which rows reference it, and lets the user
 * jump to one of them. UpdateViewModel is the entry point: it records the current row and
 * subscribes once to the open package's change event. It then calls ChangeViewModel, which
 * collects direct and reverse links on a background task. A continuation sorts the result onto the
 * UI thread into RowLinks. OnMsiChanged repeats that rebuild when the current row is edited, so
 * the list follows edits. currentRow is the shared state that lets late or unrelated results be
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Helpers;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public class RowReferencesViewModel: ViewModelBase
    {
        #region Fields

        private List<LinkViewModel> rowLinks = new List<LinkViewModel>();
        private MsiRow currentRow;

        /// <summary>
        /// This flag makes UpdateViewModel subscribe to MsiChanged at most once per instance, so
        /// repeated row selections do not stack handlers.
        /// </summary>
        private bool isSignedAlready = false;
        private ICommand gotoTableCommand;
        private LinkViewModel selectedLink;

        #endregion

        #region Properties

        public List<LinkViewModel> RowLinks
        {
            get { return rowLinks; }
            set
            {
                rowLinks = value;
                OnPropertyChanged("RowLinks");
            }
        }

        public LinkViewModel SelectedLink
        {
            get { return selectedLink; }
            set
            {
                selectedLink = value;
                OnPropertyChanged("SelectedLink");
            }
        }

        /// <summary>
        /// The command is created on first access and reused after that.
        /// </summary>
        public ICommand GoToTableCommand { get { return gotoTableCommand ?? (gotoTableCommand = new Command(GoToTable)); } }
        #endregion

        #region Methods

        /// <summary>
        /// The list and the current row are cleared first, so a null, invalid or unchanged row
        /// leaves the panel empty. Any collection still running for the previous row is then
        /// dropped by the continuation's row check.
        /// </summary>
        public void UpdateViewModel(MsiRowView rowView)
        {
            RowLinks = null;
            currentRow = null;

            // Subscription waits until a main window view with a loaded package exists; until then
            // each call retries.
            if (!isSignedAlready && GeneralConfig.MainWindowViewModel != null && GeneralConfig.MainWindowViewModel.CurrentView != null
                && GeneralConfig.MainWindowViewModel.CurrentView.Msi != null)
            {
                GeneralConfig.MainWindowViewModel.CurrentView.Msi.MsiChanged += OnMsiChanged;
                isSignedAlready = true;
            }

            // Check reference state
            if (rowView == null || rowView.RowState == MsiRowState.Invalid || rowView.RowState == MsiRowState.Unchanged)
                return;

            // currentRow must be set before ChangeViewModel starts, because both OnMsiChanged and
            // the continuation compare against it.
            currentRow = rowView.Row;
            ChangeViewModel(currentRow);
        }

        public void GoToTable(object param)
        {
            if (SelectedLink == null) return;

            // Selects the linked row's table and the row itself in the current view; the command
            // parameter is not used.
            GeneralConfig.MainWindowViewModel.CurrentView.MsiSelectTable(SelectedLink.CurrentRow.Table, SelectedLink.CurrentRow, null);
        }

        private void OnMsiChanged(MsiTable table, MsiRow row, MsiColumn column, MsiChangeType changeType)
        {
            // Only edits to the row currently shown trigger a rebuild, and rows of MsiCustomTable
            // tables are ignored.
            if (table != null && row != null && ReferenceEquals(row, currentRow) && !(table is MsiCustomTable))
            {
                // Rebuilding on the UI thread matters because ChangeViewModel captures the current
                // synchronization context as the scheduler for its continuation.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                          {
                                                              RowLinks = null;
                                                              ChangeViewModel(row);
                                                          });
            }
        }

        private void ChangeViewModel(MsiRow row)
        {
            // Check reference state
            if (row.RowState == MsiRowState.Invalid || row.RowState == MsiRowState.Unchanged)
                return;

            List<LinkViewModel> newRowLinks = new List<LinkViewModel>();

            // FromCurrentSynchronizationContext throws InvalidOperationException on a thread with
            // no synchronization context, so ChangeViewModel must be called from the UI thread.
            TaskScheduler taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            Task.Factory.StartNew(
            () =>
                {
                    foreach (var link in row.GetLinkedRows(true))
                    {
                        // Direct links read "Table.Source => Target.Column". For a row in table A
                        // with source "Col" pointing at B.Key, that gives "A.Col => B.Key". A
                        // formatted link drops the "A." prefix.
                        newRowLinks.Add(new LinkViewModel
                                            {
                                                CurrentRow = link.Row,
                                                Table = link.TableName,
                                                RowKeys = link.Row.GetDictionaryKey(),
                                                Description = (link.IsFormatted ? link.Source : row.Table.TableName + "." + link.Source) + " => " + link.TableName + "." + link.Target,
                                                State = LinkViewModel.LinkState.Direct,
                                                IsFormatted = link.IsFormatted
                                            });
                    }

                    foreach (var link in row.GetReverseLinkedRows(true))
                    {
                        // Reverse links use the same layout, but formatted ones get the prefix
                        // "Formatted: ", e.g. "Formatted: Col => B.Key".
                        newRowLinks.Add(new LinkViewModel
                                            {
                                                CurrentRow = link.Row,
                                                Table = link.TableName,
                                                RowKeys = link.Row.GetDictionaryKey(),
                                                Description = (link.IsFormatted ? "Formatted: " : row.Table.TableName + ".") + link.Source + " => " + link.TableName + "." + link.Target,
                                                State = LinkViewModel.LinkState.Reverse,
                                                IsFormatted = link.IsFormatted
                                            });
                    }
                    // Ordering puts plain links before formatted ones (false sorts first), Direct
                    // before Reverse by enum value, then table name, then row keys as strings. The
                    // lambda reassigns the captured variable, so the continuation sees the sorted
                    // list.
                    newRowLinks = newRowLinks.OrderBy(link => link.IsFormatted).ThenBy(link => link.State).ThenBy(link => link.Table).ThenBy(link => link.RowKeys).ToArray().ToList();
                }).ContinueWith(t =>
                {
                    // The result is dropped if the user has moved to another table or row while the links
                    // were collected, so a late task cannot overwrite the list.
                    if (ReferenceEquals(row, currentRow) && string.Equals(row.Table.TableName, GeneralConfig.MainWindowViewModel.CurrentView.GetSelectedTableName()))
                    {
                        RowLinks = newRowLinks;
                    }
                }, taskScheduler);
        }

        #endregion

        /// <summary>
        /// A display item for one link. Each property raises PropertyChanged except CurrentRow,
        /// which GoToTable uses to navigate.
        /// </summary>
        public class LinkViewModel : INotifyPropertyChanged
        {
            private LinkState state;
            private string table;
            private string rowKeys;
            private string description;
            private bool isFormatted;

            public event PropertyChangedEventHandler PropertyChanged;

            public LinkState State
            {
                get { return state; }
                set
                {
                    state = value;
                    OnPropertyChanged("State");
                }
            }

            public string Table
            {
                get { return table; }
                set
                {
                    table = value;
                    OnPropertyChanged("Table");
                }
            }

            public bool IsFormatted
            {
                get { return isFormatted; }
                set
                {
                    isFormatted = value;
                    OnPropertyChanged("IsFormatted");
                }
            }

            public string RowKeys
            {
                get { return rowKeys; }
                set
                {
                    rowKeys = value;
                    OnPropertyChanged("RowKeys");
                }
            }

            public MsiRow CurrentRow { get; set; }
            public string Description
            {
                get { return description; }
                set
                {
                    description = value;
                    OnPropertyChanged("Description");
                }
            }

            public void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// Declaration order matters: the link sort relies on Direct preceding Reverse.
            /// </summary>
            public enum LinkState { Direct, Reverse }
        }
    }
}
