/*
 * Mode selection window that closes when its SelectModeViewModel raises RequestClose; a close
 * started any other way, such as by the user, shuts down the whole application with exit code 0.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Docu_Generator.ViewModel;


namespace Docu_Generator.View
{
    /// <summary>
    /// Interaction logic for SelectModeView.xaml
    /// </summary>
    public partial class SelectModeView
    {
        readonly SelectModeViewModel viewModel = new SelectModeViewModel();
        Boolean isCloseByViewModel;

        public SelectModeView()
        {
            InitializeComponent();

            DataContext = viewModel;
            viewModel.RequestClose += delegate
            {
                // Set before the queued Close runs, so WindowClosing lets that close through.
                isCloseByViewModel = true;
                this.Dispatcher.BeginInvoke((Action)Close);
            };
        }

        void WindowClosing(object sender, CancelEventArgs e)
        {
            if (isCloseByViewModel)
            {
                e.Cancel = false;
            }
            else
            {
                Application.Current.Shutdown(0);
            }
        }
    }
}
