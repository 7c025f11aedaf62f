/*
 * Flat record of one parsed key or value, produced by the parser and written to or read from XML.
 * Only Key, ValueName and Value are serialized, so IsRemove and RegistryType are lost on a round
 * trip.
 */
using System.Xml.Serialization;
using VALVINEX.Common.RegFileParser.RegistryNodes;

namespace VALVINEX.Common.RegFileParser
{
    [System.Serializable]
    public class RegistryEntry
    {
        [XmlElement("Key")]
        public string Key { get; set; }

        [XmlElement("ValueName")]
        public string ValueName { get; set; }

        [XmlElement("Value")]
        public string Value { get; set; }

        [XmlIgnore]
        public bool IsRemove { get; set; }

        [XmlIgnore]
        public NodeType RegistryType { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild entries.
        /// </summary>
        public RegistryEntry()
        {
        }

        public RegistryEntry(string key, bool isRemove, NodeType registryType, string valueName = null, string value = null)
        {
            Key = key;
            IsRemove = isRemove; // e.g. [-HKEY_CURRENT_USER\Control Panel\Accessibility]
            RegistryType = registryType;
            // With no value name, ValueName becomes "-" for a removal and "+" otherwise, so an
            // empty key or the default value (whose name is empty) also gets one of these markers.
            if (string.IsNullOrEmpty(valueName))
            {
                if (isRemove)
                {
                    ValueName = "-";
                }
                else
                {
                    ValueName = "+";
                }
            }
            else
            {
                ValueName = valueName;
            }

            Value = string.IsNullOrEmpty(value) ? string.Empty : value;
        }
    }
}
