/*
 * One <Dependency> element: an assembly file under the plugins folder, loaded before the entry
 * point.
 */
using System;
using System.Xml.Serialization;

namespace Tordadex.MsiEditor.Plugins.Schema
{
    [Serializable]
    public class Dependency : NamedItem
    {
        [XmlAttribute("path")]
        public string Path { get; set; }
    }
}
