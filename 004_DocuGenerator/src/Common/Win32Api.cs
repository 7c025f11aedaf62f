using System.Runtime.InteropServices;

namespace Docu_Generator.Common
{
    /// <summary>
    /// Windows calls of the program (kernel32).
    /// </summary>
    public static class Win32Api
    {
        [DllImport("kernel32.dll")]
        public static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll")]
        public static extern bool FreeConsole();
    }
}
