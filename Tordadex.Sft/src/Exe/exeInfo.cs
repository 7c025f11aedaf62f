namespace Tordadex.Sft.Exe
{
    /// <summary>
    /// What an OSD's VM element says of a program: vm is Win16, Win32 or Win64, subsystem is
    /// windows or console.
    /// </summary>
    public class exeInfo
    {
        public string vm;
        public string subsystem;
    }
}
