/*
 * Holds the top-level directory nodes, written as repeated dir elements under localdrives.
 */
namespace Tordadex.Sft.DiffSettings
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [Serializable]
    public class LocalDrivers
    {
        [XmlElement("dir")]
        public List<Dir> Dirs { get; set; }
    }
}
