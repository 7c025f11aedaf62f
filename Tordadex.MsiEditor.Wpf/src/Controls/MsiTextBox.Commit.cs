using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Notifications;
using Tordadex.MsiEditor.Wpf.ViewModels;
using Tordadex.MsiEditor.Wpf.Views;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public partial class MsiTextBox
    {
        /// <summary>
        /// Writes the text of a grid cell to its row, as one undoable operation, when it differs
        /// from the cell and is valid. A new key of a row that other rows refer to changes the
        /// references the user keeps checked (LinkedRowsSelectionWindow) in the same operation.
        /// </summary>
        private void MsiRowViewOnLostFocus(MsiRowView rowView, RoutedEventArgs e)
        {
            bool isError = IsErrorValue;
            DisposeToolTipContent();
            // A value that is not written leaves the row as it was.
            rowView.Row.ErrorAvaliable = false;
            base.OnLostFocus(e);
            if (!isError)
            {
                CommitToRow();
            }
        }

        /// <summary>
        /// Writes the text to the grid row of the box (see MsiRowViewOnLostFocus); MsiTemplateColumn
        /// calls it when the grid commits the cell.
        /// </summary>
        internal void CommitToRow()
        {
            var rowView = DataContext as MsiRowView;
            var row = rowView == null ? null : rowView.Row;
            var column = row == null || ColumnName == null ? null : row.Table.Columns[ColumnName];
            if (column == null || IsErrorValue || IsReadOnly || column.DataType == typeof(MsiBinary) || row.IndexOf < 0 || row.Table.Msi.IsReadOnlyMode)
            {
                return;
            }

            object oldValue = row[column.IndexOf];
            string newText = Text == "<null>" ? string.Empty : Text ?? string.Empty;
            string oldText = oldValue.ToString();
            if (newText == oldText)
            {
                return;
            }

            BaseUndoRedo operation = new EditCellOperation(row, column, oldValue, newText);
            if (column.IsKeyColumn && oldValue != DBNull.Value && GeneralConfig.IsProcessLinkedRows)
            {
                var links = row.GetReverseLinkedRows().Where(link => link.Source == column.ColumnName).ToList();
                if (links.Any())
                {
                    links = SelectLinkedRows(row);
                    if (links == null)
                    {
                        Text = oldText;
                        return;
                    }

                    var update = GetUpdateLinkedRowsOperation(row, oldText, newText, links);
                    if (update != null)
                    {
                        operation = new GroupOperation(new[] { operation, update }, row.Table.Msi, "Edit Cell", row.Table.TableName);
                    }
                }
            }

            try
            {
                operation.Do();
                row.Table.UndoRedoHistory.Do(operation);
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "The cell cannot be written.");
                NotificationSupervisor.ShowCommonNotification(ResxTranslationProvider.TranslateFromResource("MessageTitleError"), ex.Message, IconType.Error, false);
            }
        }

        /// <summary>
        /// The rows referring to the row that the user keeps checked, or null when the user
        /// cancels.
        /// </summary>
        private static List<MsiRowLink> SelectLinkedRows(MsiRow row)
        {
            using (var viewModel = new LinkedRowsSelectionViewModel(SelectionMode.Update))
            {
                viewModel.CurrentRevlinkRowsTree.BuildTree(new[] { row }, () => { }, ex => Logger.Log(LogLevel.Error, ex, "Failed to get linked rows"));
                var window = new LinkedRowsSelectionWindow { DataContext = viewModel, Owner = GeneralConfig.MainWindow };
                return window.ShowDialog() == true ? viewModel.GetSelectedRows().ToList() : null;
            }
        }
    }
}
