/*
 * Models a directory node of the diff tree: child directories and files appear as repeated dir and
 * file elements with no wrapper, so the tree nests to any depth, and the remaining properties are
 * attributes of the dir element.
 */
namespace Tordadex.Sft.DiffSettings
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;

    [Serializable]
    public class Dir
    {
        [XmlElement("dir")]
        public List<Dir> Dirs { get; set; }

        [XmlElement("file")]
        public List<File> Files { get; set; }

        [XmlAttribute("path")]
        public String Path { get; set; }

        [XmlAttribute("sft_path")]
        public String Sft_Path { get; set; }

        [XmlAttribute("id")]
        public String ID { get; set; }

        [XmlAttribute("si")]
        public Int32 Si { get; set; }

        [XmlAttribute("incl")]
        public Int16 Include { get; set; }

        [XmlAttribute("cp")]
        public String Cp { get; set; }

        [XmlAttribute("FullPath")]
        public String FullPath { get; set; }

        [XmlAttribute("ShortDirName")]
        public String ShortDirName { get; set; }

        [XmlAttribute("IsExpanded")]
        public Int32 IsExpanded { get; set; }

        public Dir()
        {
            // Because the constructor runs before attributes are read, a dir element without an
            // incl attribute keeps Include as 1.
            Include = 1;
        }
    }
}
