/*
 * Holds the shell commands of a ProgId together with the DEFAULT attribute, a comma-separated list
 * whose first name is the default command.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Tordadex.Sft.Utils;

namespace Tordadex.Sft.Process.OSD
{
    [Serializable]
    public class ShellCommanList
    {
        [XmlAttribute("DEFAULT")]
        public string DefaultInXML { get; set; }
        [XmlIgnore]
        public string Default
        {
            get { return string.IsNullOrEmpty(DefaultInXML) ? string.Empty : DefaultInXML.Split(",".ToCharArray())[0]; }
            set
            {
                // Writes the chosen name first, then every other command name in list order. With
                // commands "open" and "print", setting "print" stores "print,open".
                var sb = new StringBuilder(value);
                foreach (var item in _items)
                {
                    if (!item.Name.Equals(value))
                        sb.Append("," + item.Name);
                }
                DefaultInXML = sb.ToString();
            }
        }

        [XmlIgnore]
        private List<ShellCommand> _items { get; set; }

        /// <summary>
        /// List of available commands for ProgId 
        /// </summary>
        [XmlElement("SHELLCOMMAND")]
        public List<ShellCommand> Items
        {
            get { return _items; }
            // Stores what CloneSerializable.Clone returns for the assigned list rather than the
            // assigned reference. The getter returns the stored list itself.
            set { _items = CloneSerializable.Clone(value); }
        }

        public ShellCommanList()
        {
            Items = new List<ShellCommand>();
        }
    }
}
