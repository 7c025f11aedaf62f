namespace Tordadex.Sft.Configuration
{
    /// <summary>
    /// Settings the program hands to the package library at its start.
    /// </summary>
    public static class SftConfig
    {
        /// <summary>
        /// When set, the parsers also dump every section they read as XML (DebugHelper).
        /// </summary>
        public static bool TestingMode { get; set; }

        /// <summary>
        /// Folder where icons and other temporary files are looked up and written.
        /// </summary>
        public static string TempFolder { get; set; }

        /// <summary>
        /// Product name of the package, taken from the capture diff (its product element, else
        /// the diff file's name); the default package name of generated descriptors.
        /// </summary>
        public static string ProductName { get; set; }

        /// <summary>
        /// Whether this machine's Windows is 64-bit: packages made here are for x64 (8664), else x86 (586).
        /// </summary>
        public static bool Is64BitOS
        {
            get { return Utils.Win32Api.Is64BitOperatingSystem(); }
        }
    }
}
