using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Windows.Threading;
using Docu_Generator.Common;
using Docu_Generator.Common.Configuration;
using Docu_Generator.Common.Model;
using TranslationByMarkupExtension;

namespace Docu_Generator.Hook
{
    /// <summary>
    /// The recorder: global low-level keyboard and mouse hooks. The hot keys of GeneralConfiguration
    /// stop, pause, continue, take a screenshot or ask for a note; a click with the free-snapshot
    /// key held (any click with IsNoneKeySnapshotOn) takes a screenshot of the whole desktop into
    /// the cache folder of StorageManager, with what was clicked, and adds it to ScreenshotRepository.
    /// The hooks call back on the thread that started them, which must pump messages (the UI thread).
    /// </summary>
    public static class Hook
    {
        private const uint SendMessageAbortIfHung = 2;

        // The delegates stay referenced for as long as Windows may call them.
        private static readonly Win32Api.HookProc KeyboardCallback = KeyboardProc;

        private static readonly Win32Api.HookProc MouseCallback = MouseProc;

        private static readonly uint OwnProcessId = (uint)Process.GetCurrentProcess().Id;

        private static IntPtr keyboardHook;

        private static IntPtr mouseHook;

        private static Dispatcher dispatcher;

        private static DispatcherTimer elevationTimer;

        private static bool isOwnProcessElevated;

        private static bool isRecording;

        private static bool isPaused;

        private static int screenshotNumber;

        public static event EventHandler RecordStarted;

        public static event EventHandler RecordStoped;

        public static event EventHandler RecordPaused;

        public static event EventHandler RecordContinued;

        public static event EventHandler AddAnnotationHotKeyClicked;

        public static event EventHandler WindowElevationModeChanged;

        /// <summary>
        /// True while the foreground window runs elevated, where the hooks see no input.
        /// </summary>
        public static bool IsCurrentWindowElevated { get; private set; }

        /// <summary>
        /// Drops every subscriber of the events.
        /// </summary>
        public static void ClearEvents()
        {
            RecordStarted = null;
            RecordStoped = null;
            RecordPaused = null;
            RecordContinued = null;
            AddAnnotationHotKeyClicked = null;
            WindowElevationModeChanged = null;
        }

        /// <summary>
        /// Sets the hooks (unless they are set) and starts recording.
        /// </summary>
        public static void StartHook()
        {
            if (keyboardHook == IntPtr.Zero)
            {
                dispatcher = Dispatcher.CurrentDispatcher;
                var module = Win32Api.GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName);
                keyboardHook = Win32Api.SetWindowsHookEx(Win32Api.WH_KEYBOARD_LL, KeyboardCallback, module, 0);
                mouseHook = Win32Api.SetWindowsHookEx(Win32Api.WH_MOUSE_LL, MouseCallback, module, 0);
                if (keyboardHook == IntPtr.Zero || mouseHook == IntPtr.Zero)
                {
                    var error = new Win32Exception(Marshal.GetLastWin32Error());
                    RemoveHooks();
                    throw error;
                }

                isOwnProcessElevated = IsElevated(OwnProcessId);
                elevationTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Background, CheckElevation, dispatcher);
            }

