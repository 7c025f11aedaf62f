/*
 * Holds the two class attributes a plugin type uses to declare its access mode and work mode,
 * which PluginLoader reads when it records the type.
 */
using System;

namespace Tordadex.MsiEditor.Plugins.API
{
    /// <summary>
    /// Several instances may be applied, but PluginLoader keeps only the last one it meets, and it
    /// ignores subclasses because it compares exact types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class PluginAccessAttribute : Attribute
    {
        public readonly PluginAccessMode AccessMode;

        public PluginAccessAttribute(PluginAccessMode accessMode)
        {
            AccessMode = accessMode;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class PluginWorkModeAttribute : Attribute
    {
        public readonly PluginWorkMode WorkMode;

        public PluginWorkModeAttribute(PluginWorkMode workMode)
        {
            WorkMode = workMode;
        }
    }
}
