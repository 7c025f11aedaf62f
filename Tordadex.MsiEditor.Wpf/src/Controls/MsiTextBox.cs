/*
 * Text box for editing one cell of an MSI table, working with three kinds of DataContext: a grid
 * row view (MsiRowView), a new-row form field (NewRowViewModel) or a tab cell
 * (CellViewModelForTabs). Each text change hides the previous error, validates the text by the
 * path for its DataContext kind and shows any error in a tooltip below the box, setting
 * IsErrorValue, which also blocks the Return key. OldText holds the value restored on Escape; it
 * is taken on the first change or, for grid rows, when focus arrives. Losing focus in a tab cell
 * with an invalid value restores the cell's old value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Configuration;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.SoftValidation;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    /// <summary>
    /// Text box that validates the value of an msi cell and shows errors in a tooltip
    /// </summary>
    public partial class MsiTextBox : TextBox
    {
        /// <summary>
        /// Set on the first text change and never cleared here, so the automatic selection in
        /// OnTextChanged happens only once per instance.
        /// </summary>
        private bool isModify;
        /// <summary>
        /// Text restored on Escape; null until the first text change or, for grid rows, until focus
        /// sets it from the cell value.
        /// </summary>
        public string OldText { get; set; }

        public MsiTextBox()
        {
            OldText = null;
            // Created up front so ToolTipText is never null in this class; its content is set only
            // when an error is shown.
            ToolTipText = new ToolTip { PlacementTarget = this, Placement = PlacementMode.Bottom };

            VerticalAlignment = VerticalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Center;
        }

        #region IsError

        /// <summary>
        ///     Indicates whether the current text has a validation error
        /// </summary>

        public bool IsErrorValue { get; set; }

        #endregion IsError

        #region ToolTip

        /// <summary>
        ///     Tooltip for the Text property
        /// </summary>

        private ToolTip ToolTipText { get; set; }

        #endregion ToolTip

        #region ColumnMsi

        /// <summary>
        ///     Msi Column of the bound text
        /// </summary>
        private MsiColumn ColumnMsi { get; set; }

        #endregion ColumnMsi

        #region ColumnName

        /// <summary>
        /// Used as the index into the row's table Columns whenever DataContext is an MsiRowView.
        /// </summary>
        public string ColumnName { get; set; }

        #endregion ColumnName

        /// <summary>
        ///     Event firing when the text is changed.
        ///     Validates the text and shows an error tooltip if needed
        /// </summary>
        /// <param name="e">TextChangedEventArgs</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!isModify)
            {
                isModify = true;
                // Selection on the first change: text longer than one character is selected whole,
                // a single character is selected unless OldText is an empty string, and otherwise
                // the caret goes to the end. A null OldText counts as not empty, so a first text
                // of "5" is selected.
                if (Text != null && Text.Length > 1)
                {
                    SelectAll();
                }
                else if (Text != null && Text.Length == 1 && OldText != "")
                {
                    SelectAll();
                }
                else if (Text != null)
                {
                    Select(Text.Length, 0);
                }

                // In a new-row form a single character keeps the caret after it, so the next key
                // typed is appended instead of replacing the selected character.
                if (DataContext is NewRowViewModel && Text != null && Text.Length == 1)
                {
                    Select(Text.Length, 0);
                }
            }

            // The first text seen becomes the revert value if focus has not already set one.
            if (OldText == null)
            {
                OldText = Text;
            }

            // if there is a content for previous tooltip, it is disposed
            DisposeToolTipContent();
            // Each DataContext kind has its own validation path; any other DataContext leaves
            // error empty.
            string error = "";
            if (DataContext is MsiRowView)
            {
                GridValidation(out error);
            }
            else if (DataContext is NewRowViewModel)
            {
                NewFormValidation(out error);
            }
            else if (DataContext is CellViewModelForTabs)
            {
                var cell = DataContext as CellViewModelForTabs;
                ValidateTextBoxValue(Text, cell.IsRequired, cell.IsKeyColumn, cell.Type, cell.Size, out error);
            }
            if (!string.IsNullOrEmpty(error))
            {
                // An error on empty text is displayed only for a NewRowViewModel; for grid rows
                // and tab cells it is not shown. The row's ErrorAvaliable flag then copies
                // IsErrorValue, which SetToolTipConten has just set to true.
                if (!string.IsNullOrEmpty(Text) || DataContext is NewRowViewModel)
                {
                    SetToolTipConten(error);
                    var errorRow = DataContext as MsiRowView;
                    if (errorRow != null)
                    {
                        errorRow.Row.ErrorAvaliable = IsErrorValue;
                    }
                }
            }
            else
            {
                // Reached only when validation found nothing and the text is empty; each context
                // adds its own required-value check here.
                if (string.IsNullOrEmpty(Text))
                {
                    var row = DataContext as MsiRowView;
                    if (row != null)
                    {
                        ColumnMsi = row.Row.Table.Columns[ColumnName];
                        // For grid rows the required message appears only while this box has focus
                        // and the column is marked required.
                        if (ToolTipText.PlacementTarget.IsFocused && ColumnMsi.ColumnInfo.IsRequired)
                        {
                            SetToolTipConten(
                                TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource(
                                    "ErrorValueIsRequired"));
                            row.Row.ErrorAvaliable = IsErrorValue;
                        }
                    }
                    var newRowViewModel = DataContext as NewRowViewModel;
                    if (newRowViewModel != null)
                    {
                        if (newRowViewModel.IsRequired)
                        {
                            // The view-model check needs a non-null Value whose string form is
                            // empty; a null Value shows nothing.
                            if (newRowViewModel.Value != null && string.IsNullOrEmpty(newRowViewModel.Value.ToString()))
                            {
                                SetToolTipConten(
                                    TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource(
                                        "ErrorValueIsRequired"));
                            }
                        }

                    }
                    var cell = DataContext as CellViewModelForTabs;
                    if (cell != null)
                    {
                        if (cell.IsRequired)
                        {
                            if (cell.Value != null && string.IsNullOrEmpty(cell.Value.ToString()))
                            {
                                SetToolTipConten(
                                    TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource(
                                        "ErrorValueIsRequired"));
                            }
                        }

                    }
                }
            }

            // Runs last so TextChanged handlers see the updated IsErrorValue and tooltip state.
            base.OnTextChanged(e);
        }
        protected override void OnGotFocus(RoutedEventArgs routedEventArgs)
        {
            // Only records the value to revert to; the base handler is not called.
            SetOldValueOnFocus();

        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Restoring OldText raises OnTextChanged, so the restored text is validated again.
                Text = OldText;
            }
            base.OnKeyDown(e);
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Return is marked handled while the text has an error, so it goes no further until
            // the error is cleared.
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (IsErrorValue)
                {
                    e.Handled = true;
                }
            }
        }

        #region Validation
        public void ValidateTextBoxValueForNewRowViewModel(string value, NewRowViewModel dataContext, out string errorText)
        {
            var isRequired = dataContext.IsRequired;
            var isKeyColumn = dataContext.IsKeyColumn;
            var type = dataContext.Type;
            var SoftValidationColumnType = dataContext.SoftValidationColumnType;

            // An empty value falls back to the view model's Value; a Value that is not a string
            // becomes null here.
            string actualValue = (string.IsNullOrEmpty(value) ? dataContext.Value : value) as string;
            if (isRequired)
            {

                // The literal text "<null>" counts as missing for a required field.
                if (string.IsNullOrEmpty(actualValue) ||
                    actualValue == "<null>")
                {
                    errorText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueIsRequired");
                    return;
                }
            }

            // The soft-validation configuration is built from its XML path on every call;
            // identifier and DefaultDir columns use its checks, all others the simple type checks.
            var softValidationConfig = new SoftValidationConfig(GeneralConfig.SoftValidationConfigXmlPath);
            switch (SoftValidationColumnType)
            {
                case ValidationColumnType.IdentifierColumn:

                    softValidationConfig.ValidateIdentifier(actualValue, out errorText);
                    break;
                case ValidationColumnType.DefaultDirColumn:
                    softValidationConfig.ValidateDefaultDirValue(actualValue, out errorText);
                    break;
                default:
                    ValidateSimpleTypes(actualValue, isKeyColumn, type, dataContext.Size, out errorText);
                    break;
            }
        }
        public void ValidateTextBoxValue(string value, bool isRequired, bool isKeyColumn, Type type, int size, out string errorText)
        {
            // Checks the required flag first, then the value against its column type

            if (isRequired)
            {
                // Same required rule as the new-row variant but on the given value alone, with no
                // fallback to a view-model value.
                if (string.IsNullOrEmpty(value) ||
                    value == "<null>")
                {
                    errorText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueIsRequired");
                    return;
                }
            }

            ValidateSimpleTypes(value, isKeyColumn, type, size, out errorText);
        }

        public void ValidateSimpleTypes(string value, bool isKeyColumn, Type type, int size, out string errorText)
        {
            // Starts empty, so any case not caught below, including types other than those tested,
            // means valid. Empty text is always valid for the numeric types; the required rule is
            // left to the callers.
            errorText = string.Empty;
            #region Validating for short type
            if (type == typeof(short))
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                // A true result from CheckIntForChars is treated as "not a number".
                if (ValidationHelper.CheckIntForChars(value))
                {
                    errorText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueNotNum");
                    return;
                }

                // The int check separates too-large from malformed: "40000" parses as int but not
                // short and gets the greater-than-short message.
                bool isInt = ValidationHelper.CheckNumForType(value, typeof(int));
                bool isShort = ValidationHelper.CheckNumForType(value, typeof(short));
                if (isInt && !isShort)
                {
                    errorText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueGreaterShort");
                    return;
                }

                if (!isShort)
                {
                    errorText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueIsNotShort");
                    return;
                }
            }
            #endregion Validating for short type

            #region Validating for int type
            if (type == typeof(int))
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                if (ValidationHelper.CheckIntForChars(value))
                {
                    errorText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueNotNum");
                    return;
                }

                // For example "3000000000" fits a long but not an int, so it gets the
                // greater-than-int message rather than the not-an-int one.
                bool isLong = ValidationHelper.CheckNumForType(value, typeof(long));
                bool isInt = ValidationHelper.CheckNumForType(value, typeof(int));
                if (isLong && !isInt)
                {
                    errorText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueGreaterInt");
                    return;
                }

                if (!isInt)
                {
                    errorText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueIsNotInt");
                    return;
                }
            }
            #endregion Validating for int type

            #region Validating for long type
            if (type == typeof(long))
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }

                if (ValidationHelper.CheckIntForChars(value))
                {
                    errorText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueNotNum");
                    return;
                }

                bool isLong = ValidationHelper.CheckNumForType(value, typeof(long));
                if (!isLong)
                {

                    errorText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueNotLong");
                    return;
                }
            }
            #endregion Validating for long type

            #region Validating for string type

            if (type == typeof(string))
            {
                // Duplicate-key check, done only for key columns of string type.
                var rowView = DataContext as MsiRowView;
                if (isKeyColumn)
                {
                    if (DataContext is MsiRowView)
                    {
                        var msiRow = rowView.Row;
                        var table = rowView.Row.Table;
                        var keys = msiRow.Keys;
                        // Copies the current key values into oldKeys, then puts the typed value
                        // into this column's slot of keys to build the candidate key.
                        var oldKeys = new object[msiRow.Keys.Length];
                        for (int i = 0; i < keys.Length; i++)
                        {
                            oldKeys[i] = keys[i];
                        }

                        keys[table.KeyColumns.IndexOf(table.Columns[ColumnName])] = value;
                        // "<null>" is copied into oldKeys as well, so that slot never counts as
                        // changed.
                        if (value == "<null>")
                        {
                            oldKeys[table.KeyColumns.IndexOf(table.Columns[ColumnName])] = value;
                        }

                        // A row is looked up only when some slot differs, so keeping a key at its
                        // current value never reports the row as clashing with itself. With keys
                        // ("A","B") and "C" typed in the second column, the lookup uses the key
                        // built from ("A","C").
                        for (int i = 0; i < keys.Length; i++)
                        {
                            if (oldKeys[i].ToString() != keys[i].ToString())
                            {
                                var sameRow = table.Rows.GetByKeys(MsiRow.GetDictionaryKey(keys));
                                if (sameRow != null)
                                {
                                    errorText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource(
                                        "ErrorValueSameName");
                                }
                            }
                        }
                    }
                    else
                    {
                        if (DataContext is NewRowViewModel)
                        {
                            var newRowViewModel = DataContext as NewRowViewModel;
                            // The new row's key joins the values of all key fields with "." and is
                            // checked against the table's rows by that string.
                            var newKey = string.Join(".", newRowViewModel.NewRowViewModels.Where(x => x.IsKeyColumn).Select(x => x.Value));
                            if (newRowViewModel.Table.Rows.DictionaryOfRows.ContainsKey(newKey))
                            {
                                errorText =
                                    TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueSameName");
                            }
                        }
                    }


                }
            }
            #endregion Validating for string type

            #region Validate for binary type


            // Only the literal text "<null>" is rejected for binary columns.
            if (type == typeof(MsiBinary) && value == "<null>" && !string.IsNullOrEmpty(value))
            {
                errorText = TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueIsNull");
                return;
            }

            #endregion
        }

        private void GridValidation(out string errorText)
        {
            errorText = "";
            var rowView = DataContext as MsiRowView;
            if (rowView != null)
            {
                // Inside a CellControl or Grid the column is looked up by ColumnName on every
                // call; elsewhere a column found by an earlier call is kept.
                var cell = this.Parent as CellControl;
                if (cell != null)
                {
                    ColumnMsi = rowView.Row.Table.Columns[ColumnName];
                }

                if (Parent is Grid)
                {
                    ColumnMsi = rowView.Row.Table.Columns[ColumnName];
                }

                // searching the column whose value matches the old text
                if (ColumnMsi == null)
                {
                    // Fallback search over columns from index Keys.Length on: the first whose
                    // value string equals OldText, or whose value is DBNull when OldText is
                    // "<null>", is taken. If none matches, the loop ends on the last column; if
                    // there are no such columns, ColumnMsi stays null and nothing is validated.
                    for (int i = rowView.Row.Keys.Length; i < rowView.Row.Table.Columns.Count; i++)
                    {
                        ColumnMsi = rowView.Row.Table.Columns[i];
                        object value = rowView[i].Value;
                        if (OldText.Equals(value.ToString()) || OldText.Equals("<null>") && value == DBNull.Value)
                            break;
                    }
                }

                if (ColumnMsi != null)
                {
                    ValidateTextBoxValue(Text, ColumnMsi.ColumnInfo.IsRequired, ColumnMsi.IsKeyColumn, ColumnMsi.ColumnInfo.Type, ColumnMsi.ColumnInfo.Size, out errorText);
                }
                // IsErrorValue is still false here because OnTextChanged cleared it; OnTextChanged
                // sets the flag again if it then shows an error.
                rowView.Row.ErrorAvaliable = IsErrorValue;
            }
        }
        private void NewFormValidation(out string errorText)
        {
            errorText = "";
            var newRowViewModel = DataContext as NewRowViewModel;
            if (newRowViewModel == null)
            {
                return;
            }

            ValidateTextBoxValueForNewRowViewModel(Text, newRowViewModel, out errorText);

            // Always writes back, so an empty result clears any earlier error on the view model.
            newRowViewModel.ErrorText = errorText;
        }

        private void CellViewModelForTabsOnLostFocus(CellViewModelForTabs newCell, RoutedEventArgs e)
        {
            string error;
            // Validates the view model's Value rather than Text; on failure the value reverts to
            // OldValue and the tooltip is hidden before the base lost-focus handling runs.
            ValidateTextBoxValue(newCell.Value == null ? null : newCell.Value.ToString(), newCell.IsRequired, newCell.IsKeyColumn, newCell.Type, newCell.Size, out error);

            if (!string.IsNullOrEmpty(error))
            {
                newCell.Value = newCell.OldValue;
                DisposeToolTipContent();
            }
            base.OnLostFocus(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Tab cells and grid rows each get their own handling; for any other DataContext,
            // new-row fields included, nothing runs, not even the base handler.
            var cellViewModelForTabs = DataContext as CellViewModelForTabs;
            if (cellViewModelForTabs != null)
            {
                CellViewModelForTabsOnLostFocus(cellViewModelForTabs, e);
            }
            else
            {
                var rowView = DataContext as MsiRowView;
                if (rowView != null)
                {
                    MsiRowViewOnLostFocus(rowView, e);
                }
            }
        }

        private GroupOperation GetUpdateLinkedRowsOperation(MsiRow msiRow, string oldKey, string newKey,
            IEnumerable<MsiRowLink> rowLinks)
        {
            // Materialises the links once; no links gives null rather than an empty group.
            var rowLinksArray = rowLinks as MsiRowLink[] ?? rowLinks.ToArray();
            if (!rowLinksArray.Any())
            {
                return null;
            }

            // Each link gets an edit of its Target column from oldKey to newKey; all of them are
            // combined into one GroupOperation labelled "Update Rows" for the row's table and
            // flagged to run from a separate thread.
            var operations =
                rowLinksArray.Select(
                    rowLink =>
                        new EditCellOperation(rowLink.Row, rowLink.Row.Table.Columns[rowLink.Target], oldKey, newKey));

            var groupOperation = new GroupOperation(operations, msiRow.Table.Msi, "Update Rows",
                msiRow.Table.TableName, new List<string>(), null);
            groupOperation.RunFromSeparateThread = true;

            return groupOperation;
        }
        #endregion

        #region ToolTips

        /// <summary>
        ///     Sets tooltip content and shows it
        /// </summary>
        /// <param name="text">Text that will be placed on the tooltip</param>
        private void SetToolTipConten ( string text )
        {
            // Showing any message also marks the text as being in error.
            ToolTipText.Content = text;
            ToolTipText.IsOpen = true;
            IsErrorValue = true;
        }

        /// <summary>
        /// Dispose tooltip content and sets it hide
        /// </summary>
        private void DisposeToolTipContent ()
        {
            // Hides the tooltip and clears the error flag; the old message stays in Content until
            // it is replaced.
            IsErrorValue = false;
            ToolTipText.IsOpen = false;
        }

        private void AnimateToolTip ()
        {
            // Fades the tooltip's Opacity from 100 to 0 over 1500 ms.
            var animation = new DoubleAnimation( 100.0, 0, new Duration( new TimeSpan( 0, 0, 0, 0, 1500 ) ) );
            var storyboard = new Storyboard();
            storyboard.Children.Add( animation );
            Storyboard.SetTargetProperty( animation, new PropertyPath( OpacityProperty ) );
            ToolTipText.BeginStoryboard( storyboard );
        }

        #endregion ToolTips   

        #region Edit screen events

        /// <summary>
        ///     Sets the old value (String of value in MsiRowView) to OldText property
        /// </summary>
        private void SetOldValueOnFocus ()
        {
            var rowView = DataContext as MsiRowView;
            if (rowView == null)
            {
                return;
            }

            // Reads the cell at the column's IndexOf position; a DBNull cell gives an empty
            // OldText, since DBNull.ToString returns an empty string, so Escape then restores
            // empty text.
            MsiColumn column = rowView.Row.Table.Columns[ColumnName];
            object oldValue = rowView[column.IndexOf].Value;
            OldText = oldValue.ToString();
        }

        #endregion Edit screen events
    }
}
