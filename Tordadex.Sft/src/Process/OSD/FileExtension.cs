/*
 * Maps one file-extension entry of the OSD XML: the extension and its ProgId, perceived and
 * content types, an Overridden flag that starts as "FALSE", and a SHELLNEW child whose Enabled
 * string is read and written through ShellNewEnabled.
 */
using System;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{

    [Serializable]
    public class FileExtension
    {
        private string _pid;

        [XmlAttribute("EXT")]
        public string Ext { get; set; }

        [XmlAttribute("PROGID")]
        public string ProgId
        {
            get { return _pid; }
            // Assigning null keeps the previous ProgId instead of clearing it.
            set { if (value != null) _pid = value; }

        }

        [XmlAttribute("PERCEIVEDTYPE")]
        public string PerceivedType { get; set; }
        [XmlAttribute("CONTENTTYPE")]
        public string ContentType { get; set; }
        [XmlAttribute("OVERRIDDEN")]
        public string Overridden { get; set; }
        [XmlElement("SHELLNEW")]
        private ShellNew ShellNew { get; set; }
        [XmlIgnore]
        public string ShellNewEnabled
        {
            // Forwards to the ShellNew object that the constructor creates.
            get { return ShellNew.Enabled; }
            set { ShellNew.Enabled = value; }
        }

        public FileExtension()
        {
            Overridden = "FALSE";
            ShellNew = new ShellNew();
        }
    }
}
