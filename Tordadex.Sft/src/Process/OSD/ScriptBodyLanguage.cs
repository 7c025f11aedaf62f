namespace Tordadex.Sft.Process.OSD
{
    /// <summary>
    /// Script content execution language type
    /// </summary>
    public enum ScriptBodyLanguage
    {
        /// <summary>
        /// Perl script
        /// </summary>
        Perl,
        /// <summary>
        /// JScript script
        /// </summary>
        JScript,
        /// <summary>
        /// MSDos batch file
        /// </summary>
        Batch
    }
}
