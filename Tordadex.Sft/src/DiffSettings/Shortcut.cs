/*
 * XML-serializable shortcut element: target, icon path and working directory are attributes, and
 * each argument child element becomes an ArgList entry.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tordadex.Sft.DiffSettings
{
	[Serializable]
    [XmlType("shortcut")]
    public class Shortcut
    {
        public Shortcut() { }


        [XmlAttribute("target")]
        public string Target { get; set; }

        [XmlAttribute("icon_path")]
        public string IconPath { get; set; }

        [XmlAttribute("work_dir")]
        public string WorkDir { get; set; }

        /// <summary>
        /// Unlike Services, the constructor leaves this list unset.
        /// </summary>
        [XmlElement("argument")]
        public List<Argument> ArgList { get; set; }
    }
}
