/*
 * Static delegates to poll for cancellation and to add progress counts; each stays null until
 * assigned.
 */
namespace Tordadex.Sft.Threading
{
    public static class BgWorkersSft
    {
        public delegate bool ThreadCancellationPending();
        public static ThreadCancellationPending ThreadCancel;

        public delegate void AddProgressCount();
        public static AddProgressCount AddCount;
    }
}
