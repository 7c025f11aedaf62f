/*
 * Shows the add/drop tables dialog without minimize and maximize buttons. Once the native window
 * exists, the buttons are removed by reading the window style through user32 GetWindowLong and
 * writing it back with two bits cleared.
 */
namespace Tordadex.MsiEditor.Wpf.Views
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;

    /// <summary>
    /// Interaction logic for AddDropTablesWindow.xaml
    /// </summary>
    public partial class AddDropTablesWindow
    {
        public AddDropTablesWindow()
        {
            this.InitializeComponent();

            // WindowInteropHelper.Handle is still zero in the constructor, so the style change
            // waits for SourceInitialized.
            this.SourceInitialized +=
                (x, y) =>
                    {
                        this.HideMinimizeAndMaximizeButtons();
                    };
        }
    }

    internal static class WindowExtensions
    {
        // from winuser.h
        private const int GWL_STYLE = -16,
                          WS_MAXIMIZEBOX = 0x10000,
                          WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        internal static void HideMinimizeAndMaximizeButtons(this Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            var currentStyle = GetWindowLong(hwnd, GWL_STYLE);

            // Only bits 0x10000 and 0x20000 are masked off, and every other style bit is kept.
            SetWindowLong(hwnd, GWL_STYLE, (currentStyle & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));
        }
    }
}
