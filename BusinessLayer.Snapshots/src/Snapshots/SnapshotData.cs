using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace BusinessLayer.Snapshots.Snapshots
{
    /// <summary>
    /// What one snapshot saw of the machine: folders, files, registry keys and values, services.
    /// SnapshotFacade keeps snapshot N as snapshotN.xml in the snapshot folder.
    /// </summary>
    [XmlRoot("snapshot")]
    public class SnapshotData
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(SnapshotData));

        public SnapshotData()
        {
            Dirs = new List<string>();
            Files = new List<SnapshotFile>();
            Keys = new List<string>();
            Values = new List<SnapshotValue>();
            Services = new List<SnapshotService>();
        }

        [XmlElement("dir")]
        public List<string> Dirs { get; set; }

        [XmlElement("file")]
        public List<SnapshotFile> Files { get; set; }

        [XmlElement("key")]
        public List<string> Keys { get; set; }

        [XmlElement("value")]
        public List<SnapshotValue> Values { get; set; }

        [XmlElement("service")]
        public List<SnapshotService> Services { get; set; }

        public void Save(string path)
        {
            using (var stream = File.Create(path))
            {
                Serializer.Serialize(stream, this);
            }
        }

        public static SnapshotData Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (SnapshotData)Serializer.Deserialize(stream);
            }
        }
    }

    public class SnapshotFile
    {
        [XmlAttribute("path")]
        public string Path { get; set; }

        [XmlAttribute("size")]
        public long Size { get; set; }

        /// <summary>
        /// Ticks of the local last write time.
        /// </summary>
        [XmlAttribute("modified")]
        public long Modified { get; set; }

        /// <summary>
        /// Name of the copy of an INI file under txt_files, taken by the first snapshot.
        /// </summary>
        [XmlAttribute("copy")]
        public string Copy { get; set; }
    }

    /// <summary>
    /// A registry value with its data as the capture diff writes it: Type is the value kind, Data
    /// is decimal for numbers, hex for binary data, text for strings (multi-strings joined by "[~]"),
    /// Base64 of the UTF-16 text when Encoded is 1.
    /// </summary>
    public class SnapshotValue
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("type")]
        public byte Type { get; set; }

        [XmlAttribute("enc")]
        public byte Encoded { get; set; }

        [XmlAttribute("data")]
        public string Data { get; set; }
    }

    public class SnapshotService
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("display_name")]
        public string DisplayName { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("start_mode")]
        public string StartMode { get; set; }

        [XmlAttribute("error_control")]
        public string ErrorControl { get; set; }

        [XmlAttribute("path_name")]
        public string PathName { get; set; }
    }
}
