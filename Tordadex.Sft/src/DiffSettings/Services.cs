/*
 * XML-serializable list of service elements; the constructor starts it empty rather than null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tordadex.Sft.DiffSettings
{
	[Serializable]
    public class Services
    {
        [XmlElement(ElementName = "service")]
        public List<Service> Service { get; set; }
        public Services()
        {
            Service = new List<Service>();
        }
    }
}
