/*
 * Writes diagnostic text and XML dumps of parsed package structures to files, and can read an XML
 * dump back into an object. The plain list dumps turn each entry into one line through a private
 * get…String or get…Data helper. The machine registry dump instead walks the entries as a linked
 * tree through their pointer fields, indenting each depth with " │". The DumpToXml overloads build
 * a file name from the calling method and all pass to the three-argument overload, whose output
 * SectionFromDump can deserialize again. Every dump that writes opens a new writer that replaces
 * the file, except DumpIconNames, which appends.
 */
using System;
using Tordadex.Sft.Process;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;
using Tordadex.Sft.WpfHelpers;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;

namespace Tordadex.Sft.Helpers
{
    public static class DebugHelper
    {
        /// <summary>
        /// The list must hold at least one entry: element 0 is read first and is the root of the
        /// walk, so an empty list throws IndexOutOfRangeException.
        /// </summary>
        public static void DumpMachineVRDEntries(List<MachineVRDEntry> entries,string fileName)
        {
            var entriesArray = entries.ToArray();
            var entry = entriesArray[0];

            using (var dump = new StreamWriter(fileName))
                dumpMachineVRDEntries(entriesArray, 0, 0, dump, true);
        }

        public static void DumpVRDEntries(List<VRDEntry> entries, string fileName)
        {
            using (var dump = new StreamWriter(fileName))
                foreach (VRDEntry vrd in entries)
                {
                    dump.WriteLine(getVRDString(vrd));
                }
        }

        /// <summary>
        /// Prints entries[iCurrent] and everything below it, with uint.MaxValue marking "no link"
        /// in each pointer field. A key line (" ├&lt;&gt;") is followed by its value chain and then
        /// its child keys, one level deeper. A value (" ├::") and its whole PointerToNextKey chain
        /// print flat at the current level. Only a call with isFirst true walks the sibling keys.
        /// Example: key 0 (value 1, next 2), value 1 (no next) and key 2 (no links) print "
        /// ├&lt;&gt;" key 0, " │ ├::" value 1, then " ├&lt;&gt;" key 2.
        /// </summary>
        static void dumpMachineVRDEntries(MachineVRDEntry[] entries, uint iCurrent, int level, StreamWriter dump, bool isFirst)
        {
            dump.Flush();
            // One " │" per depth level, so nested entries line up under their parent.
            for (int i = 0; i < level; i++)
            {
                dump.Write(" │");
            }

            VRDAttribs attrib = entries[iCurrent].Attributes;

            if (entries[iCurrent].EntryType == RegistryEntryType.RegistryKey)
            {
                dump.Write(" ├<>");
                dump.WriteLine(getMachineVRDString(entries[iCurrent], attrib.ToString()));
                if (entries[iCurrent].PointerToValue != uint.MaxValue)
                    dumpMachineVRDEntries(entries, entries[iCurrent].PointerToValue, level + 1, dump,true);
                if (entries[iCurrent].PointerToChildKey != uint.MaxValue)
                    dumpMachineVRDEntries(entries, entries[iCurrent].PointerToChildKey, level + 1, dump,true);

                // Siblings share this call's level. A sibling call gets isFirst false, which ends
                // this loop at once, so the chain is walked only once.
                for (uint i = entries[iCurrent].PointerToNextKey; i != uint.MaxValue; i = entries[i].PointerToNextKey)
                {
                    if (!isFirst)
                        break;
                    dumpMachineVRDEntries(entries, i, level, dump, false);
                }
                        
            }
            else
            {
                dump.Write(" ├::");
                dump.WriteLine(getMachineVRDString(entries[iCurrent],  attrib.ToString()));

                for (uint i = entries[iCurrent].PointerToNextKey; i != uint.MaxValue; i = entries[i].PointerToNextKey)
                {
                    // Values after the first are printed here rather than by recursion, so they
                    // repeat the current level's indent themselves.
                    for (int l = 0; l < level; l++)
                        dump.Write(" │");
                            attrib = entries[i].Attributes;
                    dump.Write(" ├::");
                    dump.WriteLine(getMachineVRDString(entries[i], attrib.ToString()));
                }
            }
        }

