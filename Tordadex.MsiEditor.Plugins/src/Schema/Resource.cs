/*
 * Describes a file or folder the plugin needs, read from type and path attributes. A type value
 * other than File or Folder makes the whole file fail to parse.
 */
using System.Xml.Serialization;

namespace Tordadex.MsiEditor.Plugins.Schema
{
    public enum ResourceType
    {
        File,
        Folder
    }

    [System.Serializable]
    public class Resource
    {
        [XmlAttribute("type")]
        public ResourceType Type { get; set; }

        [XmlAttribute("path")]
        public string Path { get; set; }
    }
}
