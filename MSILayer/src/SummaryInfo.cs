/*
 * Holds an MSI package's summary-information properties in a form that XmlSerializer writes as
 * attributes of a summary element, and records edits in IsChanged. Only Title, Subject, Author,
 * Keywords, Comments, Platform and LanguagesString raise IsChanged, and only when the new value
 * differs from the old one. The other properties are plain auto-properties that do not touch the
 * flag. Languages keeps numeric language IDs, and LanguagesString is its comma-separated text
 * form, which is what gets serialized. No setter ever clears IsChanged, so a caller that has saved
 * or loaded the values must reset it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Globalization;

namespace MSILayer
{
    [XmlRoot("summary")]
    public class SummaryInfo
    {
        /// <summary>
        /// Контструктор
        /// </summary>
        public SummaryInfo()
        {
            // Starting the tracked fields at empty strings means their getters return "" rather
            // than null before any later assignment.
            Title = string.Empty;
            Subject = string.Empty;
            Author = string.Empty;
            Keywords = string.Empty;
            Comments = string.Empty;
            LastSavedBy = string.Empty;
            PackageCode = string.Empty;
            CreatingApplication = string.Empty;
            Platform = string.Empty;
            // Needed after the assignments above, because each tracked setter saw "" differ from
            // its null backing field and set IsChanged to true.
            IsChanged = false;
        }

        [XmlAttribute("codepage")]
        public short Codepage { get; set; }
        
        string title;
        [XmlAttribute("title")]
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // Uses string equality, so assigning the same text again leaves IsChanged as it
                // was; the other tracked setters below follow the same rule.
                if (value != title)
                {
                    title = value;
                    IsChanged = true;
                }
            }
        }

        string subject;
        [XmlAttribute("subject")]
        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                if (value != subject)
                {
                    subject = value;
                    IsChanged = true;
                }
            }
        }

        string author;
        [XmlAttribute("author")]
        public string Author
        {
            get
            {
                return author;
            }
            set
            {
                if (value != author)
                {
                    author = value;
                    IsChanged = true;
                }
            }
        }

        string keywords;
        [XmlAttribute("keywords")]
        public string Keywords
        {
            get
            {
                return keywords;
            }
            set
            {
                if (value != keywords)
                {
                    keywords = value;
                    IsChanged = true;
                }
            }
        }

        string comments;
        [XmlAttribute("comments")]
        public string Comments
        {
            get
            {
                return comments;
            }
            set
            {
                if (value != comments)
                {
                    comments = value;
                    IsChanged = true;
                }
            }
        }

        /// <summary>
        /// This and the following auto-properties up to AdminImage are serialized but do not raise
        /// IsChanged.
        /// </summary>
        [XmlAttribute("lastsavedby")]
        public string LastSavedBy { get; set; }

        [XmlAttribute("packagecode")]
        public string PackageCode { get; set; }

        /// <summary>
        /// XmlSerializer always writes DateTime attributes, so a date that was never assigned is
        /// written as default(DateTime).
        /// </summary>
        [XmlAttribute("lastprinted")]
        public DateTime LastPrinted { get; set; }

        [XmlAttribute("createtime")]
        public DateTime CreateTime { get; set; }

        [XmlAttribute("lastsaved")]
        public DateTime LastSaved { get; set; }

        [XmlAttribute("schema")]
        public int Schema { get; set; }

        /// <summary>
        /// Gets/sets in application was used to create the .msi file
        /// </summary>
        [XmlAttribute("creatingapp")]
        public string CreatingApplication { get; set; }

        [XmlAttribute("security")]
        public SummuryInfoSecurity Security { get; set; }

        /// <summary>
        /// 8.3-only filenames?
        /// </summary>
        [XmlAttribute("shortnames")]
        public bool ShortFilenames { get; set; }

        /// <summary>
        /// Whether source files are compressed into .cab files
        /// </summary>
        [XmlAttribute("compressed")]
        public bool Compressed { get; set; }

        /// <summary>
        /// Тhe image as suitable for server-side installation to the network share?
        /// </summary>
        [XmlAttribute("adminimage")]
        public bool AdminImage { get; set; }

        string platform;
        /// <summary>
        /// Platform for the current product (empty string if undefined or arbitrary)
        /// </summary>
        [XmlAttribute("platform")]
        public string Platform
        {
            get
            {
                return platform;
            }
            set
            {
                if (value != platform)
                {
                    platform = value;
                    IsChanged = true;
                }
            }
        }

        /// <summary>
        /// Excluded from XML; its content reaches the output through LanguagesString, and assigning
        /// it directly does not raise IsChanged.
        /// </summary>
        [XmlIgnore]
        public int[] Languages { get; set; }

        /// <summary>
        /// List of supported installation languages (LIDs separated with comma; empty string if undefined or arbitrary)
        /// </summary>
        [XmlAttribute("languages")]
        public string LanguagesString
        {
            get
            {
                // A null array reads as an empty string, and for example {1033, 1049} reads as
                // "1033,1049".
                if (Languages == null)
                {
                    return string.Empty;
                }
                else
                {
                    return string.Join(",", Languages.Select(i => i.ToString(CultureInfo.InvariantCulture)));
                }
            }
            set
            {
                // Comparing against the current text skips re-parsing and leaves IsChanged alone
                // when nothing differs, for example when setting "" while Languages is null.
                if (LanguagesString == value)
                {
                    return;
                }
                string[] langs = value.Split(',');
                List<int> toSet = new List<int>();
                int i;
                // Each piece is trimmed and parsed with int.TryParse; pieces that fail are dropped
                // without error, so " 1033, x,1049" becomes {1033, 1049}.
                foreach (string item in langs)
                {
                    if (int.TryParse(item.Trim(), out i))
                    {
                        toSet.Add(i);
                    }
                }
                // Replaces the array even when nothing parsed, so setting "" on a non-null
                // Languages leaves an empty array, which reads back as "".
                Languages = toSet.ToArray();
                IsChanged = true;
            }
        }

        /// <summary>
        /// Not serialized, so a deserialized object starts from the constructor's false and becomes
        /// true as soon as XmlSerializer calls a tracked setter with a value that differs from the
        /// default.
        /// </summary>
        [XmlIgnore]
        public bool IsChanged { get; set; }

        [XmlIgnore]
        public const int MaxFieldNum = 20;
    }
}
