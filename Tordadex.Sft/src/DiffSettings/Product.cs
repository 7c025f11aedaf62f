/*
 * XML-serializable product whose Name is read from the name attribute.
 */
using System;
using System.Xml.Serialization;

namespace Tordadex.Sft.DiffSettings
{
	[Serializable]
    
    public class Product
    {

        public Product() { }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
