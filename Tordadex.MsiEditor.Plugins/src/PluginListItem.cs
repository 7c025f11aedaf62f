/*
 * Describes one plugin type found by PluginLoader, with its name, version and modes, and starts a
 * new instance of it on request.
 */
using System;
using Tordadex.MsiEditor.Plugins.API;

namespace Tordadex.MsiEditor.Plugins
{
    public class PluginListItem
    {
        

        public Type PluginType { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public PluginAccessMode AccessMode { get; set; }

        public PluginWorkMode WorkMode { get; set; }

        /// <summary>
        /// Each call creates a new instance through the type's parameterless constructor. It sets
        /// the host before RunPlugin so the plugin can use it at once, then returns the running
        /// instance to the caller.
        /// </summary>
        public IEditorPlugin RunPlugin(IEditorPluginHost pluginHost, object[] args)
        {
            var plugin = (IEditorPlugin)Activator.CreateInstance(PluginType);

            plugin.PluginHost = pluginHost;

            plugin.RunPlugin(args);

            return plugin;
        }
    }
}
