using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// The main window: menu, tabs of the open package, status line; the busy box
    /// (EllipseAnimation) shows while the model is loading.
    /// </summary>
    public partial class MainWindowView : Window
    {
        private EllipseAnimation busyBox;

        public MainWindowView()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) =>
                {
                    var viewModel = e.NewValue as MainWindowViewModel;
                    if (viewModel != null)
                    {
                        viewModel.PropertyChanged += OnViewModelPropertyChanged;
                    }
                };
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsLoading")
            {
                return;
            }

            if (((MainWindowViewModel)sender).IsLoading)
            {
                if (busyBox == null)
                {
                    busyBox = new EllipseAnimation(this) { Owner = this, DataContext = sender };
                }

                busyBox.Show();
            }
            else if (busyBox != null)
            {
                busyBox.Hide();
            }
        }

        /// <summary>
        /// An entry or a point the user picks in the history panel: the package goes to that
        /// point of its history. The operations list shows Current and leaves it to this handler.
        /// </summary>
        private void HistorySelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = ((ListBox)sender).DataContext as MsiViewModel;
            var picked = ((ListBox)sender).SelectedItem as OperationInfo;
            if (viewModel != null && picked != null && picked != viewModel.Current)
            {
                var previous = viewModel.Current;
                viewModel.Current = picked;
                viewModel.SwitchOperation(picked, previous);
            }
        }

        /// <summary>
        /// Closing the window closes the package first, asking about unsaved changes.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            var viewModel = DataContext as MainWindowViewModel;
            e.Cancel = viewModel != null && !viewModel.CloseMsi();
            base.OnClosing(e);
        }
    }
}
