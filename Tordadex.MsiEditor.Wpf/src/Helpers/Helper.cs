/*
 * Gathers UI helpers for the editor. They run work on a background task while the main window
 * shows a busy state, search the WPF visual tree, copy styles, show a modal message window, and
 * read or write single MSI table cells by key. The async helpers capture the UI synchronization
 * context, so they must be called from the UI thread. Their continuation runs there: it reloads
 * table filters and layouts, clears the busy flags and then calls the caller's callback. Row
 * additions and removals go through each table's UndoRedoHistory.
 */
namespace Tordadex.MsiEditor.Wpf.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Configuration;
    using Tordadex.MsiEditor.Lookup;
    using Tordadex.MsiEditor.Lookup.LookupMaps;
    using Tordadex.MsiEditor.Lookup.MsiStandartTables;
    using Tordadex.MsiEditor.UndoRedo;
    using Tordadex.MsiEditor.Wpf.ViewModels;

    public static class Helper
    {
        public const string NullValue = "<null>";
        public const string BinaryValue = "<binary>";

        /// <summary>
        /// Executes an Action inside Task
        /// </summary>
        /// <param name="action">Action to Execute</param>
        /// <param name="onFinishedAction">Action that needs to be executed after executing previous Action</param>
        /// <param name="taskCancelToken">TaskCancelToken to which the action should be canceled</param>
        public static void AsyncBusyAction(Action action, Action<Task> onFinishedAction = null, CancellationTokenSource taskCancelToken = null)
        {
            // Needs a thread with a synchronization context, normally the UI thread; otherwise
            // FromCurrentSynchronizationContext throws InvalidOperationException.
            var taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            GeneralConfig.MainWindowViewModel.IsBusy = true;
            // The token only stops the action from starting if cancellation comes first, because
            // the action itself is never given the token. The continuation has no
            // TaskContinuationOptions, so it runs after success, fault and cancellation alike and
            // passes t on for the callback to inspect.
            Task.Factory.StartNew(action, taskCancelToken != null ? taskCancelToken.Token : default(CancellationToken))
                   .ContinueWith(
                        t =>
                            {
                                // This check is needed because UpdateTablesLayout reads
                                // CurrentView.TablesTab without testing it. Filters of all tables
                                // are reloaded before the layout refresh.
                                if (GeneralConfig.MainWindowViewModel.CurrentView != null && GeneralConfig.MainWindowViewModel.CurrentView.TablesTab != null)
                                {
                                    foreach (var table in GeneralConfig.MainWindowViewModel.CurrentView.Msi.Tables)
                                    {
                                        table.ReloadFilters();
                                    }

                                    UpdateTablesLayout();
                                }

                                GeneralConfig.MainWindowViewModel.IsBusy = false;
                                if (onFinishedAction != null)
                                {
                                    onFinishedAction(t);
                                }

                                if (taskCancelToken != null)
                                {
                                    // The source is disposed after the callback, so it must not be
                                    // used once the task has ended.
                                    taskCancelToken.Dispose();
                                }
                            },
                        taskScheduler);
        }

        /// <summary>
        /// Executes an Action inside Task and shows BusyIndicator with Message
        /// </summary>
        /// <param name="message">Message which will appear in BusyIndicator</param>
        /// <param name="action">Action to Execute</param>
        /// <param name="onFinishedAction">Action that needs to be executed after executing previous Action</param>
        /// <param name="withCancel">Option which specifies whether Task can be canceled</param>
        public static void AsyncActionWithProgress(string message, Action action, Action<Task> onFinishedAction = null, bool withCancel = false)
        {
            // A token source is created on every call and handed to AsyncBusyAction, which
            // disposes it at the end, even when withCancel is false.
            var cancelSource = new CancellationTokenSource();

            GeneralConfig.MainWindowViewModel.BusyBoxMessage = message;
            if (withCancel)
            {
                GeneralConfig.MainWindowViewModel.IsCancelButtonVisible = true;
                // The cancel button requests cancellation and hides the loading overlay at once,
                // without waiting for the task to end. The completion callback sets IsLoading to
                // false again later.
                GeneralConfig.MainWindowViewModel.DoCancelAction = () =>
                    {
                        cancelSource.Cancel();
                        GeneralConfig.MainWindowViewModel.IsLoading = false;
                    };
            }
            GeneralConfig.MainWindowViewModel.IsLoading = true;

            AsyncBusyAction(
                action,
                t =>
                {
                    GeneralConfig.MainWindowViewModel.IsLoading = false;
                    if (onFinishedAction != null)
                    {
                        onFinishedAction(t);
                    }
                }, cancelSource);
        }

        /// <summary>
        /// Adds a row by running the insert command of a new MsiTableViewModel bound to the named
        /// table. If the package has no such table, a 500 by 180 error window with translated texts
        /// is shown instead.
        /// </summary>
        public static void NewTableEntry(string tableName, Msi currentMsi)
        {
            if (currentMsi.Tables[tableName] != null)
            {
                var viewModel = new MsiTableViewModel();
                viewModel.Table = currentMsi.Tables[tableName];
                viewModel.InsertRowCommand.Execute(null);
            }
            else
            {
                ShowWindowInformation(TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Error"), TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("Close"), TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowTableNotExistWarningMessage"), 500, 180);
            }
        }

        /// <summary>
        /// Gets top level feature name
        /// </summary>
        /// <param name="currentMsi">Parameter for finding top level feature</param>
        /// <returns></returns>
        public static string GetTopLevelFeatureinFeatureTreeView(Msi currentMsi)
        {
            // Returns the name of the first child of the feature tree's first root item, not the
            // root itself. Returns an empty string when either one is missing.
            FeatureTreeItem item = currentMsi.LookupMaps.FeatureMap.FeatureTree.FirstOrDefault();

            if (item != null)
            {
                TreeItemBase nextItem = ((TreeItemBase)item).Children.FirstOrDefault();

                if (nextItem != null)
                {
                    return nextItem.Name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Called only after CurrentView and TablesTab have been checked. It refreshes the selected
        /// table and also the Validation table when the package has one.
        /// </summary>
        private static void UpdateTablesLayout()
        {
            if (GeneralConfig.MainWindowViewModel.CurrentView.TablesTab.SelectedTable != null)
            {
                GeneralConfig.MainWindowViewModel.CurrentView.TablesTab.SelectedTable.Table.UpdateLayout();
            }

            MsiTable table = GeneralConfig.MainWindowViewModel.CurrentView.Msi.Tables[MsiStandardTables.Validation];

            if (table != null)
            {
                table.UpdateLayout();
            }
        }

        #region Copy Style

        /// <summary>
        /// Builds a new, unsealed style with the same target type. It shares the original's setter
        /// and trigger objects and its Resources dictionary rather than cloning them, and BasedOn
        /// is not copied. Every entry in Setters must be a Setter, because Cast throws on any other
        /// setter kind.
        /// </summary>
        public static Style CopyWpfStyle(Style style)
        {
            var newStyle = new Style(style.TargetType);

            foreach (Setter item in style.Setters.Cast<Setter>())
            {
                newStyle.Setters.Add(item);
            }

            foreach (var item in style.Triggers)
            {
                newStyle.Triggers.Add(item);
            }

            newStyle.Resources = style.Resources;

            return newStyle;
        }
        #endregion Copy Style

        #region Get Childs

        /// <summary>
        /// Walks up the visual tree recursively, starting from the parent, so the element itself is
        /// never returned. Returns null when the root is reached without a match.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(dependencyObject);
            if (parent == null)
            {
                return default(T);
            }

            var tObj = parent as T;
            return tObj ?? FindAncestor<T>(parent);
        }

        /// <summary>
        /// Depth-first search below parent for a descendant of type T, matched by Name as well when
        /// childName is given. With an empty childName, the first T found is returned. Returns null
        /// when parent is null or nothing matches.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : DependencyObject
        {
            // Confirm parent is not null
            if (parent == null)
            {
                return default(T);
            }

            T foundChild = default(T);

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // if the child is found in wrong type, try again
                var typeChild = child as T;
                if (typeChild == null)
                {
                    foundChild = FindChild<T>(child, childName);

                    // if the child is found, break so we do not overwrite the found child.
                    if (foundChild != null)
                    {
                        break;
                    }

                    continue;
                }

                // If the child's childName is set for search, check if it is the one we want.
                if (!string.IsNullOrEmpty(childName))
                {
                    // A child of type T whose Name differs is skipped without searching its
                    // descendants, so a named match nested inside another T is not found.
                    var frameworkChild = child as FrameworkElement;

                    // If the child's childName is of the request, that is the droid we're looking for
                    if (frameworkChild != null && frameworkChild.Name == childName)
                    {
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Tests all direct children before descending, then searches each child's subtree in
        /// order. As a result, a T directly under element is preferred over a deeper one in an
        /// earlier branch. The element itself is not tested.
        /// </summary>
        public static T FindFirstChild<T>(this FrameworkElement element) where T : FrameworkElement
        {
            int count = VisualTreeHelper.GetChildrenCount(element);

            var childs = new FrameworkElement[count];

            for (int i = 0; i < count; i++)
            {
                var ch = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                // A child that is not a FrameworkElement is stored as null, and its subtree is
                // never searched.
                childs[i] = ch;

                // | this condition is important | !!!
                if (ch is T)
                {
                    return (T)ch;
                }
            }

            for (int i = 0; i < count; i++)
            {
                if (childs[i] != null)
                {
                    T ch = FindFirstChild<T>(childs[i]);
                    if (ch != null)
                    {
                        return ch;
                    }
                }
            }

            return null;
        }

        #endregion Get Childs

        /// <summary>
        /// Returns the text of fieldName in the row whose key string equals keysValues. Returns
        /// null when fieldName is empty or when the table or row is missing.
        /// </summary>
        public static string GetCellText(Msi msi, string tableName,  string keysValues, string fieldName)
        {
            string returnedValue = null;

            if (string.IsNullOrEmpty(fieldName))
            {
                return returnedValue;
            }

            MsiRow row = GetMsiRow(msi, tableName, keysValues);
            if (row != null)
            {
                returnedValue = row[fieldName].ToString();
            }

            return returnedValue;
        }

        /// <summary>
        /// Shows a modal, fixed-size window owned by the main window and blocks until the window is
        /// closed. width and heigth set both the size and the minimum size.
        /// </summary>
        public static void ShowWindowInformation(string title, string buttonName, string message, int width, int heigth, List<string> errList = null, bool isShowLogPath = false)
        {
            ErrorViewModel vm = ErrorViewModel.Create(title, buttonName, message, errList);
            var form = new Views.ErrorWindow
            {
                Owner = GeneralConfig.MainWindow,
                DataContext = vm,
                Width = width,
                MinWidth = width,
                Height = heigth,
                MinHeight = heigth,
                ResizeMode = ResizeMode.NoResize,
                IsShowLogPath = isShowLogPath
            };
            form.ShowDialog();
        }

        /// <summary>
        /// Sets value of the cell in the msi file
        /// </summary>
        public static bool SetCellText(Msi msi, string tableName, string keysValues, string fieldName, string value, bool addRemove)
        {
            // Returns true only when the table changed, so an unchanged value returns false. When
            // addRemove is set, a non-empty value for a missing row creates that row and an empty
            // value removes an existing row. Otherwise the existing cell is overwritten.
            if (string.IsNullOrEmpty(fieldName))
            {
                return false;
            }

            MsiRow row = GetMsiRow(msi, tableName, keysValues);

            if (addRemove && row == null && !string.IsNullOrEmpty(value))
            {
                MsiTable table = msi.Tables[tableName];
                // New rows can only be made for tables with one key column and two columns in all.
                // keysValues goes to column 0 and value to column 1, whatever fieldName says.
                // Example: keysValues "A" with value "1" gives the row ["A", "1"].
                if (table == null || table.KeyColumnsCount != 1 || table.Columns.Count != 2)
                {
                    return false;
                }

                row = table.NewRow();
                row[0] = keysValues;
                row[1] = value;

                var operation = new AddRowOperation(row);
                // The operation is first recorded in the table's undo history and then applied.
                table.UndoRedoHistory.Do(operation);
                operation.Do();

                return true;
            }

            if (row == null)
            {
                return false;
            }

            if (string.Equals(row[fieldName].ToString(), value))
            {
                return false;
            }

            if (addRemove && string.IsNullOrEmpty(value))
            {
                RemoveRow(row);

                return true;
            }

            row[fieldName] = value;
            row.Table.UpdateLayout();

            return true;
        }

        /// <summary>
        /// Removes a row by recording a RemoveRowOperation in its table's undo history and then
        /// applying it.
        /// </summary>
        public static void RemoveRow(MsiRow row)
        {
            var operation = new RemoveRowOperation(row);
            row.Table.UndoRedoHistory.Do(operation);
            operation.Do();
        }

        /// <summary>
        /// Finds a row by its key string in the table's DictionaryOfRows. An empty name, a null
        /// msi, a missing table or an unknown key each yield null.
        /// </summary>
        private static MsiRow GetMsiRow(Msi msi, string tableName, string keysValues)
        {
            if (string.IsNullOrEmpty(tableName) || string.IsNullOrEmpty(keysValues) || msi == null)
            {
                return null;
            }

            MsiTable table = msi.Tables[tableName];

            if (table == null)
            {
                return null;
            }

            if (!table.Rows.DictionaryOfRows.ContainsKey(keysValues))
            {
                return null;
            }

            MsiRow row = table.Rows.DictionaryOfRows[keysValues];

            return row;
        }
    }
}
