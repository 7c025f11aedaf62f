/*
 * Startup modes with fixed numeric values that begin at 2, not 0.
 */
namespace Tordadex.Sft.Process
{
    public enum StartupType
    {
        Automatic = 2,
        Manual = 3,
        Disabled = 4,
    }
}
