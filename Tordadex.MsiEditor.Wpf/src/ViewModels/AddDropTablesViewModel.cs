using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Exceptions;
using Tordadex.MsiEditor.Extensions;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Schema;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Commands;
using TranslationByMarkupExtension;
using Tordadex.MsiEditor.Wpf.ViewModels.SelectionList;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
	/// <summary>
	/// The ViewModel class for add drop tables window.
	/// </summary>
	internal class AddDropTablesViewModel : ViewModelBase
	{
		#region Events

		/// <summary>
		/// Event that is raised when add or remove tables.
		/// </summary>
		public event EventHandler OnAddDropTables = delegate { };

		#endregion

		#region Members

		/// <summary>
		/// Schema entry whose tables fill the predefined list. Chosen once in the constructor and
		/// not changed afterwards.
		/// </summary>
		private readonly SchemaInfo schema;

		/// <summary>
		/// Initial list of tables.
		/// </summary>
		private readonly List<string> originalTablesList;

		/// <summary>
		/// List of tables that was not changed.
		/// </summary>
		private readonly List<string> unchangedPredefinedList;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AddDropTablesViewModel"/> class.
		/// </summary>
		/// <param name="msi">The MSI file.</param>
		public AddDropTablesViewModel(Msi msi)
		{
			// A null msi is logged at fatal level before it is thrown, so the failure shows up in
			// the log even if a caller catches it.
			if (msi == null)
			{
				var ex = new MsiException("Parameter 'msi' is null.");
				Logger.Log(LogLevel.Fatal, ex, " [AddDropTableViewModel]");
				throw ex;
			}

			CurrentMsi = msi;

			// Picks the schema whose MinSchema equals the summary information page count. If none
			// matches, it falls back to the entry with MinSchema 200.
			this.schema = TableBase.SchemaStorage.Schemas.FirstOrDefault(item => item.MinSchema == this.CurrentMsi.SummaryInformation.PageCount)
			              ?? TableBase.SchemaStorage.Schemas.FirstOrDefault(item => item.MinSchema == 200);

			this.IsSelectAllCurrentTables = false;
			this.IsSelectAllPredefinedTables = false;
			this.originalTablesList = new List<string>();
			// Excluded table names are dropped by their enum member names. They never reach the
			// current list or the original list, so ApplyChanges never drops them.
			this.CurrentMsi.Tables.ForEach(x => this.originalTablesList.Add(x.TableName));

			// remove excluded tables.
			this.originalTablesList = this.originalTablesList.Except(Enum.GetNames(typeof(ExcludedTables))).ToList();

			this.CreateTableLists();

			// Snapshot taken after CreateTableLists. CanApplyChanges compares against it to detect
			// tables moved into the current list.
			this.unchangedPredefinedList =
					new List<string>(this.PredefinedTablesList.Select(x => x.Item));
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the MSI file.
		/// </summary>
		private Msi CurrentMsi { get; set; }

		#region Commands

		private Command addTableCommand;

		/// <summary>
		/// Gets the command to add table.
		/// </summary>
		[ResxTranslationSupport]
		public Command AddTableCommand
		{
			get
			{
				// Built on first read and then cached, so the same instance is returned each time.
				return this.addTableCommand ?? (this.addTableCommand = new Command(
				                                                       param =>
				                                                       {
					                                                       this.AddTable();
				                                                       },
				                                                       param => this.CanAddTable()));
			}
		}

		private Command applyChangesCommand;

		/// <summary>
		/// Gets the command to add/drop tables.
		/// </summary>
		[ResxTranslationSupport]
		public Command ApplyChangesCommand
		{
			get
			{
				return this.applyChangesCommand ?? (this.applyChangesCommand = new Command(
				                                                                  this.ApplyChanges,
				                                                  this.CanApplyChanges));
			}
		}

		private Command cancelCommand;

		/// <summary>
		/// Gets the command to cancel add/drop tables.
		/// </summary>
		[ResxTranslationSupport]
		public Command CancelCommand
		{
			get
			{
				return this.cancelCommand ?? (this.cancelCommand = new Command(
				                                                        this.CloseWindow,
				                                                        null));
			}
		}

		private Command removeTableCommand;

		/// <summary>
		/// Gets the command to drop tables.
		/// </summary>
		[ResxTranslationSupport]
		public Command RemoveTableCommand
		{
			get
			{
				return this.removeTableCommand ?? (this.removeTableCommand = new Command(
				                                                                  param =>
				                                                                  {
					                                                                  this.RemoveTable();
				                                                                  },
				                                                                  param => this.CanRemoveTable()));
			}
		}

		/// <summary>
		/// Gets the command to select/unselect all current tables.
		/// </summary>
		public Command SelectUnSelectAllCurrentTablesCommand
		{
			get
			{
				// Unlike the cached commands above, this builds a new Command on every read.
				return new Command(
						param =>
						{
							this.SelectUnSelectAllCurrentTables();
						});
			}
		}

		/// <summary>
		/// Gets the command to select/unselect all predefined tables.
		/// </summary>
		public Command SelectUnSelectAllPredefinedTablesCommand
		{
			get
			{
				return new Command(
						param =>
						{
							this.SelectUnSelectAllPredefinedTables();
						});
			}
		}

		#endregion
		
		/// <summary>
		/// Gets or sets the list of current tables.
		/// </summary>
		public SelectionList<string> CurrentTablesList { get; set; }

		/// <summary>
		/// Gets or sets the value indicating that all tables in current tables list are selected.
		/// </summary>
		public bool IsSelectAllCurrentTables { get; set; }

		/// <summary>
		/// Gets or sets the value indicating that all tables in predefined tables list are selected.
		/// </summary>
		public bool IsSelectAllPredefinedTables { get; set; }

		/// <summary>
		/// Gets or sets the list of predefined tables that can be added.
		/// </summary>
		public SelectionList<string> PredefinedTablesList { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Creates the lists of current and predefined tables.
		/// </summary>
		private void CreateTableLists()
		{
			this.CurrentTablesList = new SelectionList<string>(this.originalTablesList);

			this.PredefinedTablesList = new SelectionList<string>();

			// Offers every schema table not already in the current list, except _Validation, which
			// is never offered.
			foreach (var table in this.schema.Tables.Where(table => !this.CurrentTablesList.ToList().Exists(x => x.Item == table.Name)))
			{
				if (table.Name != "_Validation")
				{
					this.PredefinedTablesList.Add(table.Name);
				}
			}
		}

		/// <summary>
		/// Add selected predefined table to the current tables list.
		/// </summary>
		private void AddTable()
		{
			// Copies the selection into the other list before removing it. Otherwise the selected
			// items would be gone before they could be copied.
			this.PredefinedTablesList.SelectedItems.ForEach(t => this.CurrentTablesList.Add(t));

			// remove added items from the predefined tables list.
			var selectedItems =
					this.PredefinedTablesList.Where(x => x.IsSelected).ToList();

			// The selection is gathered into a separate list first, so the collection is not
			// changed while it is being enumerated.
			selectedItems.ForEach(x => this.PredefinedTablesList.Remove(x));
			// Resets the flag so the next select-all toggle selects rather than clears.
			this.IsSelectAllPredefinedTables = false;
		}

		/// <summary>
		/// Applies the changes.
		/// </summary>
		/// <param name="param">The parameter.</param>
		private void ApplyChanges(object param)
		{
			// Only the difference from the original list is applied. A table moved out and back in
			// produces no operation. Example: original {A, B}; the user removes B and adds C,
			// giving "add C" and "drop B".
			var operations = new List<BaseUndoRedo>();
			var operationDescription = new List<string>();

			// add added new tables.
			foreach (var table in this.CurrentTablesList.Where(table => !this.originalTablesList.Exists(x => x == table.Item)))
			{
				operations.Add(new AddPredefinedTableOperation(table.Item, this.CurrentMsi));
				var text = string.Format(ResxTranslationProvider.TranslateFromResource("AddDropTablesAddOperationText"), table.Item);
				operationDescription.Add(text);
			}

			// drop deleted tables.
			foreach (var table in this.PredefinedTablesList.Where(table => this.originalTablesList.Exists(x => x == table.Item)))
			{
				// The table is looked up by name in the msi. This is safe to do because it was in
				// the original list.
				operations.Add(new DropTableOperation(this.CurrentMsi.Tables[table.Item]));
				var text = string.Format(ResxTranslationProvider.TranslateFromResource("AddDropTablesDeleteOperationText"), table.Item);
				operationDescription.Add(text);
			}

			var groupOperation = new GroupOperation(operations, this.CurrentMsi, "Add & Drop Tables", this.CurrentTablesList.AllItems.ToString(), operationDescription);

			// The whole group is registered with the undo history and then run, so all additions
			// and drops undo as one step.
			this.CurrentMsi.UndoRedoHistory.Do(groupOperation);

			groupOperation.Do();

			// Listeners are notified after the changes are applied. A close is attempted only when
			// param is a Window.
			this.OnAddDropTables(this, new EventArgs());
			this.CloseWindow(param);
		}

		private bool CanApplyChanges(object param)
		{
			// Enabled when an original table has left the current list, or when a table from the
			// predefined snapshot has left the predefined list.
			var exceptedTables = this.originalTablesList.Except(this.CurrentTablesList.Select(x => x.Item)).ToList();
			if (exceptedTables.Count == 0)
			{
				var exceptedUnChangedPredefined = this.unchangedPredefinedList.Except(this.PredefinedTablesList.Select(x => x.Item)).ToList();
				return exceptedUnChangedPredefined.Count != 0;
			}

			return true;
		}

		private bool CanAddTable()
		{
			var isSelected = this.PredefinedTablesList.SelectedItems.Any();
			return isSelected;
		}

		private bool CanRemoveTable()
		{
			var isSelected = this.CurrentTablesList.SelectedItems.Any();
			return isSelected;
		}

		/// <summary>
		/// Closes the window.
		/// </summary>
		/// <param name="param">The parameter.</param>
		private void CloseWindow(object param)
		{
			// Anything other than a Window is ignored and nothing is closed.
			var window = param as Window;
			if (window == null)
			{
				return;
			}

			window.Close();
		}

		/// <summary>
		/// Remove selected table from the current tables list.
		/// </summary>
		private void RemoveTable()
		{
			this.CurrentTablesList.SelectedItems.ForEach(t => this.PredefinedTablesList.Add(t));

			// remove removed items from the current tables list.
			var selectedItems =
					this.CurrentTablesList.Where(x => x.IsSelected).ToList();

			selectedItems.ForEach(x => this.CurrentTablesList.Remove(x));
			this.IsSelectAllCurrentTables = false;
		}

		/// <summary>
		/// Selects/unselects all current tables.
		/// </summary>
		private void SelectUnSelectAllCurrentTables()
		{
		    // On an empty list the flag stays as it is.
		    if (this.CurrentTablesList.Count == 0)
		    {
		        return;
		    }

			// Toggles on the stored flag, not on the actual selection. AddTable and RemoveTable
			// reset the flag.
			if (!this.IsSelectAllCurrentTables)
			{
				this.CurrentTablesList.ForEach(x => x.IsSelected = true);
				this.IsSelectAllCurrentTables = true;
				return;
			}

			this.CurrentTablesList.ForEach(x => x.IsSelected = false);
			this.IsSelectAllCurrentTables = false;
	    }

		/// <summary>
		/// Selects/unselects all predefined tables.
		/// </summary>
		private void SelectUnSelectAllPredefinedTables()
		{
		    if (this.PredefinedTablesList.Count == 0)
		    {
		        return;
		    }

			if (!this.IsSelectAllPredefinedTables)
			{
				this.PredefinedTablesList.ForEach(x => x.IsSelected = true);
				this.IsSelectAllPredefinedTables = true;
				return;
			}

			this.PredefinedTablesList.ForEach(x => x.IsSelected = false);
			this.IsSelectAllPredefinedTables = false;
		}

		#endregion
	}
}
