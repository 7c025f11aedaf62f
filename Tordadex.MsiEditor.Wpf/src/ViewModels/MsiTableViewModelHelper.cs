/*
 * Deletes rows from an MSI table through undoable operations. When linked-row processing is
 * enabled in configuration and a row has reverse-linked rows, control passes to a selection dialog
 * where the user picks which rows to delete. Otherwise the rows are removed directly. Multi-row
 * deletes build a GroupOperation, hand it to the table's undo/redo history, and then run its Do in
 * the background through Helper.AsyncBusyAction. A single row is removed on the calling thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.Views;
using TranslationByMarkupExtension;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
	public static class MsiTableViewModelHelper
	{
		public static void DeleteMultipleRows(MsiTable table, IEnumerable<MsiRow> rows)
		{
			// Reuses the input if it is already an array; otherwise it is materialized once, so
			// Any and Count below don't enumerate the caller's sequence again.
			var msiRows = rows as MsiRow[] ?? rows.ToArray();
			if (GeneralConfig.IsProcessLinkedRows)
			{
				// If even one row has reverse links, the whole set goes through the dialog. For
				// example, with 5 rows of which only one is linked, all 5 are offered there.
				if (msiRows.Any(x => x.GetReverseLinkedRows().Any()))
				{
					DeleteRowsWithLinkedRows(table, msiRows);
					return;
				}
			}

			GroupOperation groupOperation = GetDeleteRowsGroupOperation(table, msiRows);
			// The group is first given to the history, and its Do is then invoked separately on a
			// background task; the completion callback only logs.
			table.Msi.UndoRedoHistory.Do(groupOperation);

			Helper.AsyncBusyAction(groupOperation.Do, task => Logger.Log(LogLevel.Info, string.Format("Finished deleting {0} rows", msiRows.Count())));
		}

		/// <summary>
		/// The delete single row.
		/// </summary>
		/// <param name="table">
		/// The table with the row
		/// </param>
		/// <param name="row">
		/// The row to be deleted
		/// </param>
		public static void DeleteSingleRow(MsiTable table, MsiRow row)
		{
			// The reverse-link lookup is evaluated only when the configuration setting is on,
			// because of the short-circuiting &&.
			if (GeneralConfig.IsProcessLinkedRows && row.GetReverseLinkedRows().Any())
			{
				DeleteRowsWithLinkedRows(table, new[] { row });
				return;
			}

			var operation = new RemoveRowOperation(row);
			table.Msi.UndoRedoHistory.Do(operation);
			// Unlike the multi-row path, this runs synchronously on the caller's thread.
			operation.Do();
			Logger.Log(LogLevel.Info, string.Format("Finished deleting row"));
		}

		public static GroupOperation GetDeleteRowsGroupOperation(MsiTable table, IEnumerable<MsiRow> rows)
		{
			// Select is deferred, so the RemoveRowOperation objects are created when
			// GroupOperation enumerates the sequence.
			var operations = rows.Select(row => new RemoveRowOperation(row));
			var removeRowsGroupOperation = new GroupOperation(operations, table.Msi, "Delete Rows", table.TableName);
			// Marks the group for running off the UI thread, which matches how both callers invoke
			// its Do through Helper.AsyncBusyAction.
			removeRowsGroupOperation.RunFromSeparateThread = true;
			return removeRowsGroupOperation;
		}
		private static void DeleteRowsWithLinkedRows(MsiTable table, IEnumerable<MsiRow> rows)
		{
			// The wait cursor is cleared by BuildTree's completion or error callback, not in a
			// finally block.
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				using (var viewModel = new LinkedRowsSelectionViewModel(SelectionMode.Delete))
				{
					// BuildTree takes the starting rows, a callback for success, and a callback
					// that receives an exception; both callbacks reset the cursor.
					viewModel.CurrentRevlinkRowsTree.BuildTree(
						rows,
						() => { Mouse.OverrideCursor = null; },
						e =>
						{
							Logger.Log(LogLevel.Error, e, "Failed to delete rows");
							Mouse.OverrideCursor = null;
							Helper.ShowWindowInformation(
							ResxTranslationProvider.TranslateFromResource("Error"),
							ResxTranslationProvider.TranslateFromResource("Close"),
							ResxTranslationProvider.TranslateFromResource("FailedToGetDeleteRows"),
							400,
							120);
						});
					var window = new LinkedRowsSelectionWindow
					{
						DataContext = viewModel,
						Owner = GeneralConfig.MainWindow
					};

					window.ShowDialog();
					// A DialogResult of null or false means the dialog was cancelled or closed, so
					// nothing is deleted.
					if (!window.DialogResult.HasValue || !window.DialogResult.Value)
					{
						return;
					}

					// Only the rows the user left selected are deleted, taken from each selection
					// item's Row. This set can differ from the rows originally passed in.
					MsiRow[] rowsToDelete = viewModel
						.GetSelectedRows()
						.Select(x => x.Row)
						.ToArray();

					Logger.Log(LogLevel.Info, string.Format("Start deleting {0} rows", rowsToDelete.Count()));

					GroupOperation groupOperation = GetDeleteRowsGroupOperation(table, rowsToDelete);
					table.Msi.UndoRedoHistory.Do(groupOperation);

					Helper.AsyncBusyAction(groupOperation.Do, task => Logger.Log(LogLevel.Info, string.Format("Finished deleting {0} rows", rowsToDelete.Count())));
				}
			}
			catch (System.Exception e)
			{
				// Catches exceptions raised while opening the dialog or building and registering
				// the delete operation.
				Logger.Log(LogLevel.Error, e, "Failed to delete rows");
				Helper.ShowWindowInformation(
							ResxTranslationProvider.TranslateFromResource("Error"),
							ResxTranslationProvider.TranslateFromResource("Close"),
							ResxTranslationProvider.TranslateFromResource("FailedDeleteRows"),
							400,
							120);
			}
		}
	}
}
