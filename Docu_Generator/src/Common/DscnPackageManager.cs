using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml.Linq;
using Docu_Generator.Common.Model;

namespace Docu_Generator.Common
{
    /// <summary>
    /// Reads and writes .dscn scenario packages: a zip of the images, their RTF notes and the
    /// manifest scenario.xml, which lists the screenshots in their order with what the recorder saw.
    /// </summary>
    public static class DscnPackageManager
    {
        private const string ManifestName = "scenario.xml";

        /// <summary>
        /// Writes the screenshots of ScreenshotRepository into a package.
        /// </summary>
        public static void SaveDscnPackage(string path)
        {
            var manifest = new XElement("Scenario", new XAttribute("Version", 1));
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                var screenshots = ScreenshotRepository.Instance.Items;
                for (int i = 0; i < screenshots.Count; i++)
                {
                    var item = screenshots[i];
                    var name = (i + 1).ToString("D4");
                    var element = new XElement("Screenshot", new XAttribute("Image", name + Path.GetExtension(item.Source)));
                    using (var entry = zip.CreateEntry(name + Path.GetExtension(item.Source)).Open())
                    using (var image = File.OpenRead(item.Source))
                    {
                        image.CopyTo(entry);
                    }

                    if (item.HasAnnotation)
                    {
                        element.Add(new XAttribute("Note", name + ".rtf"));
                        WriteEntry(zip, name + ".rtf", item.Annotation);
                    }

                    if (item.MousePosition.HasValue)
                    {
                        element.Add(new XAttribute("X", item.MousePosition.Value.X), new XAttribute("Y", item.MousePosition.Value.Y));
                    }

                    AddText(element, "UserAction", item.UserAction);
                    AddText(element, "ApplicationInfo", item.ApplicationInfo);
                    AddText(element, "EditContent", item.EditContent);
                    manifest.Add(element);
                }

                WriteEntry(zip, ManifestName, manifest.ToString());
            }
        }

        /// <summary>
        /// Loads the screenshots of the package into ScreenshotRepository; the images are unpacked
        /// into the cache folder.
        /// </summary>
        public static void LoadDscnPackage(string path)
        {
            StorageManager.ClearCache();
            ScreenshotRepository.Instance.Clear();
            using (var zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
            {
                var manifest = XElement.Parse(ReadEntry(zip, ManifestName));
                foreach (var element in manifest.Elements("Screenshot"))
                {
                    var image = Path.Combine(StorageManager.CacheFolder, Path.GetFileName((string)element.Attribute("Image")));
                    using (var entry = zip.GetEntry((string)element.Attribute("Image")).Open())
                    using (var file = File.Create(image))
                    {
                        entry.CopyTo(file);
                    }

                    var item = new ScreenshotItem
                    {
                        Source = image,
                        UserAction = (string)element.Element("UserAction"),
                        ApplicationInfo = (string)element.Element("ApplicationInfo"),
                        EditContent = (string)element.Element("EditContent")
                    };
                    if (element.Attribute("Note") != null)
                    {
                        item.Annotation = ReadEntry(zip, (string)element.Attribute("Note"));
                    }

                    if (element.Attribute("X") != null)
                    {
                        item.MousePosition = new Point((int)element.Attribute("X"), (int)element.Attribute("Y"));
                    }

                    ScreenshotRepository.Instance.Add(item);
                }
            }
        }

        private static void AddText(XElement element, string name, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                element.Add(new XElement(name, text));
            }
        }

        private static void WriteEntry(ZipArchive zip, string name, string text)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(text);
            }
        }

        private static string ReadEntry(ZipArchive zip, string name)
        {
            using (var reader = new StreamReader(zip.GetEntry(name).Open(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
