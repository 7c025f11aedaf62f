using System;
using System.Runtime.InteropServices;

namespace VALVINEX.Common.Controls.Feedback
{
    /// <summary>
    /// The user32 call that finds the main window's place on the screen for the screenshot.
    /// </summary>
    internal static class User32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct Rect
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(IntPtr hWnd, ref Rect rect);
    }

    /// <summary>
    /// The gdi32 call that frees the bitmap handle made for the screenshot.
    /// </summary>
    internal static class Gdi32
    {
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
