namespace Tordadex.Sft.Debug
{
    /// <summary>
    /// Severity of a log line, lowest first; CommonLog sorts by it. The second spelling of a
    /// level is the same value.
    /// </summary>
    public enum DebugInfoType
    {
        VERBOSE,
        DEBUG = VERBOSE,
        INFO,
        Info = INFO,
        WARN,
        WARNING = WARN,
        ERROR
    }
}
