/*
 * Maps one SHELLCOMMAND of the OSD XML: verb name, friendly name, parameters, an Overridden flag
 * that defaults to "FALSE", and a DDEEXEC child created by the constructor.
 */
using System;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    [Serializable]
    public class ShellCommand
    {
        [XmlAttribute("NAME")]
        public string Name { get; set; }
        [XmlAttribute("FRIENDLYNAME")]
        public string FriendlyName { get; set; }
        [XmlAttribute("PARAMS")]
        public string Params { get; set; }
        [XmlAttribute("OVERRIDDEN")]
        public string Overridden { get; set; }

        [XmlElement("DDEEXEC")]
        public DDEExec DdeExec { get; set; }

        public ShellCommand()
        {
            Overridden = "FALSE";
            DdeExec = new DDEExec();
        }
    }
}
