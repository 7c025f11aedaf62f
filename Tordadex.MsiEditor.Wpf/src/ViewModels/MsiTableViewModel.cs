using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Lookup.ConfigurationXmlStructure;
using Tordadex.MsiEditor.SoftValidation;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Notifications;
using Tordadex.MsiEditor.Wpf.Views;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// A table as the grid shows it: the selected rows, and the commands that insert a row (through
    /// the new-row form) and delete the selected ones, both undoable.
    /// </summary>
    public class MsiTableViewModel : ViewModelBase
    {
        private MsiTable table;

        private MsiRowView selectedRowView;

        private Command insertRowCommand;

        private Command deleteRowCommand;

        /// <summary>
        /// Raised with the new row (as sender) after the new-row form was accepted.
        /// </summary>
        public event EventHandler RowAdded;

        public MsiTable Table
        {
            get
            {
                return table;
            }

            set
            {
                table = value;
                if (table != null)
                {
                    // The soft validation column types are set again every time a table is
                    // assigned, including when the same table is assigned twice.
                    new SoftValidationConfig(GeneralConfig.SoftValidationConfigXmlPath).SetColumnTypes(table);
                    // OnFiltersChanged is static, so this removal also drops a subscription added
                    // by an earlier view model for the same table. A new view model per selection
                    // therefore never stacks handlers, and the table does not keep any view model
                    // alive.
                    table.DefaultView.FiltersChanged -= OnFiltersChanged;
                    table.DefaultView.FiltersChanged += OnFiltersChanged;
                }

                OnPropertyChanged("Table");
            }
        }

        public MsiRowView SelectedRowView
        {
            get
            {
                return selectedRowView;
            }

            set
            {
                selectedRowView = value;
                OnPropertyChanged("SelectedRowView");
            }
        }

        /// <summary>
        /// The rows selected in the grid.
        /// </summary>
        public IList<MsiRowView> SelectedRowViews { get; set; }

        /// <summary>
        /// Set when the new row is only handed to RowAdded, not added to the table.
        /// </summary>
        public bool IsSkipAdd { get; set; }

        public ICommand HideTableCommand { get; set; }

        public Command InsertRowCommand
        {
            // Created once, on first use. Its can-execute state follows CanChange.
            get { return insertRowCommand ?? (insertRowCommand = new Command(param => BuildNewRow(), param => CanChange())); }
        }

        /// <summary>
        /// Deletes the selected rows (the rows of the source tables for a view over them).
        /// </summary>
        public Command DeleteRowCommand
        {
            get { return deleteRowCommand ?? (deleteRowCommand = new Command(param => DeleteRows(), param => CanChange() && SelectedRows().Any())); }
        }

        /// <summary>
        /// Opens the new-row form for the table; an accepted row is added through the history
        /// (unless IsSkipAdd) and selected.
        /// </summary>
        public void BuildNewRow()
        {
            // Custom tables get no new-row form.
            if (Table == null || Table is MsiCustomTable)
            {
                return;
            }

            var config = new SoftValidationConfig(GeneralConfig.SoftValidationConfigXmlPath);
            var fields = new ObservableCollection<NewRowViewModel>();
            foreach (var column in Table.Columns)
            {
                // The lookup entry is optional. Without one, the field keeps no lookup type and no
                // masked attributes.
                var xmlColumn = Table.Msi.LookupConfig[Table.TableName, column.ColumnName];
                var field = new NewRowViewModel
                    {
                        ColumnName = column.ColumnName,
                        IsRequired = column.ColumnInfo.IsRequired,
                        IsKeyColumn = column.IsKeyColumn,
                        Size = column.ColumnInfo.Size,
                        Type = column.DataType,
                        Table = Table,
                        NewRowViewModels = fields,
                        SoftValidationColumnType = config.GetColumnType(Table.TableName, column.ColumnName),
                        CanUse = true
                    };
                if (xmlColumn != null)
                {
                    field.LookupType = xmlColumn.ColumnType;
                    if (xmlColumn.ColumnType == MsiXmlColumnType.AttributesMask)
                    {
                        field.MaskedAttributes = Lookup.LookupHelper.GenerateMaskedAttributesCollection(xmlColumn.AttributeGroups);
                    }
                }

                // The special lookup is set whether or not the column has a lookup entry.
                field.SpecialLookup = Table.Msi.LookupHelper.SpecialLookupStorage[Table.TableName, column.ColumnName];
                fields.Add(field);
            }

            var window = new NewRowWindow { DataContext = fields, Owner = GeneralConfig.MainWindow, Title = Table.TableName };
            // ShowDialog returns a nullable bool. Anything but true (cancel, or a window closed
            // without an answer) builds nothing.
            if (window.ShowDialog() != true)
            {
                return;
            }

            try
            {
                var row = Table.NewRow();
                // Fields left null are not written, so those columns keep what NewRow gave them.
                foreach (var field in fields.Where(f => f.Value != null))
                {
                    row[field.ColumnName] = field.Value;
                }

                if (!IsSkipAdd)
                {
                    // The operation is run here and then recorded in the history. Only the added
                    // row is undoable; a row that is skipped goes to RowAdded unrecorded.
                    var operation = new AddRowOperation(row);
                    operation.Do();
                    Table.UndoRedoHistory.Do(operation);
                    // The row view is found by reference. If no view in DefaultView holds the row,
                    // the selection becomes null.
                    SelectedRowView = Table.DefaultView.FirstOrDefault(view => view.Row == row);
                }

                // The handler is copied first, so an unsubscribe between the null check and the
                // call cannot null it.
                var handler = RowAdded;
                if (handler != null)
                {
                    // The sender is the new row, not this view model.
                    handler(row, EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                // A failure while filling or adding the row, or inside a RowAdded handler, is
                // logged and shown. The form is already closed by then.
                Logger.Log(LogLevel.Error, e, "The row cannot be added.");
                NotificationSupervisor.ShowCommonNotification(ResxTranslationProvider.TranslateFromResource("MessageTitleError"), e.Message, IconType.Error, false);
            }
        }

        private bool CanChange()
        {
            // System tables and packages in read-only mode accept no inserts or deletes.
            return Table != null && !Table.IsSystem && !Table.Msi.IsReadOnlyMode;
        }

        private IEnumerable<MsiRow> SelectedRows()
        {
            // A multi-selection wins over SelectedRowView. If neither is set, the null is filtered
            // out and the result is empty.
            var views = SelectedRowViews != null && SelectedRowViews.Count > 0 ? SelectedRowViews : new[] { SelectedRowView };
            // Rows of a custom view map to their original rows. Rows with a negative IndexOf are
            // dropped. Distinct removes duplicates when two view rows share one original. The list
            // is taken at once, so later selection changes do not alter it.
            return views.Where(view => view != null).Select(view => view.Row is MsiCustomRow ? ((MsiCustomRow)view.Row).OriginalRow : view.Row)
                        .Where(row => row.IndexOf >= 0).Distinct().ToList();
        }

        private void DeleteRows()
        {
            var rows = SelectedRows().ToList();
            if (rows.Count == 1)
            {
                // A single row is deleted from its own table, which for a custom view is the
                // source table rather than Table.
                MsiTableViewModelHelper.DeleteSingleRow(rows[0].Table, rows[0]);
            }
            else if (rows.Count > 1)
            {
                MsiTableViewModelHelper.DeleteMultipleRows(Table, rows);
            }
        }

        /// <summary>
        /// Shows only the rows that pass the view's filters.
        /// </summary>
        private static void OnFiltersChanged(object sender, EventArgs e)
        {
            // Any sender other than an MsiTableView throws at this cast.
            var view = (MsiTableView)sender;
            // FiltersChanged may be raised off the UI thread, while the collection view must be
            // changed on it.
            Helpers.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    ICollectionView collectionView = CollectionViewSource.GetDefaultView(view);
                    try
                    {
                        // A null filter removes filtering, so every row shows.
                        collectionView.Filter = view.IsFiltered ? item => view.PassesFilters((MsiRowView)item) : (Predicate<object>)null;
                    }
                    catch (InvalidOperationException)
                    {
                        // While a cell is edited the view cannot filter: the filters apply at the next ReloadFilters.
                    }
                });
        }
    }
}
