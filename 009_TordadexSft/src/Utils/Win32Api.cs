namespace Tordadex.Sft.Utils
{
    public static class Win32Api
    {
        public static bool Is64BitOperatingSystem()
        {
            return System.Environment.Is64BitOperatingSystem;
        }
    }
}
