/*
 * Shows an MSI table view in a WPF DataGrid, building one template column per table column and
 * choosing each column's editing template from the lookup configuration or the column's data type.
 * Assigning a MsiTableView to DataSource drives the whole setup: columns are generated,
 * ItemsSource is set, and the table's update, focus and edit events are subscribed and marshalled
 * to the UI thread. Delete and Insert keys run the bound commands, gated by an edit-mode flag that
 * the begin and end edit overrides maintain. The selection and current-cell overrides share
 * editedCellIndex and selectionInProgress, so the cursor returns to the same column after rows are
 * deleted or reselected. Widths the user drags on a header thumb are stored in the view's
 * UpdatedWidth dictionary, which UpdateColumns reads when columns are next generated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Tordadex.MsiEditor.Extensions;
using Tordadex.MsiEditor.Lookup;
using Tordadex.MsiEditor.Lookup.ConfigurationXmlStructure;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Converters;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Lookup.MsiStandartTables;

namespace Tordadex.MsiEditor.Wpf.Controls
{
	public class MsiDataGrid : DataGrid
	{
		public static readonly DependencyProperty ShowEmptyTablesProperty =
			DependencyProperty.Register("ShowEmptyTables", typeof(bool), typeof(MsiDataGrid),
										new UIPropertyMetadata(false));

		public static readonly DependencyProperty InsertRowCommandProperty =
			DependencyProperty.Register("InsertRowCommand", typeof(ICommand), typeof(MsiDataGrid),
										new UIPropertyMetadata(null));

		public static readonly DependencyProperty DeleteRowCommandProperty =
			DependencyProperty.Register("DeleteRowCommand", typeof(ICommand), typeof(MsiDataGrid),
										new UIPropertyMetadata(null));

		/// <summary>
		/// DataSource is the entry point for the grid's content: ItemsSource is not bound directly
		/// but is set by OnDataSourcePropertyChanged when a MsiTableView is assigned here.
		/// </summary>
		public static readonly DependencyProperty DataSourceProperty =
			DependencyProperty.Register("DataSource", typeof(IEnumerable), typeof(MsiDataGrid),
			                            new FrameworkPropertyMetadata(null, OnDataSourcePropertyChanged));

		/// <summary>
		/// Null until a MsiTableView has been assigned; every check in this class tests HasValue
		/// and Value together, so null is handled as a non-custom table.
		/// </summary>
		public static readonly DependencyProperty IsCustomTableProperty =
			DependencyProperty.Register(
				"IsCustomTable",
				typeof(bool?),
				typeof(MsiDataGrid),
				new UIPropertyMetadata(null));

		/// <summary>
		/// True between OnBeginningEdit and the next end of a committed cell edit, a row edit
		/// ending or a keyboard focus change; while true, Delete and Insert keys go to the cell
		/// editor instead of the row commands.
		/// </summary>
		private bool isInEditMode = false;

		/// <summary>
		/// Assigned by GenerateColumns and used by UpdateColumnWidthStorage, so it is null until
		/// columns have been generated for a table.
		/// </summary>
		private MsiTableView _view;

		/// <summary>
		/// Raised on any column ActualWidth change, including layout passes, and cleared only by a
		/// mouse-up that comes from a header resize thumb.
		/// </summary>
		private bool _columnWidthChanging;

		#region Properties

		public bool? IsCustomTable
		{
			get { return (bool?) GetValue(IsCustomTableProperty); }
			set { SetValue(IsCustomTableProperty, value); }
		}

		public bool IsInEditingMode
		{
			get { return isInEditMode; }
		}

		public bool ShowEmptyTables
		{
			get { return (bool) GetValue(ShowEmptyTablesProperty); }
			set { SetValue(ShowEmptyTablesProperty, value); }
		}

		public DataTemplate CellDataTemplate { get; set; }
		public DataTemplate CellDataTemplateReadOnlyForCustomTable { get; set; }
		public DataTemplate ShortDataTemplate { get; set; }
		public DataTemplate IntegerDataTemplate { get; set; }
		public DataTemplate StringDataTemplate { get; set; }
		public DataTemplate BinaryDataTemplate { get; set; }
		public DataTemplate GuidDataTemplate { get; set; }
		public DataTemplate NumericDataTemplate { get; set; }
		public DataTemplate LookupDataTemplate { get; set; }
		public DataTemplate SpecialLookupDataTemplate { get; set; }
		public DataTemplate MaskedAttributesDataTemplate { get; set; }
		public DataTemplate IntelliSenceDataTemplate { get; set; }
		public DataTemplate TargetPathDataTemplate { get; set; }
		public DataTemplate SourcePathDataTemplate { get; set; }

		public ICommand InsertRowCommand
		{
			get { return (ICommand) GetValue(InsertRowCommandProperty); }
			set { SetValue(InsertRowCommandProperty, value); }
		}

		public ICommand DeleteRowCommand
		{
			get { return (ICommand) GetValue(DeleteRowCommandProperty); }
			set { SetValue(DeleteRowCommandProperty, value); }
		}

		public IEnumerable DataSource
		{
			get { return (IEnumerable) GetValue(DataSourceProperty); }
			set { SetValue(DataSourceProperty, value); }
		}

		#endregion

		/// <summary>
		/// The TargetPath column is read-only and display-only; UpdateColumns appends it after the
		/// data columns for the File, Media, Component and Icon tables.
		/// </summary>
		public MsiTemplateColumn GenerateTargetPathColumn()
		{
			var result = new MsiTemplateColumn
			             	{
			             		Header = "TargetPath",
			             		IsReadOnly = true,
			             		SortMemberPath = "TargetPath",
			             		CellTemplate = TargetPathDataTemplate
			             	};
			return result;
		}

		public MsiTemplateColumn GenerateSourcePathColumn()
		{
			var result = new MsiTemplateColumn
			             	{
			             		Header = "SourcePath",
			             		IsReadOnly = true,
			             		SortMemberPath = "SourcePath",
			             		CellTemplate = SourcePathDataTemplate
			             	};
			return result;
		}

		protected override bool IsItemItsOwnContainerOverride(object item)
		{
			return item is MsiDataGridRow;
		}

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new MsiDataGridRow();
		}

		/// <summary>
		/// Rows of non-custom tables get their Style bound to the item's RowState through
		/// RowStyleConverter, so a row's look follows its state; custom-table rows keep the default
		/// style.
		/// </summary>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			base.PrepareContainerForItemOverride(element, item);
			var row = element as MsiDataGridRow;
			if (row == null)
			{
				return;
			}

			var isCustomTable = IsCustomTable;
			if (isCustomTable.HasValue && isCustomTable.Value)
			{
				return;
			}

			var binding = new Binding("RowState")
			              	{
			              		Converter = new RowStyleConverter()
			              	};
			row.SetBinding(StyleProperty, binding);
		}

		/// <summary>
		/// Base is not called; each loaded row gets RowMouseDown so that a left press on the row
		/// selects its item.
		/// </summary>
		protected override void OnLoadingRow(DataGridRowEventArgs e)
		{
			e.Row.MouseDown += RowMouseDown;
		}

		/// <summary>
		/// Runs before a cell enters edit mode: rows already in the DelAlready state are refused,
		/// otherwise auto-sized columns are frozen at their displayed width through FixColumnsWidth
		/// and edit mode is flagged.
		/// </summary>
		protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
		{
			var row = SelectedItem as MsiRowView;
			if (row == null)
			{
				return;
			}

			if (row.Row.RowState == MsiRowState.DelAlready)
			{
				//Если редактирование запрещено
				isInEditMode = false;
				e.Cancel = true;
				return;
			}

			//EXP-9126 Fix columns width for get possibility of changing in edit mode
			FixColumnsWidth();

			isInEditMode = true;
		}

		/// <summary>
		/// Any move of keyboard focus into or out of the grid ends the edit-mode flag, so Delete
		/// and Insert act on rows again.
		/// </summary>
		protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnIsKeyboardFocusWithinChanged(e);
			isInEditMode = false;
		}

		/// <summary>
		/// A cancelled cell edit leaves the flag set; only a committed edit clears it here.
		/// </summary>
		protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
		{
			if (e.EditAction == DataGridEditAction.Cancel)
			{
				return;
			}

			isInEditMode = false;
		}

		protected override void OnRowEditEnding(DataGridRowEditEndingEventArgs e)
		{
			isInEditMode = false;
		}

		/// <summary>
		/// Delete removes the selected rows through DeleteRowCommand and then reselects a
		/// neighbour; Insert runs InsertRowCommand. Both are ignored while a cell is being edited.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			if (e.Key == Key.Delete && isInEditMode == false && SelectedItems.Count > 0)
			{
				e.Handled = true;
				selectionInProgress = true;
				int selectedIndex;
				if (SelectedItems.Count == 1)
				{
					// With one row selected, the same index is kept because the next row moves
					// into it, except for the last row, where the previous index is used. For
					// example, with 5 items, index 2 stays 2 and index 4 becomes 3; a single item
					// at index 0 gives -1, so nothing is reselected.
					selectedIndex = SelectedIndex == Items.Count - 1 ? SelectedIndex - 1 : SelectedIndex;
				}
				else
				{
					// With several rows selected, the target is the row just before the lowest
					// IndexOf among them; if that lowest value is 0, the result is -1 and nothing
					// is reselected.
					selectedIndex = SelectedItems.Cast<MsiRowView>().Min(item => item.IndexOf) - 1;
				}

				if (DeleteRowCommand.CanExecute(null) && !IsReadOnly)
				{
					// ShowEmptyTables is passed as the command parameter. selectionInProgress, set
					// above, makes the following selection change restore the current cell to
					// editedCellIndex.
					DeleteRowCommand.Execute(ShowEmptyTables);
					if (selectedIndex != -1)
					{
						SelectedItem = Items[selectedIndex];
						var selectedRow = ItemContainerGenerator.ContainerFromItem(SelectedItem) as DataGridRow;
						if (selectedRow != null)
						{
							// Moves keyboard focus into the reselected row so that the keys keep
							// working on the grid.
							selectedRow.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
						}
					}
				}
			}
			else if (e.Key == Key.Insert && isInEditMode == false && IsReadOnly == false)
			{
				// The key is marked handled even when the command cannot execute, so the base grid
				// does not process Insert either.
				e.Handled = true;
				if (InsertRowCommand.CanExecute(null))
				{
					InsertRowCommand.Execute(null);
				}
			}
		}

		/// <summary>
		/// Set before a programmatic reselection. While it is true, OnCurrentCellChanged keeps
		/// editedCellIndex, and the next selection change that adds items restores the current cell
		/// to that column and then clears the flag.
		/// </summary>
		private bool selectionInProgress;

		/// <summary>
		/// Focus is taken before the base handling, so any mouse press on the grid gives it
		/// keyboard focus for the Delete and Insert keys.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			Focus();
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Display index of the last current column, used as a position in SelectedCells to restore
		/// the cursor column; reset to 0 when a non-custom table is loaded.
		/// </summary>
		private int editedCellIndex = 0;

		protected override void OnCurrentCellChanged(EventArgs e)
		{
			base.OnCurrentCellChanged(e);
			if (CurrentCell.Column == null)
			{
				return;
			}

			if (!selectionInProgress)
			{
				editedCellIndex = CurrentCell.Column.DisplayIndex;
			}
		}

		/// <summary>
		/// A pending edit is committed first. When the selection becomes empty on a custom table
		/// whose IsSameItemsSelected is set, the removed row with the lowest IndexOf that is not
		/// DelAlready is selected again. If every removed row is DelAlready, Min throws and the
		/// catch cancels the edit.
		/// </summary>
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			try
			{
				CommitEdit();

				//Костылище =(
				//EXP-8069
				if (e.AddedItems.Count == 0)
				{
					var viewSender = DataSource as MsiTableView;
					if (viewSender == null || viewSender.Table is MsiCustomTable == false)
					{
						return;
					}

					int nextSelectedRowIndex =
						e.RemovedItems.Cast<MsiRowView>().Where(x => x.RowState != MsiRowState.DelAlready).Min(
							x => x.IndexOf);
					var customTable = viewSender.Table as MsiCustomTable;
					if (Items.Count > nextSelectedRowIndex && customTable.IsSameItemsSelected)
					{
						selectionInProgress = true;
						SelectedItem = Items[nextSelectedRowIndex];
					}
				}
				else
				{
					if (selectionInProgress)
					{
						selectionInProgress = false;
						// Puts the cursor on the cell at position editedCellIndex in
						// SelectedCells, so the reselected row keeps the column that was current
						// before.
						CurrentCell = SelectedCells[editedCellIndex];
					}

					if (CurrentCell.Column != null)
					{
						editedCellIndex = CurrentCell.Column.DisplayIndex;
					}
				}
			}
			catch (Exception)
			{
				// Any failure in committing or reselecting is absorbed here and the pending edit
				// is cancelled instead of propagating.
				CancelEdit();
			}
		}

		/// <summary>
		/// Only MsiTableView values are handled; other values, null included, leave the columns and
		/// ItemsSource as they were. Custom tables keep their existing columns and are only
		/// regenerated when the grid has none.
		/// </summary>
		private static void OnDataSourcePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
		{
			var view = source as MsiDataGrid;
			if (view != null && e.NewValue is MsiTableView)
			{
				var tableView = e.NewValue as MsiTableView;
				view.IsCustomTable = tableView.Table is MsiCustomTable;
				view.AutoGenerateColumns = false;
				var isCustomTable = view.IsCustomTable;
				if (!isCustomTable.HasValue || !isCustomTable.Value || !view.Columns.Any())
				{
					view.GenerateColumns(tableView);
				}

				view.SetItemsSource(tableView);
				var itCustomTable = view.IsCustomTable;
				if (!itCustomTable.HasValue || !itCustomTable.Value)
				{
					view.editedCellIndex = 0;
				}

				// NeedToSelectTablesTab is a one-shot request: the main window switches to the
				// tables tab and the flag is cleared so the switch happens once.
				if (tableView.NeedToSelectTablesTab)
				{
					GeneralConfig.MainWindowViewModel.SelectedTabType = EditorTabType.TablesTab;
					tableView.NeedToSelectTablesTab = false;
				}
			}
		}

		/// <summary>
		/// Does nothing, and leaves _view unchanged, when the view has no table. For a custom table
		/// that already has columns, a copy of the old columns is kept so UpdateColumns can carry
		/// their widths over by header.
		/// </summary>
		private void GenerateColumns(MsiTableView view)
		{
			if (view.Table == null)
			{
				return;
			}

			_view = view;

			//Если не поменялась таблица, то запоминаем её текущее состояния 
			//(ну в случаи, если мы открыли .msi первый раз, то состояние запомнит
			//инициализация нового MsiManagerView)
			List<DataGridColumn> lastColumnsDefinition =
				IsCustomTable != null && IsCustomTable.Value && Columns.Count > 0
					? new List<DataGridColumn>(Columns)
					: null;
			Columns.Clear();
			UpdateColumns(view, lastColumnsDefinition);

			if (DataSource is MsiTableView)
			{
				var source = (MsiTableView) DataSource;
				// DataSource already holds the new view because this runs from its change
				// callback; each call adds these handlers to the table.
				source.Table.Update += TableUpdate;
				source.Table.SetCellFocusEvent += TableSetCellFocusEvent;
				source.Table.CancelEditEvent += Table_CancelEdit;
			}

			AddListeners();
		}

		/// <summary>
		/// Each MsiColumn becomes an MsiTemplateColumn bound through an indexer path; for a column
		/// named Component, DataPath is "[Component].Value". System tables stay read-only and get
		/// no editing template.
		/// </summary>
		private void UpdateColumns(MsiTableView view, List<DataGridColumn> lastColumnsDefinition)
		{
			LookupConfig lookupConfig = view.Table.Msi.LookupConfig;
			foreach (MsiColumn column in view.Table.Columns)
			{
				var templateColumn = new MsiTemplateColumn
				{
					Header = column.ColumnName,
					SortMemberPath = column.ColumnName,
					IsKeyColumn = column.IsKeyColumn,
					IsRequired = column.ColumnInfo.IsRequired,
					DataPath = "[" + column.ColumnName + "].Value",
					Size = column.ColumnInfo.Size,
					Type = column.ColumnInfo.Type,
					CellTemplate = CellDataTemplate,
					Table = view.Table,
					IsReadOnly = column.IsReadOnly
				};

				if (IsCustomTable != null && IsCustomTable.Value && column.IsReadOnly)
				{
					templateColumn.CellTemplate = CellDataTemplateReadOnlyForCustomTable;
				}

				if (view.UpdatedWidth.ContainsKey(column.ColumnName))
				{
					templateColumn.Width = view.UpdatedWidth[column.ColumnName];
				}

				if (view.Table.IsSystem)
				{
					templateColumn.IsReadOnly = true;
				}
				else
				{
					if (lookupConfig != null)
					{
						// A null result from the lookup configuration, or a column type that is
						// not listed in the switch, falls through to the data-type templates
						// below.
						MsiXmlColumn msiColumn = lookupConfig[view.Table.TableName, column.ColumnName];
						if (msiColumn != null)
						{
							switch (msiColumn.ColumnType)
							{
								case MsiXmlColumnType.Guid:
									templateColumn.CellEditingTemplate = GuidDataTemplate;
									templateColumn.IsGuid = true;
									Columns.Add(templateColumn);
									// Configured columns are added here and skip the rest of the
									// loop, including the width copied from the previous column
									// set.
									continue;
								case MsiXmlColumnType.Numeric:
									templateColumn.CellEditingTemplate = NumericDataTemplate;
									Columns.Add(templateColumn);
									continue;
								case MsiXmlColumnType.AttributesMask:
									templateColumn.CellEditingTemplate = MaskedAttributesDataTemplate;
									templateColumn.MaskedAttributeCollection =
										LookupHelper.GenerateMaskedAttributesCollection(msiColumn.AttributeGroups);
									Columns.Add(templateColumn);
									continue;
								case MsiXmlColumnType.Lookup:

									if (msiColumn.References == null)
									{
										continue;
									}

									templateColumn.CellEditingTemplate = LookupDataTemplate;
									Columns.Add(templateColumn);
									continue;
								case MsiXmlColumnType.SpecialLookup:
									if (msiColumn.References == null)
									{
										continue;
									}

									templateColumn.CellEditingTemplate = SpecialLookupDataTemplate;
									Columns.Add(templateColumn);
									continue;
							}
						}
					}

					//Smart Edit
					if (column.SoftValidationColumnType == SoftValidation.ValidationColumnType.Identifier ||
						column.SoftValidationColumnType == SoftValidation.ValidationColumnType.Column)
					{
						// The Identifier and Column soft-validation types take precedence over the
						// data type; a column whose data type is not matched below gets no editing
						// template.
						templateColumn.CellEditingTemplate = IntelliSenceDataTemplate;
					}
					else if (column.DataType == typeof(short))
					{
						templateColumn.CellEditingTemplate = ShortDataTemplate;
					}
					else if (column.DataType == typeof(int))
					{
						templateColumn.CellEditingTemplate = IntegerDataTemplate;
					}
					else if (column.DataType == typeof(string))
					{
						templateColumn.CellEditingTemplate = StringDataTemplate;
					}
					else if (column.DataType == typeof(MsiBinary))
					{
						templateColumn.CellEditingTemplate = BinaryDataTemplate;
					}
				}

				//Берем ширину столбца из прошлой таблицы
				DataGridColumn lastColumn = lastColumnsDefinition == null
				                            	? null
				                            	: lastColumnsDefinition.FirstOrDefault(col =>
				                            	                                       col.Header ==
				                            	                                       templateColumn.Header);
				// A width from the previous column set with the same header overrides the width
				// taken from UpdatedWidth above.
				if (lastColumn != null)
				{
					templateColumn.Width = lastColumn.Width;
				}

				Columns.Add(templateColumn);
			}

			//EXP-7326 Fix with fixed column width
			if (CurrentItem == null)
			{
				CurrentItem = new object();
			}

			// Enum.GetName yields the member name, so the table name is compared with names such
			// as "File" or "Media"; a Media table gets TargetPath first and then SourcePath.
			if (view.Table.TableName == Enum.GetName(typeof(MsiStandardTables), MsiStandardTables.File) ||
				view.Table.TableName == Enum.GetName(typeof(MsiStandardTables), MsiStandardTables.Media) ||
				view.Table.TableName == Enum.GetName(typeof(MsiStandardTables), MsiStandardTables.Component) ||
				view.Table.TableName == Enum.GetName(typeof(MsiStandardTables), MsiStandardTables.Icon))
			{
				MsiTemplateColumn targetPathCol = GenerateTargetPathColumn();
				if (targetPathCol != null)
				{
					Columns.Add(targetPathCol);
				}
			}

			if (view.Table.TableName == Enum.GetName(typeof(MsiStandardTables), MsiStandardTables.Media))
			{
				MsiTemplateColumn sourcePathCol = GenerateSourcePathColumn();
				if (sourcePathCol != null)
				{
					Columns.Add(sourcePathCol);
				}
			}
		}

		/// <summary>
		/// Sort state is captured column by column before ItemsSource is replaced, and for custom
		/// tables the same directions are applied again to the columns and the default collection
		/// view. This matches by index, so it relies on the column list being unchanged; any
		/// failure cancels the edit.
		/// </summary>
		private void SetItemsSource(MsiTableView view)
		{
			try
			{
				CommitEdit();

				var sortedColumns = (from x in Columns select new {x.SortMemberPath, x.SortDirection}).ToArray();

				ItemsSource = view;
				if (IsCustomTable != null && IsCustomTable.Value)
				{
					ICollectionView customCollectionView = CollectionViewSource.GetDefaultView(ItemsSource);
					customCollectionView.SortDescriptions.Clear();
					for (int i = 0; i < Columns.Count; i++)
					{
						Columns[i].SortDirection = sortedColumns[i].SortDirection;
						if (sortedColumns[i].SortDirection != null)
						{
							customCollectionView.SortDescriptions.Add(new SortDescription(sortedColumns[i].SortMemberPath,
							                                                              (sortedColumns[i].SortDirection).
							                                                              	Value));
						}
					}
				}
			}
			catch (Exception)
			{
				CancelEdit();
			}
		}

		private void RowMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				SelectedItem = ((DataGridRow) sender).DataContext;
			}
		}

		/// <summary>
		/// After every measure pass, binding groups are cleared from the grid and from each
		/// realized row; OfType skips items that have no container.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			Size ret = base.MeasureOverride(availableSize);

			ClearBindingGroup();
			return ret;
		}

		private void ClearBindingGroup()
		{
			ItemBindingGroup = null;
			foreach (var cell in Items.Cast<object>().Select(item => ItemContainerGenerator.ContainerFromItem(item))
				.OfType<FrameworkElement>())
			{
				cell.BindingGroup = null;
			}
		}

		/// <summary>
		/// The table may raise Update from any thread, so the refresh is posted to the UI thread,
		/// and IsReadOnly is kept in step with the MSI's read-only mode.
		/// </summary>
		private void TableUpdate(object sender, EventArgs arg)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					try
					{
						Items.Refresh();
						var view = DataSource as MsiTableView;
						if (view != null)
						{
							IsReadOnly = view.Table.Msi.IsReadOnlyMode;
						}
					}
					catch
					{
						CancelEdit();
					}
				});
		}

		/// <summary>
		/// Commits, rather than cancels, the pending edit, synchronously on the dispatcher thread;
		/// a failure falls back to CancelEdit.
		/// </summary>
		private void Table_CancelEdit(object sender, EventArgs arg)
		{
			try
			{
				Dispatcher.Invoke(new Action(() => CommitEdit()));
			}
			catch (Exception)
			{
				CancelEdit();
			}
		}

		/// <summary>
		/// Добавление слушателей на оповещение об изменении ширины столбца
		/// </summary>
		private void AddListeners()
		{
			// One descriptor for DataGridColumn.ActualWidth is reused to watch every current
			// column for width changes.
			PropertyDescriptor propertyDescriptor = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
			foreach (DataGridColumn column in Columns)
			{
				propertyDescriptor.AddValueChanged(column, ColumnWidthPropertyChanged);
			}
		}

		/// <summary>
		/// Отмечает изменение ширины столбца и подписывается на отпускание кнопки мыши.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ColumnWidthPropertyChanged(object sender, EventArgs e)
		{
			_columnWidthChanging = true;
			//Сигнализируем о том, что хотят изменить ширину колонки
			if (sender != null)
			{
				Mouse.AddPreviewMouseUpHandler(this, BaseDataGrid_MouseLeftButtonUp);
			}
		}

		/// <summary>
		/// Перерисовка таблицы и обновление хранилища ширин колонок если только поменялась их
		/// ширина
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BaseDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_columnWidthChanging && e.OriginalSource is Thumb)
			{
				//Сигнализируем о том, что ширина колонок либо перерисованна, либо изменилась
				_columnWidthChanging = false;

				//Обновление хранилища
				UpdateColumnWidthStorage();
			}
		}

		/// <summary>
		/// Columns sized Auto are given an absolute width equal to their currently displayed value,
		/// so their widths stay fixed while a cell is edited.
		/// </summary>
		public void FixColumnsWidth()
		{
			Columns.Where(c => c.Width.IsAuto).AsParallel().ForEach(c => c.Width = new DataGridLength(c.Width.DisplayValue));
		}

		/// <summary>
		/// обновление хранилища ширин колонок
		/// </summary>
		public void UpdateColumnWidthStorage()
		{
			Columns.AsParallel().ForEach(c =>
				{
					double width = c.Width.DisplayValue;
					string key = c.Header.ToString();
					if (!_view.UpdatedWidth.ContainsKey(key))
					{
						_view.UpdatedWidth.Add(key, width);
					}
					else
					{
						_view.UpdatedWidth[key] = width;
					}
				});
		}

		/// <summary>
		/// The indexes are clamped to the last row and last column; for example, rowIndex 10 with 4
		/// items becomes 3. A negative row, or an empty item list, makes the request do nothing,
		/// and the column is applied only when SelectedCells has that many cells.
		/// </summary>
		private void TableSetCellFocusEvent(int rowIndex, int columnIndex)
		{
			DispatcherHelper.CheckBeginInvokeOnUI(() =>
			{
				if (rowIndex >= Items.Count)
				{
					rowIndex = Items.Count - 1;
				}

				if (columnIndex >= Columns.Count)
				{
					columnIndex = Columns.Count - 1;
				}

				if (rowIndex < 0 || rowIndex >= Items.Count)
				{
					return;
				}

				SelectedItem = Items[rowIndex];
				if (SelectedCells.Count > columnIndex)
				{
					CurrentCell = SelectedCells[columnIndex];
				}
			});
		}
	}
}