        /// <summary>
        /// Value bytes are decoded as UTF-16 (Encoding.Unicode) and quoted. A null Value adds
        /// nothing to the line.
        /// </summary>
        static string getVRDString(VRDEntry vrd)
        {
            return vrd.Name + " (" + vrd.NameSize + ") [" + vrd.Attributes + "] <" + vrd.ValueType.ToString() + ">" + (vrd.Value != null ? " \"" + Encoding.Unicode.GetString(vrd.Value) + "\"" : "");
        }

        /// <summary>
        /// Same layout as getVRDString, but the attribute text comes from the caller. The null
        /// branch concatenates as an empty string.
        /// </summary>
        static string getMachineVRDString(MachineVRDEntry vrd, string attrib)
        {
            return vrd.Name + " (" + vrd.NameSize + ") [" + attrib + "] <" + vrd.ValueType.ToString() + ">" + (vrd.Value != null ? " \"" + Encoding.Unicode.GetString(vrd.Value) + "\"" : null);
        }

        static string getFontData(FontDataEntry vrd)
        {
            return "EntrySize: (" + vrd.EntrySize+ ") EntryBlockHeaderSize:(" + vrd.EntryBlockHeaderSize
                + ") Flag:<" + vrd.EntryFlags.ToString() + "> Path:(" + vrd.Path.ToString() + ") | PathOffset(" + vrd.PathOffset.ToString() + ") | PathSize"+
                vrd.PathSize.ToString();
        }

        /// <summary>
        /// An empty list returns before the file is opened, so no file is created or replaced.
        /// Otherwise a "___" line comes before one line per entry.
        /// </summary>
        public static void DumpFontData(List<FontDataEntry> entries, string fileName)
        {
            if (entries.Count == 0)
                return;
            
            var entriesArray = entries.ToArray();
            var entry = entriesArray[0];

            using (var dump = new StreamWriter(fileName))
            { 
                dump.WriteLine("___");
                foreach (FontDataEntry item in entries)
                {
                    dump.WriteLine(getFontData(item));

                }
            }
        }

        /// <summary>
        /// Same flow as DumpFontData: nothing is written for an empty list, else a "___" line and
        /// then one line per object entry.
        /// </summary>
        internal static void DumpNTObjectData(List<NTObjectsEntry> entries, string fileName)
        {
            if (entries.Count == 0)
                return;

            var entriesArray = entries.ToArray();
            var entry = entriesArray[0];

            using (var dump = new StreamWriter(fileName))
            {
                dump.WriteLine("___");
                foreach (NTObjectsEntry item in entries)
                {
                    dump.WriteLine(getNTObjectData(item));
                }
            }
        }

        private static string getNTObjectData(NTObjectsEntry item)
        {
            return "EntrySize(" + item.EntrySize + ") EntryBlockHeaderSize(" + item.EntryBlockHeaderSize
                 + ") ObjectName(" + item.ObjectName + ") NameSize(" + item.NameSize + ") NameOffset(" 
                + item.NameOffset + ")";
        }

        /// <summary>
        /// Writes no header line. An empty list leaves the file untouched.
        /// </summary>
        internal static void DumpVFSEntries(List<ListOfVFSEntry> entries, string fileName)
        {
            if (entries.Count == 0)
                return;

            using (var dump = new StreamWriter(fileName))
            {
                foreach (ListOfVFSEntry item in entries)
                {
                    dump.WriteLine(getVFSData(item));
                }
            }
        }

        private static string getVFSData(ListOfVFSEntry item)
        {
            return "(size:" + item.EntrySize + ")[sub:" + item.SubentryCount + "]{res:" + item.Reserved 
                + "}[name:" + item.Name + "]{nameO:" + item.NameOffset + "}(nameS:" + item.NameSize
                + ")(snameO:" + item.ShortnameOffset + ")(sname:" + item.Shortname 
                + ")(snameS:" + item.ShortnameSize + ")";
        }
        
        /// <summary>
        /// Opens the file in append mode, so each call adds one line and creates the file only if
        /// it is missing.
        /// </summary>
        internal static void DumpIconNames(string kind, string sourse, string name, string fileName)
        {
            using (var dump = new StreamWriter(fileName, true))
            {
                dump.WriteLine(getIconString(kind, sourse, name));
            }
        }

        private static string getIconString(string kind, string sourse, string name)
        {
            return "_" + kind + " |  SOURCE(" + sourse + ") || NAME(" + name + ")";
        }

