/*
 * Root of a *.plugin file: a <root> element with no namespace holding any number of <Plugin>
 * elements, one item each.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tordadex.MsiEditor.Plugins.Schema
{
    [System.Serializable]
    [System.Xml.Serialization.XmlRoot(ElementName = "root", Namespace = "")]
    public class EditorPluginConfig
    {
        [System.Xml.Serialization.XmlElement("Plugin")]
        public List<EditorPluginConfigItem> Plugin { get; set; }
    }
}
