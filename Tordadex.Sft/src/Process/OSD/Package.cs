/*
 * Maps a package element whose NAME attribute is its only data.
 */
using System;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    [Serializable]
    public class Package
    {
        [XmlAttribute("NAME")]
        public string Name { get; set; }

        public Package()
        {
        }
    }
}
