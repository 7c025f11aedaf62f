namespace Tordadex.Sft.Process.OSD
{
    /// <summary>
    /// Script when 
    /// </summary>
    public enum ScriptTimings
    {
        /// <summary>
        /// Execute scripting before the streaming/execution phase
        /// </summary>
        PRE,
        /// <summary>
        /// Execute scripting after the streaming/execution phase
        /// </summary>
        POST
    }
}
