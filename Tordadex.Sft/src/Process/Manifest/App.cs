/*
 * Defines the XML shape of a package manifest for XmlSerializer: a PACKAGE root with identity
 * attributes and an APPLIST of APP elements, where each app holds its shortcuts and one TYPELIST.
 * Package.Serialize writes the tree to a file after an XML declaration written by hand.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Tordadex.Sft.Process.Manifest
{
    [XmlRoot("PACKAGE")]
    [Serializable]
    public class Package
    {
        [XmlAttribute("GUID")]
        public string Guid { get; set; }
        [XmlAttribute("NAME")]
        public string Name { get; set; }
        [XmlAttribute("VERSION")]
        public string Version { get; set; }
        [XmlAttribute("VERSIONGUID")]
        public string VersionGuid { get; set; }
        [XmlArray("APPLIST")]
        [XmlArrayItem("APP")]
        public List<App> AppList { get; set; }

        public void Serialize(string filePath)
        {
            XmlSerializer xs = new XmlSerializer(typeof(Package));
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding xsi
            // and xsd declarations to the root.
            ns.Add("", "");

            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            // The writer's own declaration is suppressed because the one with standalone="no" is
            // written to the file first; without this the file would hold two.
            settings.OmitXmlDeclaration = true;
            // The writer leaves the FileStream open, and the using block closes it.
            settings.CloseOutput = false;
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.NewLineOnAttributes = true;

            String hdr = "<?xml version=\"1.0\" standalone=\"no\" ?>" + Environment.NewLine;
            byte[] buff = System.Text.Encoding.UTF8.GetBytes(hdr);
            int len = buff.Length;

            // FileMode.Create replaces any existing file at filePath.
            using (System.IO.FileStream file = System.IO.File.Open(filePath, System.IO.FileMode.Create))
            {
                file.Write(buff, 0, len);

                System.Xml.XmlWriter xw = System.Xml.XmlWriter.Create(file, settings);
                xs.Serialize(xw, this, ns);
            }
        }
    }

    [Serializable]
    public class App
    {
        [XmlAttribute("NAME")]
        public string Name { get; set; }
        [XmlAttribute("VERSION")]
        public string Version { get; set; }
        [XmlAttribute("ICON")]
        public string Icon { get; set; }
        [XmlAttribute("OSD")]
        public string OSD { get; set; }
        [XmlArray("SHORTCUTLIST")]
        [XmlArrayItem("SHORTCUT")]
        public List<Shortcut> ShortcutList { get; set; }
        /// <summary>
        /// A single object marked XmlElement gives one TYPELIST element directly under APP, unlike
        /// the wrapped SHORTCUTLIST.
        /// </summary>
        [XmlElement("TYPELIST")]
        public TypeList TypeListList { get; set; }
    }

    /// <summary>
    /// The file types an app opens: one FILETYPE per extension, then the ProgIds of its descriptor.
    /// </summary>
    [Serializable]
    public class TypeList
    {
        /// <summary>
        /// A list marked XmlElement writes FILETYPE elements straight inside TYPELIST with no
        /// wrapper, while the ProgId list below gets a PROGIDLIST wrapper.
        /// </summary>
        [XmlElement("FILETYPE")]
        public List<Filetype> FiletypeList { get; set; }
        [XmlArray("PROGIDLIST")]
        [XmlArrayItem("PROGID")]
        public OSD.ProgIdList ProgIdList { get; set; }

        /// <summary>
        /// Both lists start empty, so callers can add items without null checks.
        /// </summary>
        public TypeList()
        {
            FiletypeList = new List<Filetype>();
            ProgIdList = new OSD.ProgIdList();
        }
    }

    [Serializable]
    public class Filetype
    {
        [XmlAttribute("EXT")]
        public string Extension { get; set; }
        [XmlAttribute("CONTENTTYPE")]
        public string ContentType { get; set; }
        [XmlAttribute("PERCEIVEDTYPE")]
        public string PerceivedType { get; set; }
        [XmlAttribute("PROGID")]
        public string ProgId { get; set; }
        /// <summary>
        /// Kept as a string, so the attribute carries whatever text is set, with no boolean
        /// conversion.
        /// </summary>
        [XmlAttribute("SHELLNEW")]
        public string ShellNewEnabled { get; set; }
    }

    [Serializable]
    public class Shortcut
    {
        [XmlAttribute("LOCATION")]
        public string Location { get; set; }
        [XmlAttribute("ICON")]
        public string Icon { get; set; }
        [XmlAttribute("PARAMETERS")]
        public string Parameters { get; set; }
        [XmlAttribute("DISPLAY")]
        public string Display { get; set; }
    }
}
