/*
 * Plugin metadata: name and version are copied into PluginList, and author is read from XML as
 * well.
 */
namespace Tordadex.MsiEditor.Plugins.Schema
{
    [System.Serializable]
    public class Information : NamedItem
    {
        [System.Xml.Serialization.XmlAttributeAttribute("author")]
        public string Author { get; set; }

        [System.Xml.Serialization.XmlAttributeAttribute("version")]
        public string Version { get; set; }
    }
}
