/*
 * Loads a plugin assembly from a file path and turns any load failure into an
 * InvalidOperationException that keeps only the original message, which is the only type
 * PluginLoader catches.
 */
using System;
using System.Reflection;

namespace Tordadex.MsiEditor.Plugins
{
    public class PluginDomain : MarshalByRefObject
    {
        public Assembly GetAssembly(string assemblyPath)
        {
            try
            {
                return Assembly.LoadFrom(assemblyPath);
            }
            catch (Exception exception)
            {
                throw new InvalidOperationException(exception.Message);
            }
        }
    }
}
