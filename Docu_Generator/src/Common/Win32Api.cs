using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Docu_Generator.Common
{
    /// <summary>
    /// Windows calls of the program (kernel32; user32 and advapi32 for the recorder).
    /// </summary>
    public static class Win32Api
    {
        /// <summary>
        /// Hook ids for SetWindowsHookEx: the low-level keyboard and mouse hooks.
        /// </summary>
        public const int WH_KEYBOARD_LL = 13;

        public const int WH_MOUSE_LL = 14;

        public const int WM_KEYDOWN = 0x0100;

        /// <summary>
        /// WM_SYSKEYDOWN covers keys pressed together with Alt, and F10.
        /// </summary>
        public const int WM_SYSKEYDOWN = 0x0104;

        public const int WM_LBUTTONDOWN = 0x0201;

        public const int WM_RBUTTONDOWN = 0x0204;

        /// <summary>
        /// Sent through SendMessageTimeout to read a window's text without hanging on a window that
        /// does not answer.
        /// </summary>
        public const int WM_GETTEXT = 0x000D;

        /// <summary>
        /// GetAncestor flag for the top-level window.
        /// </summary>
        public const int GA_ROOT = 2;

        /// <summary>
        /// Access rights and the information class for reading whether a process runs elevated.
        /// </summary>
        public const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        public const uint TOKEN_QUERY = 0x0008;

        public const int TokenElevation = 20;

        /// <summary>
        /// The delegate passed to SetWindowsHookEx must stay referenced while the hook is set, or
        /// the garbage collector may free it.
        /// </summary>
        public delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        public static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        public static extern bool FreeConsole();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr GetModuleHandle(string moduleName);

        [DllImport("kernel32.dll")]
        public static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, uint processId);

        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowsHookEx(int idHook, HookProc callback, IntPtr module, uint threadId);

        [DllImport("user32.dll")]
        public static extern bool UnhookWindowsHookEx(IntPtr hook);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The high bit of the result is set while the key is down.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetAsyncKeyState(int virtualKey);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr WindowFromPoint(POINT point);

        [DllImport("user32.dll")]
        public static extern IntPtr GetAncestor(IntPtr window, int flags);

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr window, out uint processId);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr window, StringBuilder text, int maxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassName(IntPtr window, StringBuilder className, int maxCount);

        [DllImport("user32.dll")]
        public static extern bool GetGUIThreadInfo(uint threadId, ref GUITHREADINFO info);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessageTimeout(IntPtr window, int message, IntPtr wParam, StringBuilder lParam, uint flags, uint timeout, out IntPtr result);

        [DllImport("advapi32.dll")]
        public static extern bool OpenProcessToken(IntPtr process, uint desiredAccess, out IntPtr token);

        /// <summary>
        /// For TokenElevation the information is one int, nonzero when the token is elevated, so
        /// length is 4.
        /// </summary>
        [DllImport("advapi32.dll")]
        public static extern bool GetTokenInformation(IntPtr token, int informationClass, out int information, int length, out int returnLength);

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;

            public int Y;
        }

        /// <summary>
        /// Layout of the data a low-level mouse hook receives through lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MSLLHOOKSTRUCT
        {
            public POINT Point;

            public int MouseData;

            public int Flags;

            public int Time;

            /// <summary>
            /// ULONG_PTR in Windows, so it is declared as IntPtr to keep its size on 32 and 64
            /// bits.
            /// </summary>
            public IntPtr ExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;

            public int Top;

            public int Right;

            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct GUITHREADINFO
        {
            /// <summary>
            /// Must be set to the size of the struct before the call to GetGUIThreadInfo.
            /// </summary>
            public int Size;

            public int Flags;

            public IntPtr Active;

            public IntPtr Focus;

            public IntPtr Capture;

            public IntPtr MenuOwner;

            public IntPtr MoveSize;

            public IntPtr Caret;

            public RECT CaretRect;
        }
    }
}
