/*
 * Static delegates that report progress as added byte lengths or as a percent; both stay null
 * until assigned.
 */
namespace Tordadex.Sft.Threading
{
    public static class ExtractFilesReporter
    {
        public delegate void AddParsedLength(long length);
        public static AddParsedLength addBytesToProgress;

        public delegate void AddPercent(int length);
        public static AddPercent SetPercent;
    }
}
