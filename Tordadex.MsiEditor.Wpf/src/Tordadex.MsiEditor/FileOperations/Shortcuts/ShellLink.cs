using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace Tordadex.MsiEditor.FileOperations.Shortcuts
{
    /// <summary>
    /// A shortcut (.lnk) file of an import, read through the shell's IShellLink (Windows):
    /// target, arguments, description, working directory, icon and hot key. DirectoryKey is the
    /// directory the shortcut goes to.
    /// </summary>
    public class ShellLink
    {
        /// <summary>
        /// Everything is read once, and the COM object is released before the constructor returns,
        /// so later changes to the file are not seen. A missing or unreadable file makes Load
        /// throw, and the object is still released.
        /// </summary>
        public ShellLink(string linkPath, string directoryKey)
        {
            LinkPath = linkPath;
            DirectoryKey = directoryKey;
            // The class behind this CLSID must implement both IShellLinkW and IPersistFile, as the
            // casts require.
            var link = (IShellLinkW)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("00021401-0000-0000-C000-000000000046")));
            try
            {
                ((IPersistFile)link).Load(linkPath, 0);
                // Each text fits the 1024-character buffer with its terminator. The buffer is
                // cleared and reused for the next call.
                var text = new StringBuilder(1024);
                IntPtr findData = IntPtr.Zero;
                // The zero pointer asks for no find data.
                link.GetPath(text, text.Capacity, findData, 0);
                Target = text.ToString();
                link.GetArguments(text.Clear(), text.Capacity);
                Arguments = text.ToString();
                link.GetDescription(text.Clear(), text.Capacity);
                Description = text.ToString();
                link.GetWorkingDirectory(text.Clear(), text.Capacity);
                WorkingDirectory = text.ToString();
                int iconIndex;
                link.GetIconLocation(text.Clear(), text.Capacity, out iconIndex);
                IconPath = text.ToString();
                IconIndex = iconIndex;
                short hotkey;
                // The hot key stays in the packed form the shell returns; it is not split into key
                // and modifiers.
                link.GetHotkey(out hotkey);
                Hotkey = hotkey;
            }
            finally
            {
                Marshal.ReleaseComObject(link);
            }
        }

        public string LinkPath { get; private set; }

        public string DirectoryKey { get; set; }

        public string Target { get; private set; }

        public string Arguments { get; private set; }

        public string Description { get; private set; }

        public string WorkingDirectory { get; private set; }

        public string IconPath { get; private set; }

        public int IconIndex { get; private set; }

        public short Hotkey { get; private set; }

        /// <summary>
        /// The methods must stay in the order of the interface's vtable: calls go by slot, so the
        /// unused setters hold places. Only a leading part of the interface is declared.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            void GetPath([MarshalAs(UnmanagedType.LPWStr)] StringBuilder file, int size, IntPtr findData, int flags);

            void GetIDList(out IntPtr idList);

            void SetIDList(IntPtr idList);

            void GetDescription([MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, int size);

            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string name);

            void GetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] StringBuilder directory, int size);

            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string directory);

            void GetArguments([MarshalAs(UnmanagedType.LPWStr)] StringBuilder arguments, int size);

            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string arguments);

            void GetHotkey(out short hotkey);

            void SetHotkey(short hotkey);

            void GetShowCmd(out int showCommand);

            void SetShowCmd(int showCommand);

            void GetIconLocation([MarshalAs(UnmanagedType.LPWStr)] StringBuilder iconPath, int size, out int iconIndex);
        }
    }
}
