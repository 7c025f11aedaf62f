/*
 * Pairs a plugin instance with the name and version it is shown under.
 */
using System;

namespace Tordadex.MsiEditor.Plugins.API
{
    public class LoadedPlugin
    {
        public IEditorPlugin Plugin { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }
    }
}
