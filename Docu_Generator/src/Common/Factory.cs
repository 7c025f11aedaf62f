using NLog;

namespace Docu_Generator.Common
{
    /// <summary>
    /// The program's logger; NLog.config beside the program says where it writes.
    /// </summary>
    public static class Factory
    {
        public static readonly Logger Log = LogManager.GetLogger("Docu Generator");
    }
}
