/*
 * Runs one of three modes, -extract, -source or -apply, over a list of merge modules named in an
 * XML file. Results are written back into the same file, which is then saved. LoadXmlMsmList fills
 * the static fields every mode reads, so it must run before any mode method. Exit codes: 0 for
 * success or no arguments, 1 for an unknown mode, 2 for a missing XML path, 3 for bad or
 * incomplete XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using MsmMergeTypeLib;
using WindowsInstaller;
using ZetaLongPaths;
using Application = System.Windows.Forms.Application;
using Path = System.IO.Path;

namespace MsmApply {
    internal class Program {
        internal static int Main(string[] args) {
            if (args.Length == 0) {
                About();
                return 0;
            }

            // The mode switch is case-insensitive because of ToLower.
            if (args[0].ToLower() == "-extract") {
                if (args.Length < 2) {
                    Console.WriteLine("Wrong Arguments");
                    About();
                    return 2;
                }

                String xmlPath = args[1];
                LoadXmlMsmList(xmlPath);

                // Extract mode writes into extractpath, so it stops with code 3 when the root
                // attribute is absent or empty.
                if (String.IsNullOrEmpty(extractPath)) {
                    Console.WriteLine("Extract path is missing in XML");
                    return 3;
                }

                if (Msms.Count == 0 || doc == null || doc.Root == null) {
                    Console.WriteLine("Wrong XML file format");
                    return 3;
                }

                ExtractCABAndWriteXmlFileSequences();
                doc.Save(xmlPath);
            } else if (args[0].ToLower() == "-source") {
                if (args.Length < 2) {
                    Console.WriteLine("Wrong Arguments");
                    About();
                    return 2;
                }

                String xmlPath = args[1];
                LoadXmlMsmList(xmlPath);

                if (Msms.Count == 0 || doc == null || doc.Root == null) {
                    Console.WriteLine("Wrong XML file format");
                    return 3;
                }

                int filesExtracted = ExtractSource();
                // The sum of the file counts from every readable module is stored on the root as
                // the extracted attribute.
                doc.Root.SetAttributeValue("extracted", filesExtracted);
                doc.Save(xmlPath);
            } else if (args[0].ToLower() == "-apply") {
                if (args.Length < 2) {
                    Console.WriteLine("Wrong Arguments");
                    About();
                    return 2;
                }

                String xmlPath = args[1];
                LoadXmlMsmList(xmlPath);

                if (Msms.Count == 0 || doc == null || doc.Root == null) {
                    Console.WriteLine("Wrong XML file format");
                    return 3;
                }

                // Apply mode needs the feature attribute, because every module is merged into that
                // feature.
                if (String.IsNullOrEmpty(targetFeature)) {
                    Console.WriteLine("Feature name is missing in XML file");
                    return 3;
                }

                ApplyMsms();
                doc.Save(xmlPath);
            } else {
                Console.WriteLine("Wrong Arguments");
                return 1;
            }

            return 0;
        }

        private static void About() {
            Console.WriteLine("Usage:");
            Console.WriteLine("\t -extract <path_to_xml_msm_list>");
            Console.WriteLine("\t -apply ...");
            Console.WriteLine("(c) Tordadex Ukraine, for usage in MSI-Generator only");
            Console.ReadKey();
        }

        /// <summary>
        /// Text of each msm element under the root's msms element, in document order.
        /// </summary>
        private static readonly List<string> Msms = new List<string>();
        private static XDocument doc;
        /// <summary>
        /// Each stays null when its root attribute is absent.
        /// </summary>
        private static string extractPath, targetFeature, targetMsi;

        /// <summary>
        /// Replaces any earlier hasError element with an empty one. Each module whose language
        /// cannot be read is added to it as an msm element with an msm attribute. The method
        /// returns the total of ExtractFiles counts for the other modules.
        /// </summary>
        private static int ExtractSource() {
            if (doc.Root == null) {
                return 0;
            }

            XElement errors = doc.Root.Element("hasError");
            if (errors != null) {
                errors.Remove();
            }
            errors = new XElement("hasError");
            doc.Root.Add(errors);

            int noCabFilesExtracted = 0;
            foreach (string msm in Msms) {
                short? lang = MsmApply.GetMsmLanguage(msm);
                if (lang == null) {
                    var error = new XElement("msm");
                    error.SetAttributeValue("msm", msm);
                    errors.Add(error);
                } else {
                    noCabFilesExtracted += MsmApply.ExtractFiles(extractPath, msm, lang.Value);
                }
            }

            return noCabFilesExtracted;
        }
        /// <summary>
        /// Replaces the extracted and hasError elements. For each module with a readable language,
        /// its cabinet is unpacked and one file element is written per File row, with its key as id
        /// and its sequence as seq. Modules that fail go under hasError. Each readable module is
        /// opened twice: once here for the sequences and once inside ExtractCAB.
        /// </summary>
        private static void ExtractCABAndWriteXmlFileSequences() {
            if (doc.Root == null) {
                return;
            }

            XElement files = doc.Root.Element("extracted");
            XElement errors = doc.Root.Element("hasError");

            if (files != null) {
                files.Remove();
            }
            if (errors != null) {
                errors.Remove();
            }

            files = new XElement("extracted");
            errors = new XElement("hasError");

            doc.Root.Add(files);
            doc.Root.Add(errors);

            foreach (string msm in Msms) {
                var file = new XElement("msm");
                List<KeyValuePair<string, int>> seqs;
                short? lang = MsmApply.GetMsmLanguageAndSequence(msm, out seqs);
                if (lang != null) {
                    MsmApply.ExtractCAB(extractPath, msm);
                    file.SetAttributeValue("msm", msm);
                    foreach (var sequence in seqs) {
                        var element = new XElement("file");
                        element.SetAttributeValue("id", sequence.Key);
                        element.SetAttributeValue("seq", sequence.Value);
                        file.Add(element);
                    }
                    files.Add(file);
                } else {
                    file.SetAttributeValue("msm", msm);
                    errors.Add(file);
                }
            }
        }
        /// <summary>
        /// Replaces the errs element and merges each module into the msi attribute's database at
        /// TARGETDIR. Each failure is added as an err element whose err attribute is the result
        /// name and whose text is the module path.
        /// </summary>
        private static void ApplyMsms() {
            XElement errs = doc.Root.Element("errs");
            if (errs != null) {
                errs.Remove();
            }
            errs = new XElement("errs");
            doc.Root.Add(errs);

            foreach (string msm in Msms) {
                MsmApplyResult res = MsmApply.Apply(targetMsi, msm, targetFeature, "TARGETDIR");
                if (res != MsmApplyResult.Ok && res != MsmApplyResult.OkWithWarnings) {
                    XElement err = new XElement("err");
                    err.SetAttributeValue("err", res.ToString());
                    err.Value = msm;
                    errs.Add(err);
                }
            }
        }

        private static void LoadXmlMsmList(string xmlFilePath) {
            // Cleared first so a second load does not append to the previous list.
            Msms.Clear();
            doc = XDocument.Load(xmlFilePath);
            if (doc == null || doc.Root == null) {
                return;
            }

            XAttribute a = doc.Root.Attribute("extractpath");
            if (a != null) {
                extractPath = a.Value;
            }
            a = doc.Root.Attribute("feature");
            if (a != null) {
                targetFeature = a.Value;
            }
            a = doc.Root.Attribute("msi");
            if (a != null) {
                targetMsi = a.Value;
            }

            var msms = doc.Root.Element("msms");
            if (msms != null) {
                foreach (var msm in msms.Elements("msm")) {
                    Msms.Add(msm.Value);
                }
            }
        }
    }
}
