/*
 * A name and value pair read from a <Property> element.
 */
namespace Tordadex.MsiEditor.Plugins.Schema
{
    [System.Serializable]
    public class Property : NamedItem
    {
        [System.Xml.Serialization.XmlAttributeAttribute("value")]
        public string Value { get; set; }
    }
}
