/*
 * Models one file entry of a directory node, serialized as a file element whose properties are
 * attributes, plus an optional shortcut child element.
 */
namespace Tordadex.Sft.DiffSettings
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    [Serializable]
    [XmlType("file")]
    public class File
    {
        [XmlAttribute("name")]
        public String Name { get; set; }

        [XmlAttribute("id")]
        public String ID { get; set; }

        [XmlAttribute("type")]
        public String Type { get; set; }

        /// <summary>
        /// Int64 holds sizes above the Int32 limit.
        /// </summary>
        [XmlAttribute("size")]
        public Int64 Size { get; set; }

        [XmlAttribute("md")]
        public String md { get; set; }

        [XmlAttribute("cp")]
        public String Cp { get; set; }

        [XmlAttribute("sft_cp")]
        public String Sft_Cp { get; set; }

        [XmlElement("shortcut")]
        public Shortcut shortcut { get; set; }

        [XmlAttribute("si")]
        public Int32 Si { get; set; }

        [XmlAttribute("incl")]
        public Int16 Include { get; set; }

        public File()
        {
            // A file element lacking an incl attribute deserializes with Include at 1, as for Dir.
            Include = 1;
        }
    }
}
