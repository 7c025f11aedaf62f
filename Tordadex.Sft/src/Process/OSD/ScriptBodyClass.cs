using System;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.OSD
{
    /// <summary>
    /// The SCRIPTBODY element: the script text and its language.
    /// </summary>
    [Serializable]
    public class ScriptBodyClass
    {
        [XmlAttribute("LANGUAGE")]
        public ScriptBodyLanguage Language { get; set; }

        [XmlText]
        public string ScriptBody { get; set; }
    }
}
