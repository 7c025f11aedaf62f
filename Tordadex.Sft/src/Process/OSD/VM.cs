using System;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    /// <summary>
    /// The VM element with its SUBSYSTEM child ("windows" or "console").
    /// </summary>
    [Serializable]
    public class VM
    {
        [XmlAttribute("VALUE")]
        public string Value { get; set; }

        [XmlElement("SUBSYSTEM")]
        public SubSystem SubSystem { get; set; }
    }

    [Serializable]
    public class SubSystem
    {
        [XmlAttribute("VALUE")]
        public string Value { get; set; }
    }

    /// <summary>
    /// DISKSIZE, MEMSIZE and SUITE elements, written empty.
    /// </summary>
    [Serializable]
    public class DiskSize
    {
    }

    [Serializable]
    public class MemSize
    {
    }

    [Serializable]
    public class Suite
    {
    }
}
