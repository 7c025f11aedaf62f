/*
 * Holds a version string that XmlSerializer writes and reads as a VERSION attribute through the
 * public property.
 */
using System;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    [Serializable]
    public class ClientVersion
    {
        [XmlIgnore]
        private string _version;
        [XmlAttribute("VERSION")]
        public string Version{
            get{ return this._version; }
            set{ this._version = value; }
        }
    }
}
