namespace Tordadex.Sft.Utils
{
    /// <summary>
    /// The si attribute of a diff value: YES marks a value deleted on the capture machine.
    /// </summary>
    public enum RegistryValueShortcutPointer
    {
        NO = 0,
        YES = 1
    }
}
