using System;
using System.Xml.Serialization;

namespace Tordadex.Sft.DiffSettings
{
    /// <summary>
    /// One shortcut argument, written as &lt;argument pos=".." quotes=".."&gt;value&lt;/argument&gt;.
    /// Quotes 1 means the value is written in double quotes.
    /// </summary>
    [Serializable]
    public class Argument
    {
        [XmlAttribute("pos")]
        public int Pos { get; set; }

        [XmlIgnore]
        public byte? Quotes { get; set; }

        /// <summary>
        /// Quotes as the XML sees it; no attribute when Quotes is null.
        /// </summary>
        [XmlAttribute("quotes")]
        public string QuotesValue
        {
            get { return Quotes.HasValue ? Quotes.Value.ToString() : null; }
            set { Quotes = string.IsNullOrEmpty(value) ? (byte?)null : byte.Parse(value); }
        }

        [XmlText]
        public string Value { get; set; }
    }
}
