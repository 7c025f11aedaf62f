/*
 * Names the plugin's main assembly (a file named by name inside plugindir under the plugins
 * folder) and the full name of the type looked up in it.
 */
namespace Tordadex.MsiEditor.Plugins.Schema
{
    [System.Serializable]
    public class EntryPoint : NamedItem
    {
        [System.Xml.Serialization.XmlAttributeAttribute("plugindir")]
        public string Plugindir { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("type")]
        public string Type { get; set; }
    }
}