            isRecording = true;
            isPaused = false;
            Raise(RecordStarted);
        }

        /// <summary>
        /// Ends recording and removes the hooks.
        /// </summary>
        public static void StopHook()
        {
            RemoveHooks();
            isRecording = false;
            Raise(RecordStoped);
        }

        public static void SetPaused(bool isPaused)
        {
            Hook.isPaused = isPaused;
            Raise(isPaused ? RecordPaused : RecordContinued);
        }

        /// <summary>
        /// The keys of a hot key: its begin keys ("Alt + Ctrl") as modifiers, with its end key ("F9", "5").
        /// </summary>
        public static Keys ParseHotKey(string beginKeys, string endKey)
        {
            var keys = Keys.None;
            foreach (var part in (beginKeys ?? string.Empty).Split('+'))
            {
                switch (part.Trim())
                {
                    case "Alt":
                        keys |= Keys.Alt;
                        break;
                    case "Ctrl":
                        keys |= Keys.Control;
                        break;
                    case "Shift":
                        keys |= Keys.Shift;
                        break;
                }
            }

            Keys key;
            var name = (endKey ?? string.Empty).Trim();
            if (name.Length == 1 && char.IsDigit(name[0]))
            {
                name = "D" + name;
            }

            return name.Length > 0 && Enum.TryParse(name, true, out key) ? keys | key : keys;
        }

        private static IntPtr KeyboardProc(int code, IntPtr wParam, IntPtr lParam)
        {
            int message = wParam.ToInt32();
            if (code >= 0 && (message == Win32Api.WM_KEYDOWN || message == Win32Api.WM_SYSKEYDOWN))
            {
                var pressed = (Keys)Marshal.ReadInt32(lParam) | ModifierKeys();
                Action action = null;
                if (pressed == ParseHotKey(GeneralConfiguration.HotKeysBkStopRecord, GeneralConfiguration.HotKeysEkStopRecord))
                {
                    action = StopHook;
                }
                else if (pressed == ParseHotKey(GeneralConfiguration.HotKeysBkPauseRecord, GeneralConfiguration.HotKeysEkPauseRecord))
                {
                    action = () => SetPaused(!isPaused);
                }
                else if (pressed == ParseHotKey(GeneralConfiguration.HotKeysBkStartRecord, GeneralConfiguration.HotKeysEkStartRecord) && isPaused)
                {
                    action = () => SetPaused(false);
                }
                else if (pressed == ParseHotKey(GeneralConfiguration.HotKeysBkScrn, GeneralConfiguration.HotKeysEkScrn) && isRecording && !isPaused)
                {
                    var window = Win32Api.GetForegroundWindow();
                    TakeScreenshot(window, null, string.Format(TranslationManager.Instance["Hook.ScreenshotAction"], WindowText(window)));
                    return (IntPtr)1;
                }
                else if (pressed == ParseHotKey(GeneralConfiguration.HotKeysBkAnnotation, GeneralConfiguration.HotKeysEkAnnotation))
                {
                    action = () => Raise(AddAnnotationHotKeyClicked);
                }

                // The hot key goes no further; its work runs after the callback has returned.
                if (action != null)
                {
                    dispatcher.BeginInvoke(action);
                    return (IntPtr)1;
                }
            }

            return Win32Api.CallNextHookEx(keyboardHook, code, wParam, lParam);
        }

        private static IntPtr MouseProc(int code, IntPtr wParam, IntPtr lParam)
        {
            int message = wParam.ToInt32();
            if (code >= 0 && isRecording && !isPaused && (message == Win32Api.WM_LBUTTONDOWN || message == Win32Api.WM_RBUTTONDOWN)
                && (GeneralConfiguration.IsNoneKeySnapshotOn || ModifierKeys() == ParseHotKey(GeneralConfiguration.HotKeysMakeFreeSnapshot, null)))
            {
                var info = (Win32Api.MSLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(Win32Api.MSLLHOOKSTRUCT));
                var window = Win32Api.WindowFromPoint(info.Point);
                uint processId;
                Win32Api.GetWindowThreadProcessId(window, out processId);

                // Clicks on the program's own windows (the recording window) take no screenshot.
                if (processId != OwnProcessId)
                {
                    var button = TranslationManager.Instance[message == Win32Api.WM_LBUTTONDOWN ? "Hook.LeftClick" : "Hook.RightClick"];
                    var action = string.Format(TranslationManager.Instance["Hook.ClickAction"], button, ClassName(window), WindowText(window), WindowText(Win32Api.GetAncestor(window, Win32Api.GA_ROOT)));
                    TakeScreenshot(window, new Point(info.Point.X, info.Point.Y), action);
                }
            }

            return Win32Api.CallNextHookEx(mouseHook, code, wParam, lParam);
        }

        /// <summary>
        /// Copies the desktop at once, before the click changes it; the file is written and the
        /// screenshot added after the callback has returned.
        /// </summary>
        private static void TakeScreenshot(IntPtr window, Point? click, string action)
        {
            var bounds = SystemInformation.VirtualScreen;
            var bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }

            uint processId;
            Win32Api.GetWindowThreadProcessId(window, out processId);
            var item = new ScreenshotItem
            {
                Source = Path.Combine(StorageManager.CacheFolder, (++screenshotNumber).ToString("D4") + ".png"),
                MousePosition = click.HasValue ? new Point(click.Value.X - bounds.Left, click.Value.Y - bounds.Top) : (Point?)null,
                UserAction = action,
                EditContent = FocusedEditText(window)
            };
            dispatcher.BeginInvoke(new Action(() =>
            {
                using (bitmap)
                {
                    bitmap.Save(item.Source, ImageFormat.Png);
                }

                item.ApplicationInfo = ApplicationInfo(processId);
                ScreenshotRepository.Instance.Add(item);
            }));
        }

        /// <summary>
        /// The product, version and file of a process; its name alone where its file can't be read.
        /// </summary>
        private static string ApplicationInfo(uint processId)
        {
            try
            {
                using (var process = Process.GetProcessById((int)processId))
                {
                    try
                    {
                        var file = process.MainModule.FileName;
                        var version = FileVersionInfo.GetVersionInfo(file);
                        return string.Format("{0} {1} ({2})", version.ProductName, version.ProductVersion, file);
                    }
                    catch (Win32Exception)
                    {
                        return process.ProcessName;
                    }
                }
            }
            catch (ArgumentException)
            {
                // The process has ended.
                return null;
            }
        }

        /// <summary>
        /// The text of the edit field that has the focus in the window's thread, or null.
        /// </summary>
        private static string FocusedEditText(IntPtr window)
        {
            uint processId;
            var info = new Win32Api.GUITHREADINFO { Size = Marshal.SizeOf(typeof(Win32Api.GUITHREADINFO)) };
            if (!Win32Api.GetGUIThreadInfo(Win32Api.GetWindowThreadProcessId(window, out processId), ref info)
                || info.Focus == IntPtr.Zero || ClassName(info.Focus).IndexOf("edit", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return null;
            }

            var text = new StringBuilder(4096);
            IntPtr result;
            Win32Api.SendMessageTimeout(info.Focus, Win32Api.WM_GETTEXT, (IntPtr)text.Capacity, text, SendMessageAbortIfHung, 200, out result);
            return text.ToString();
        }

        private static string WindowText(IntPtr window)
        {
            var text = new StringBuilder(256);
            Win32Api.GetWindowText(window, text, text.Capacity);
            return text.ToString();
        }

        private static string ClassName(IntPtr window)
        {
            var text = new StringBuilder(256);
            Win32Api.GetClassName(window, text, text.Capacity);
            return text.ToString();
        }

        private static Keys ModifierKeys()
        {
            var keys = Keys.None;
            keys |= (Win32Api.GetAsyncKeyState((int)Keys.Menu) & 0x8000) != 0 ? Keys.Alt : Keys.None;
            keys |= (Win32Api.GetAsyncKeyState((int)Keys.ControlKey) & 0x8000) != 0 ? Keys.Control : Keys.None;
            keys |= (Win32Api.GetAsyncKeyState((int)Keys.ShiftKey) & 0x8000) != 0 ? Keys.Shift : Keys.None;
            return keys;
        }

        /// <summary>
        /// Notes when the foreground window changes between elevated and not: a program that runs
        /// unelevated sees no input of an elevated window.
        /// </summary>
        private static void CheckElevation(object sender, EventArgs e)
        {
            uint processId;
            Win32Api.GetWindowThreadProcessId(Win32Api.GetForegroundWindow(), out processId);
            bool isElevated = !isOwnProcessElevated && processId != 0 && processId != OwnProcessId && IsElevated(processId);
            if (isElevated != IsCurrentWindowElevated)
            {
                IsCurrentWindowElevated = isElevated;
                Raise(WindowElevationModeChanged);
            }
        }

        /// <summary>
        /// True for an elevated process, and for one whose token this program may not read.
        /// </summary>
        private static bool IsElevated(uint processId)
        {
            var process = Win32Api.OpenProcess(Win32Api.PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            if (process == IntPtr.Zero)
            {
                return true;
            }

            try
            {
                IntPtr token;
                if (!Win32Api.OpenProcessToken(process, Win32Api.TOKEN_QUERY, out token))
                {
                    return true;
                }

                int elevation, length;
                bool isRead = Win32Api.GetTokenInformation(token, Win32Api.TokenElevation, out elevation, sizeof(int), out length);
                Win32Api.CloseHandle(token);
                return !isRead || elevation != 0;
            }
            finally
            {
                Win32Api.CloseHandle(process);
            }
        }

        private static void RemoveHooks()
        {
            if (elevationTimer != null)
            {
                elevationTimer.Stop();
                elevationTimer = null;
            }

            if (keyboardHook != IntPtr.Zero)
            {
                Win32Api.UnhookWindowsHookEx(keyboardHook);
            }

            if (mouseHook != IntPtr.Zero)
            {
                Win32Api.UnhookWindowsHookEx(mouseHook);
            }

            keyboardHook = IntPtr.Zero;
            mouseHook = IntPtr.Zero;
        }

        private static void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
    }
}
