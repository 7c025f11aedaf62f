namespace Tordadex.Sft.Helpers
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Set by the editor: in normal mode registry key names are built anew on every read.
        /// </summary>
        public static bool NormalMode { get; set; }
    }
}
