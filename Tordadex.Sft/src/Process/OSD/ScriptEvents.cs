namespace Tordadex.Sft.Process.OSD
{
    /// <summary>
    /// Scripting sensor event type
    /// </summary>
    public enum ScriptEvents
    {
        /// <summary>
        /// Launching the packaged application
        /// </summary>
        LAUNCH, 
        /// <summary>
        /// Streaming the package
        /// </summary>
        STREAM,
        /// <summary>
        /// Shutdown and clean the sft environment
        /// </summary>
        SHUTDOWN
    }
}
