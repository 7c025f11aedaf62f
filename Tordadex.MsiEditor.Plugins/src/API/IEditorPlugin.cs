/*
 * Defines what a plugin type implements; the host sets PluginHost on a new instance before calling
 * RunPlugin.
 */
using Tordadex.MsiEditor.Plugins.API.Validation;

namespace Tordadex.MsiEditor.Plugins.API
{
    public interface IEditorPlugin
    {
        IEditorPluginHost PluginHost { get; set; }
        void RunPlugin(object[] args);
        void UpdatePluginState();
        void ReactivatePlugin();
        void StopPlugin();
    }

    
}
