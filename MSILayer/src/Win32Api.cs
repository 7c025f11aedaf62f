using System.Runtime.InteropServices;
using System.Text;

namespace BusinessLayer.Common.Utils
{
    /// <summary>
    /// Windows calls shared by the MSI layers.
    /// </summary>
    public static class Win32Api
    {
        /// <summary>
        /// The 8.3 form of a path; 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);
    }
}
