/*
 * Keeps one script window instance alive by hiding it instead of closing it. The view model's
 * handle exists, and the script and message lists are bound, only while the window is visible.
 * Choosing a script stores it as the view model's selected script and shows its properties.
 * Refresh clears the messages, refreshes the handle and empties the property list.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Plugins;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ActiveScriptingWindow.xaml
    /// </summary>
    public partial class ActiveScriptingWindow
    {
        public ActiveScriptingWindow()
        {
            InitializeComponent();

            // Each resize passes the new size on to SetWindowResized.
            SizeChanged += SaveStateWindowSizeChanged;
            GetWindowSize();
        }

        /// <summary>
        /// Cancels the close so the same instance can be shown again, because WPF throws when a
        /// closed window is shown. It also clears IsWindowShowing so the view model knows the
        /// window is gone.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            // Hiding raises IsVisibleChanged with false, which releases the handle and detaches
            // the lists.
            Visibility = Visibility.Hidden;
            var viewModel = DataContext as ActiveScriptingViewModel;
            if (viewModel != null)
                viewModel.IsWindowShowing = false;

            if (Owner != null)
            {
                Owner.Focus();
            }

            e.Cancel = true;
        }

        private void lwScripts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as ActiveScriptingViewModel;
            // When the lists have been detached the item count is 0, so SelectedScript keeps its
            // last value.
            if (lwScripts.Items.Count <= 0)
                return;
            if (viewModel == null)
                return;

            // The index is used directly on Scripts, which relies on lwScripts being bound to that
            // same collection. Index -1 means nothing is selected.
            viewModel.SelectedScript = lwScripts.SelectedIndex != -1 ? viewModel.Scripts[lwScripts.SelectedIndex] : null;

            // Clearing the selection leaves the previous properties on screen.
            if (viewModel.SelectedScript != null)
            {
                FieldsListBox.ItemsSource = viewModel.SelectedScript.Properties;
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool)e.NewValue;
            var viewModel = DataContext as ActiveScriptingViewModel;

            if (viewModel == null)
                return;

            if (isVisible)
            {
                // The handle is created before the collections are attached, and on hide it is
                // released before they are detached.
                viewModel.CreateHandle();
                lwScripts.ItemsSource = viewModel.Scripts;
                lwErrorsList.ItemsSource = viewModel.Messages;
            }
            else
            {
                viewModel.ReleaseHandle();
                lwScripts.ItemsSource = null;
                lwErrorsList.ItemsSource = null;
                FieldsListBox.ItemsSource = null;
            }
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ActiveScriptingViewModel;
            if (viewModel == null)
                return;

            // Messages are cleared first so that only messages produced by this refresh remain.
            // The field list is emptied because it still shows the script that was selected before
            // the refresh.
            viewModel.Messages.Clear();
            viewModel.RefreshHandle();
            FieldsListBox.ItemsSource = null;
        }

        #region protected

        protected void SaveStateWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetWindowResized(e.NewSize);
        }

        protected void GetWindowSize()
        {
        }

        protected void SetWindowResized(Size size)
        {
        }

        #endregion
    }
}
