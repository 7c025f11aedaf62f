/*
 * Maps the four policy elements of the OSD XML as raw strings, without parsing them as booleans.
 * The empty constructor leaves all four null until they are set or deserialized.
 */
using System;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    [Serializable]
    public class Policies
    {
        [XmlElement("VIRTUAL_SERVICES_DISABLED")]
        public string VirtualServicesDisabled { get; set; }

        [XmlElement("LOCAL_INTERACTION_ALLOWED")]
        public string LocalInteractionAllowed { get; set; }

        [XmlElement("VIRTUAL_FILE_SYSTEM_DISABLED")]
        public string VirtualFileSystemDisabled { get; set; }

        [XmlElement("VIRTUAL_REGISTRY_DISABLED")]
        public string VirtualRegistryDisabled { get; set; }

        public Policies()
        {

        }
    }
}
