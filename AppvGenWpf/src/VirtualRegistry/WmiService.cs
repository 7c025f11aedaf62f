namespace AppvGenWpf.VirtualRegistry
{
    /// <summary>
    /// One service of this machine as WMI's Win32_Service reports it; SelectService takes the
    /// readable names and descriptions from these.
    /// </summary>
    public class WmiService
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public string Path { get; set; }
        public string Description { get; set; }
        public string StartMode { get; set; }
        public string StartName { get; set; }
        public string ErrorControl { get; set; }
        public string AcceptPause { get; set; }
        public string Caption { get; set; }
    }
}
