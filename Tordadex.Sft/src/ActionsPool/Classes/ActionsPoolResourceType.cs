namespace Tordadex.Sft.ActionsPool.Classes
{
    /// <summary>
    /// Kind of a pool resource or descriptor script. Stored by member name in the pool file; the
    /// script languages share their names with ScriptBodyLanguage.
    /// </summary>
    public enum ActionsPoolResourceType
    {
        Batch,
        CommandLine,
        JScript,
        Perl,
        EXE,
        TextResource
    }
}
