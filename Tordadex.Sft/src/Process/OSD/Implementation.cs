/*
 * Maps the IMPLEMENTATION part of the OSD XML: code base, virtual environment, working directory,
 * disk and memory sizes, VM and any number of OS elements. The constructor gives every child a new
 * object or an empty list, so callers can set nested fields right away. Each OS entry holds only
 * its VALUE attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    [Serializable]
    public class Implementation
    {
        [XmlElement("CODEBASE")]
        public CodeBase CodeBase { get; set; }

        [XmlElement("VIRTUALENV")]
        public VirtualEnv VirtualEnv { get; set; }

        [XmlElement("WORKINGDIR")]
        public string WorkingDir { get; set; }

        [XmlElement("DISKSIZE")]
        public DiskSize DiskSize { get; set; }

        [XmlElement("MEMSIZE")]
        public MemSize MemSize { get; set; }


        [XmlElement("VM")]
        public VM VM { get; set; }

        [XmlElement("OS")]
        public List<OS> OSList { get; set; }

        public Implementation()
        {
            CodeBase = new CodeBase();
            VirtualEnv = new VirtualEnv();
            VM = new VM();
            DiskSize = new DiskSize();
            MemSize = new MemSize();
            OSList = new List<OS>();

        }
    }

    [Serializable]
    public class OS
    {
        [XmlAttribute("VALUE")]
        public string Value { get; set; }
    }
}
