/*
 * Models a registry value as a value element: metadata such as name, checksum, encoding flag and
 * type are attributes, and the data itself is the element's text content.
 */
namespace Tordadex.Sft.DiffSettings
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class RegValue
    {
        [XmlAttribute("name")]
        public String Name { get; set; }

        [XmlAttribute("id")]
        public String ID { get; set; }

        [XmlAttribute("cs")]
        public String CheckSum { get; set; }

        [XmlAttribute("enc")]
        public Byte Encoded { get; set; }

        [XmlAttribute("type")]
        public Byte Type { get; set; }

        [XmlAttribute("incl")]
        public Byte Include { get; set; }

        [XmlAttribute("si")]
        public Byte Si { get; set; }

        [XmlText]
        public String Value { get; set; }

        public RegValue()
        {
            // Include defaults to 1 when incl is absent.
            Include = 1;
        }
    }
}
