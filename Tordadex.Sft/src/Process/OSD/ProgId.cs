/*
 * Maps a PROGID entry of the OSD XML with its attributes, optional ICON text and shell command
 * list. Default and ShCmdListBindingList read through the ShellCommanList that the constructor
 * creates, and the constructor also sets EditFlags to "0" and Overridden to "FALSE".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    [Serializable]
    public class ProgId
    {
        [XmlAttribute("ID")]
        public string Id { get; set; }
        [XmlAttribute("FRIENDLYNAME")]
        public string FriendlyName { get; set; }
        [XmlAttribute("EDITFLAGS")]
        public string EditFlags { get; set; }
        [XmlAttribute("OVERRIDDEN")]
        public string Overridden { get; set; }
        [XmlElement("ICON")]
        public string Icon { get; set; }
        [XmlIgnore]
        public bool HasIcon
        {
            // True only when the icon text is neither null nor empty.
            get { return Icon != null && !string.IsNullOrEmpty(Icon); }
        }
        [XmlElement("SHELLCOMMANDLIST")]
        public ShellCommanList ShellCommandList { get; set; }

        [XmlIgnore]
        public string Default
        {
            get { return ShellCommandList.Default; }
            set { ShellCommandList.Default = value; }
        }

        [XmlIgnore]
        public List<string> ShCmdListBindingList
        {
            get
            {
                // Builds a new list on every read: the command names in order, with an empty
                // string inserted first, for example "", "open", "print".
                List<string> ret = new List<String>();
                ret = ShellCommandList.Items.Select(sh => sh.Name).ToList();
                ret.Insert(0, "");
                return ret;
            }
        }

        public ProgId()
        {
            EditFlags = "0";
            Overridden = "FALSE";
            ShellCommandList = new ShellCommanList();
        }
    }
}
