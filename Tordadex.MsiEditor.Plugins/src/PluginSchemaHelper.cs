/*
 * Reads a *.plugin XML file into an EditorPluginConfig and returns null when the file is missing
 * or cannot be read or parsed.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Tordadex.MsiEditor.Plugins.Schema;

namespace Tordadex.MsiEditor.Plugins
{
    public class PluginSchemaHelper
    {

        public static EditorPluginConfig Deserialize(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(EditorPluginConfig));
                    // DTDs are skipped and no XmlResolver is set, so reading fetches no external
                    // DTDs or entities.
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    // FileShare.Read lets other readers open the file at the same time; both the
                    // stream and the reader are closed when the block exits, including on an
                    // exception.
                    using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var reader = XmlReader.Create(fs, settings))
                    {
                        // The document element must be <root> with no namespace, as
                        // EditorPluginConfig declares; any other root, or malformed XML, throws
                        // and ends in null.
                        var editorPluginConfig = (EditorPluginConfig)serializer.Deserialize(reader);

                        return editorPluginConfig;
                    }
                }
                catch (Exception)
                {
                }
            }
            // Reached for a missing file and after any exception while opening or parsing; the
            // exception itself is discarded.
            return null;
        }

        
    }
}
