/*
 * Defines the XML shape of a pool of named actions, each holding resources with type, event,
 * timing, protect and wait attributes plus source, destination and command-line elements, and
 * reads or writes that shape with XmlSerializer. The root is POOL, holding ITEMS/ITEM, and each
 * item holds RESOURCES/RESOURCE entries, while the selection and expansion flags stay out of the
 * file. Deserialize is static and builds a new pool from a path, while Serialize writes an
 * existing instance back to a path.
 */
using System;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Xml;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.ActionsPool.Classes;

namespace Tordadex.Sft.ActionsPool.XML
{
    [Serializable()]
    [XmlRoot(ElementName = "POOL", Namespace = "")]
    public class ActionsPool
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        [XmlArray("ITEMS")]
        [XmlArrayItem("ITEM")]
        public ObservableCollection<ActionsPoolItem> ItemsList { get; set; }

        public ActionsPool()
        {
            // Starts with an empty list so items can be added to a new pool without a null check.
            ItemsList = new ObservableCollection<ActionsPoolItem>();
        }

        /// <summary>
        /// Returns null instead of throwing when the file cannot be read or the XML does not match,
        /// after logging the message and inner exception, so callers must check for null.
        /// </summary>
        public static ActionsPool Deserialize(string filePath)
        {
            ActionsPool actionsPool = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ActionsPool));
                using (StreamReader sr = new StreamReader(filePath))
                {
                    actionsPool = (ActionsPool)serializer.Deserialize(sr);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message + "\r\n" + ex.InnerException);
            }

            return actionsPool;
        }

        public void Serialize(string filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ActionsPool));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the serializer from adding xsi
            // and xsd namespace declarations to the root element.
            ns.Add(string.Empty, string.Empty);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = false;
            settings.CloseOutput = false;
            // Output is UTF-16 with an XML declaration, indented, and with each attribute on its
            // own line.
            settings.Encoding = Encoding.Unicode;
            settings.Indent = true;
            settings.NewLineOnAttributes = true;

            // File.Create replaces any existing file at the path.
            using (var fs = File.Create(filePath))
            {
                XmlWriter writer = XmlWriter.Create(fs, settings);
                serializer.Serialize(writer, this, ns);
            }
        }
    }

    [Serializable()]
    public class ActionsPoolItem
    {
        [XmlAttribute("NAME")]
        public string Name { get; set; }
        [XmlAttribute("DESCRIPTION")]
        public string Description { get; set; }
        [XmlArray("RESOURCES")]
        [XmlArrayItem("RESOURCE")]
        public ObservableCollection<ActionsPoolItemResource> ResourcesList { get; set; }
        /// <summary>
        /// Ignored by the serializer, so this flag is false after every load and is never saved.
        /// </summary>
        [XmlIgnore]
        public bool ResourceListExpanded { get; set; }
        [XmlIgnore]
        public bool IsSelected { get; set; }

        public ActionsPoolItem()
        {
            ResourcesList = new ObservableCollection<ActionsPoolItemResource>();
        }
    }

    [Serializable()]
    public class ActionsPoolItemResource
    {
        [XmlAttribute("TYPE")]
        public ActionsPoolResourceType Type { get; set; }
        [XmlAttribute("EVENT")]
        public ScriptEvents Event { get; set; }
        [XmlAttribute("TIMING")]
        public ScriptTimings Timing { get; set; }
        /// <summary>
        /// Kept as raw strings rather than parsed types, so whatever text the attribute holds
        /// round-trips unchanged.
        /// </summary>
        [XmlAttribute("PROTECT")]
        public string Protect { get; set; }
        [XmlAttribute("WAIT")]
        public string Wait { get; set; }
        [XmlAttribute("PARSE")]
        public bool Parse { get; set; }

        [XmlElement("SOURCE")]
        public string Source { get; set; }
        [XmlElement("DESTINATION")]
        public string Destination { get; set; }
        [XmlElement("CMDLINE")]
        public string CmdLine { get; set; }

        [XmlIgnore]
        public bool IsSelected { get; set; }

        public ActionsPoolItemResource() { }
    }
}
