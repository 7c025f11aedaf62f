/*
 * One <Plugin> element, giving what PluginLoader needs to find, check, load and name a plugin.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tordadex.MsiEditor.Plugins.Schema
{
    [System.Serializable]
    public class EditorPluginConfigItem
    {
        /// <summary>
        /// Gives the assembly to load and the type to look up in it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("EntryPoint")]
        public EntryPoint EntryPoint { get; set; }

        [System.Xml.Serialization.XmlElementAttribute("Information")]
        public Information Information { get; set; }

        [System.Xml.Serialization.XmlArrayItemAttribute("Property")]
        [System.Xml.Serialization.XmlArrayAttribute("Properties")]
        public List<Property> Properties { get; set; }

        /// <summary>
        /// Read from a &lt;Dependencies&gt; wrapper with one &lt;Dependency&gt; child per item;
        /// each listed file must exist and load for the plugin to be kept.
        /// </summary>
        [XmlArray("Dependencies"), XmlArrayItem("Dependency")]
        public List<Dependency> Dependencies { get; set; }

        /// <summary>
        /// Each &lt;Resource&gt; names a file or folder that must exist, checked at its path as
        /// written.
        /// </summary>
        [XmlArray("Resources"), XmlArrayItem("Resource")]
        public List<Resource> Resources { get; set; }
    }
}
