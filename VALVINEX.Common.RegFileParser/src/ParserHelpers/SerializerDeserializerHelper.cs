using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VALVINEX.Common.RegFileParser.ParserHelpers
{
    public static class SerializerDeserializerHelper
    {
        /// <summary>
        /// Serializes a List of RegistryEntry to xmlFileName.
        /// </summary>
        /// <param name="registryEntries">List of RegistryEntry to serialize.</param>
        /// <param name="xmlFileName">Name of file to serialize.</param>
        public static void Serialize(List<RegistryEntry> registryEntries, string xmlFileName)
        {
            // Only the XML-visible properties of each entry are written.
            XmlSerializer s = new XmlSerializer(typeof(List<RegistryEntry>));
            using (TextWriter w = new StreamWriter(xmlFileName))
            {
                s.Serialize(w, registryEntries);
            }
        }

        /// <summary>
        /// De-serializes a filePath entry into a RegistryEntry class.
        /// </summary>
        /// <param name="filePath">File to de-serialize.</param>
        public static object Deserialize(string filePath)
        {
            object count;
            var s = new XmlSerializer(typeof(List<RegistryEntry>));
            using (TextReader r = new StreamReader(filePath))
            {
                count = s.Deserialize(r);
            }

            return count;
        }
    }
}
