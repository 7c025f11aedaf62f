/*
 * Base for schema elements that carry a name attribute.
 */
namespace Tordadex.MsiEditor.Plugins.Schema
{
    [System.Serializable]
    public class NamedItem
    {
        [System.Xml.Serialization.XmlAttributeAttribute("name")]
        public string Name { get; set; }
    }
}
