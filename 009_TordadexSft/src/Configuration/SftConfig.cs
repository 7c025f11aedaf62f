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
    }
}
