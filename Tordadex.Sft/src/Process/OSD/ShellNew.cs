/*
 * Maps the SHELLNEW element, whose ENABLED attribute is the string "FALSE" until it is set.
 */
using System;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    [Serializable]
    public class ShellNew
    {
        [XmlAttribute("ENABLED")]
        public string Enabled { get; set; }

        public ShellNew()
        {
            Enabled = "FALSE";
        }
    }
}
