/*
 * Defines the root of a diff document, an XML element named diffFile holding localdrives,
 * services, registry and product sections, and writes it to disk. Serialize builds an
 * XmlSerializer for the whole type and streams the current instance into a newly created file, so
 * every section set on the object is written in one pass.
 */
namespace Tordadex.Sft.DiffSettings
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("diffFile")]
    public class DiffFile
    {
        [XmlElement("localdrives")]
        public LocalDrivers LocalDrivers { get; set; }

        [XmlElement("services")]
        public Services Services { get; set; }

        [XmlElement("registry")]
        public Registry Registry { get; set; }

        [XmlElement("product")]
        public Product Product { get; set; }

        /// <summary>
        /// Marked XmlIgnore, so this location is kept only in memory and never appears in the
        /// written XML.
        /// </summary>
        [XmlIgnore]
        public String DiffFileLocation { get; set; }

        #region Xml serialization

        /// <summary>
        /// Serialize custom object
        /// </summary>
        /// <param name="filePath">Path to file</param>
        public void Serialize(String filePath)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(DiffFile));
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");     // For removing xmlns:xsi and xmlns:xsd
            // Declare and instantiate XmlWriterSettings.  
            var settings = new XmlWriterSettings();
            // No XML declaration is written, and the output is UTF-16 with indented elements.
            settings.OmitXmlDeclaration = true;
            settings.CloseOutput = false;
            settings.Encoding = Encoding.Unicode;
            settings.Indent = true;

            // File.Create replaces any existing file at filePath.
            using (FileStream fileStream = System.IO.File.Create(filePath))
            {
                // Initialize  the XmlWriter
                XmlWriter writer = XmlWriter.Create(fileStream, settings);
                // Serialize using the XmlWriter.  
                serializer.Serialize(writer, this, ns);
            }
        }
        #endregion
    }
}
