namespace Docu_Generator.Common.Enums
{
    /// <summary>
    /// Stopped comes first, so it is the default value of the type.
    /// </summary>
    public enum RecordingStateType
    {
        Stopped,
        Recording,
        Paused
    }
}
