using System;
using System.Xml.Serialization;

namespace Tordadex.Sft.DiffSettings
{
    /// <summary>
    /// A captured Windows service, written as a &lt;service&gt; element under &lt;services&gt;.
    /// </summary>
    [Serializable]
    public class Service
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("display_name")]
        public string DisplayName { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("start_mode")]
        public string StartMode { get; set; }

        [XmlAttribute("error_control")]
        public string ErrorControl { get; set; }

        [XmlAttribute("path_name")]
        public string PathName { get; set; }

        /// <summary>
        /// Serialized as a decimal number; reading a value outside 0 to 255 fails in XmlSerializer.
        /// </summary>
        [XmlAttribute("si")]
        public Byte Si { get; set; }

        /// <summary>
        /// Written as "true" or "false"; on reading, "1" and "0" are accepted too.
        /// </summary>
        [XmlAttribute("incl")]
        public bool Incl { get; set; }
    }
}
