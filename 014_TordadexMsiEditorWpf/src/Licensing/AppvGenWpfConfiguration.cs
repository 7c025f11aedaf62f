namespace AppvGenWpf.Licensing
{
    /// <summary>
    /// The licensing classes are 001's, compiled into the editor from 001_AppvGenWpf/src/Licensing:
    /// they read the product key from GeneralConfig, which here gives the editor's. It stands in
    /// their own namespace, so that it is not taken for 001's AppvGenWpf.Configurations.GeneralConfig
    /// where both parts are seen (the tests).
    /// </summary>
    internal static class GeneralConfig
    {
        public static string SerialKey
        {
            get { return Tordadex.MsiEditor.Wpf.Configuration.GeneralConfig.SerialKey; }
        }
    }
}

// Named by the licensing classes' usings; in the editor it holds nothing.
namespace AppvGenWpf.Configurations
{
}
