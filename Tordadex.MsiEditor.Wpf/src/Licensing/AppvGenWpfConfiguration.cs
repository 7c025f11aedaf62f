namespace AppvGenWpf.Configurations
{
    /// <summary>
    /// The licensing classes are the App-V Generator's (AppvGenWpf.Licensing), compiled into the editor:
    /// they read the product key from GeneralConfig, which here gives the editor's.
    /// </summary>
    internal static class GeneralConfig
    {
        public static string SerialKey
        {
            get { return Tordadex.MsiEditor.Wpf.Configuration.GeneralConfig.SerialKey; }
        }
    }
}
