/*
 * Holds the top-level registry keys, written as repeated key elements under registry.
 */
namespace Tordadex.Sft.DiffSettings
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [Serializable]
    public class Registry
    {
        [XmlElement("key")]
        public List<RegKey> Keys { get; set; }
    }
}
