namespace AppvGenWpf.Configurations
{
    /// <summary>
    /// The licensing classes are 001's, compiled into the editor from 001_AppvGenWpf/src/Licensing:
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
