/*
 * Main recording window: it creates a RecordScenarioViewModel, gives it the application dispatcher
 * and the window itself, runs the first-launch check, registers with the taskbar and places itself
 * at the bottom right of the work area. Closing goes through WindowClosing, which lets closes
 * requested by the view model pass, asks for confirmation while screenshots exist, and otherwise
 * shuts the application down.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Docu_Generator.ViewModel;
using Docu_Generator.Controls;
using Docu_Generator.Common;


namespace Docu_Generator.View
{
    public partial class RecordScenarioView
    {
        readonly RecordScenarioViewModel viewModel;
        Object imageDown;
        Boolean isimageMove;
        Boolean isCloseByViewModel;

        public RecordScenarioView()
        {
            InitializeComponent();

            viewModel = new RecordScenarioViewModel();
            viewModel.MainDispatcher = System.Windows.Application.Current.Dispatcher;
            viewModel.WindowObject = this;
            // The flag marks the close as requested by the view model, so WindowClosing skips the
            // confirmation; Close is queued on the dispatcher rather than called inside the event.
            viewModel.RequestClose += delegate
            {
                isCloseByViewModel = true;
                this.Dispatcher.BeginInvoke((Action)Close);
            };
            DataContext = viewModel;
            viewModel.CheckFirstTimeLaunch();

            TaskbarManager.Instance.SetWindow(this);

            // Move window bottom right
            Left = SystemParameters.WorkArea.Right - Width;
            // Example: a work area 1920 wide and 1040 high with a 400 by 300 window gives Left
            // 1520 and Top 740.
            Top = SystemParameters.WorkArea.Height - Height;
        }

        void BorderMouseDown(object sender, MouseButtonEventArgs e)
        {
            SlidingScrollViewer scv = listBox.Template.FindName("scrollviewer", listBox) as SlidingScrollViewer;
            if (scv != null)
            {
                scv.MouseDown(e);
            }

            // Leaving Handled false lets the mouse-down keep routing after the sliding scroll
            // viewer has received it.
            e.Handled = false;
        }

        void ImageMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        void ImageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            imageDown = sender;
            isimageMove = false;
        }

        void ImageMouseMove(object sender, MouseEventArgs e)
        {
            isimageMove = true;
        }

        void WindowClosing(object sender, CancelEventArgs e)
        {
            if(isCloseByViewModel)
            {
                e.Cancel = false;
            }
            else if (ScreenshotRepository.Instance.Count > 0)
            {
                viewModel.ShowCloseConfirmDialog();
                e.Cancel = true;
            }
            else
            {
                Application.Current.Shutdown(0);
            }
        }
    }
}
