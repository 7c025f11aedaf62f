using System;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    /// <summary>
    /// The DDEEXEC element of a shell command. Command and IfExec always exist, so their text can
    /// be set directly.
    /// </summary>
    [Serializable]
    public class DDEExec
    {
        [XmlElement("DDECOMMAND")]
        public DDECommand Command { get; set; }

        [XmlElement("APPLICATION")]
        public string Application { get; set; }

        [XmlElement("TOPIC")]
        public string Topic { get; set; }

        [XmlElement("IFEXEC")]
        public DDEIfExec IfExec { get; set; }

        public DDEExec()
        {
            Command = new DDECommand();
            IfExec = new DDEIfExec();
        }
    }

    [Serializable]
    public class DDECommand
    {
        [XmlText]
        public string Command { get; set; }
    }

    [Serializable]
    public class DDEIfExec
    {
        [XmlText]
        public string IfExec { get; set; }
    }
}
