namespace Tordadex.MsiEditor.Wpf.Views
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using Tordadex.MsiEditor.Wpf.Helpers;
    using Tordadex.MsiEditor.Wpf.ViewModels;

    /// <summary>
    ///     Interaction logic for AddFilesWindow.xaml
    /// </summary>
    public partial class AddFilesWindow
    {
        #region Constructors

        public AddFilesWindow()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hands keyboard focus back to the owner as this window closes; a window with no owner
        /// skips this.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.Owner != null)
            {
                this.Owner.Focus();
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Windows loaded event
        /// </summary>
        /// <param name="sender">
        /// sender
        /// </param>
        /// <param name="e1">
        /// e1
        /// </param>
        private void WindowLoaded(object sender, RoutedEventArgs e1)
        {
            // DataContext must already be an AddFilesViewModel when Loaded fires, or this cast
            // throws.
            var vm = (AddFilesViewModel)this.DataContext;
            vm.WindowClose += (s, e) => this.Close();
        }

        /// <summary>
        /// Windows content is rendered event
        /// </summary>
        /// <param name="sender">
        /// sender
        /// </param>
        /// <param name="e">
        /// e
        /// </param>
        private void WindowContentRendered(object sender, EventArgs e)
        {
            var vm = (AddFilesViewModel)this.DataContext;
            if (vm.ExecutedCommandOnShowForm != null)
            {
                // Runs on first render, so the window is already visible when the startup command
                // begins.
                DispatcherHelper.CheckBeginInvokeOnUI(
                    () =>
                    {
                        vm.ExecutedCommandOnShowForm.Execute(null);
                    });
            }
        }

        #endregion
    }
}