        /// <summary>
        /// Serializes the whole list as XML by the list's runtime type and replaces any existing
        /// file. SectionFromDump&lt;List&lt;MappingDataEntry&gt;&gt; reads it back.
        /// </summary>
        internal static void DumpMappingData(List<MappingDataEntry> entries, string fileName)
        {
            
            var xmlSerializer = new XmlSerializer(entries.GetType());
            TextWriter rdr = new StreamWriter(fileName);
            xmlSerializer.Serialize(rdr, entries);
            rdr.Flush();
            rdr.Close();
        }

        /// <summary>
        /// T must match the type stored in the file, because the deserialized object is cast
        /// straight to T; a mismatch fails in Deserialize or in the cast.
        /// </summary>
        public static T SectionFromDump<T>(string fileName) where T : new()
        {
            using (TextReader tr = new StreamReader(fileName))
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                var myReader = System.Xml.XmlReader.Create(tr);
                var str2 = xmlSerializer.Deserialize(myReader);
                return (T)str2;
            }
        }

        /// <summary>
        /// Adds EntrySize, DataLength and NameSize for each entry. Example: (16, 4, 10) and (16, 0,
        /// 6) give 30 + 22 = 52. An empty list gives 0.
        /// </summary>
        public static uint calcVRDEntriesSize(List<VRDEntry> list)
        {
            uint size = 0;
            foreach (var item in list)
            {
                size += item.EntrySize + item.DataLength + item.NameSize;
            }
            return size;
        }

        /// <summary>
        /// Frame 1 of the stack is the method that called DumpToXml. A call from method Read of
        /// class Parser writes OutputFolder\dumps\Parser_Read.xml, and repeated calls from that
        /// method overwrite it.
        /// </summary>
        public static void DumpToXml<T>(T obj)
        {
            StackTrace stackTrace = new StackTrace();
            var caller = stackTrace.GetFrame(1).GetMethod();
            var func = caller.Name;
            var cls = caller.DeclaringType.Name;
            var filename = Path.Combine(BindingHelper.Instance.OutputFolder, "dumps", cls + "_" + func + ".xml");
            DumpToXml(obj, filename, false);
        }

        /// <summary>
        /// The mark goes before the method name: mark "before" from Parser.Read gives
        /// Parser_before_Read.xml. A null or empty mark gives the same name as the one-argument
        /// overload.
        /// </summary>
        public static void DumpToXml<T>(T obj, string mark)
        {
            StackTrace stackTrace = new StackTrace();
            var caller = stackTrace.GetFrame(1).GetMethod();
            var func = caller.Name;
            var cls = caller.DeclaringType.Name;
            var filename = Path.Combine(BindingHelper.Instance.OutputFolder, "dumps", cls + "_" + (string.IsNullOrEmpty(mark) ? "" : mark + "_") + func + ".xml");
            DumpToXml(obj, filename, true);
        }

        /// <summary>
        /// Creates the target folder if it is missing, then serializes obj by its runtime type, so
        /// obj must not be null.
        /// </summary>
        public static void DumpToXml<T>(T obj, string fileName, bool marked)
        {
            var folder = Path.GetDirectoryName(fileName);
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            var xsi = new XmlSerializer(obj.GetType());

            var ns = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace stops the serializer from adding its
            // default xsi and xsd namespace declarations to the root element.
            ns.Add("","");
            // The output has no XML declaration and is indented, with each attribute on its own
            // line. CheckCharacters is off, so characters that are invalid in XML are written
            // instead of raising an exception.
            var xwriterSettings = new System.Xml.XmlWriterSettings() { OmitXmlDeclaration = true, CloseOutput = false
                , Encoding = Encoding.UTF8, Indent = true, NewLineOnAttributes = true , CheckCharacters = false};
            using (TextWriter rdr = new StreamWriter(fileName))
            {
                var xWriter = System.Xml.XmlWriter.Create(rdr,xwriterSettings);
                    xsi.Serialize(xWriter, obj,ns);
            }
        }

        /// <summary>
        /// Formats a mapping entry as its attributes and path flags, then each path followed by its
        /// size.
        /// </summary>
        private static string getMappData(MappingDataEntry item)
        {
            return "<" + item.Attributes + "> {" + item.PathFlags + "} [" + item.PackagePath + "] (" + item.PackagePathSize
                + ") [" + item.VirtualizedPath + "] (" + item.VirtualizedPathSize + ")";
        }
    }
}
