/*
 * Tests for writing and reading OSD package descriptors and the actions pool as XML files. Each
 * test gets a path in its own new temp folder from TempFile, writes or serializes to it, then
 * checks the XML with XDocument or reads it back. One test builds a SoftPkg in memory, one reads a
 * minimal descriptor and re-serializes it, and one round-trips an ActionsPool.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Tordadex.Sft.ActionsPool.Classes;
using Tordadex.Sft.ActionsPool.XML;
using Tordadex.Sft.Process.OSD;
using Xunit;

namespace Tests.Sft
{
    public class OsdAndActionsPoolTests
    {
        /// <summary>
        /// Returns a path that does not yet exist, inside a fresh folder whose name is a GUID in N
        /// format (32 hex digits, no hyphens), so tests never share or overwrite each other's
        /// files; the folders are not deleted.
        /// </summary>
        internal static string TempFile(string name)
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Deserialize ends by re-sorting the WPF scripts view, which runs on Windows only; the
        /// written descriptor is checked here.
        /// </summary>
        [Fact]
        public void SoftPkgSerializeWritesTheOsdDescriptor()
        {
            var osd = new SoftPkg { Guid = "G1", Name = "Editor", Version = "1.0", Implementation = new Implementation(), Dependency = new Dependency() };
            osd.Package.Name = "Pkg";
            osd.Implementation.CodeBase.HRefType = "RTSPS";
            osd.Implementation.CodeBase.HRefPckName = ".sft";
            osd.Implementation.VirtualEnv.Registry.Add(new RegKey { Hive = "HKLM", Key = "Software\\App" });
            // The script with ID 1 is added before the one with ID 0, yet the asserts expect the
            // batch script first, so serialized order follows ID rather than insertion order.
            osd.Dependency._scripts.Add(new Script { ID = 1, HRef = "second.cmd" });
            osd.Dependency._scripts.Add(new Script { ID = 0, ScriptBody = new ScriptBodyClass { Language = ScriptBodyLanguage.Batch, ScriptBody = "echo 1" } });
            var path = TempFile("Editor.osd");

            osd.Serialize(path);

            // Compared as raw text so the exact declaration, including standalone="no", is
            // checked.
            Assert.StartsWith("<?xml version=\"1.0\" standalone=\"no\" ?>", File.ReadAllText(path));
            var root = XDocument.Load(path).Root;
            Assert.Equal("SOFTPKG", root.Name.LocalName);
            Assert.Equal("Editor", (string)root.Attribute("NAME"));
            var implementation = root.Element("IMPLEMENTATION");
            // The expected HREF joins the type, the server placeholder, port 322 and the package
            // name with the .sft extension.
            Assert.Equal("RTSPS://%SFT_SOFTGRIDSERVER%:322/Pkg.sft", (string)implementation.Element("CODEBASE").Attribute("HREF"));
            Assert.Equal("HKLM", (string)implementation.Element("VIRTUALENV").Element("REGISTRY").Element("REGKEY").Attribute("HIVE"));
            var scripts = root.Element("DEPENDENCY").Elements("SCRIPT").ToList();
            Assert.Equal("Batch", (string)scripts[0].Element("SCRIPTBODY").Attribute("LANGUAGE"));
            Assert.Equal("echo 1", scripts[0].Element("SCRIPTBODY").Value);
            Assert.Equal("second.cmd", (string)scripts[1].Element("HREF"));
        }

        /// <summary>
        /// A descriptor without a DEPENDENCY element, whose HREF names no port.
        /// </summary>
        [Fact]
        public void SoftPkgReadsADescriptorWithoutDependencyOrPort()
        {
            var path = TempFile("Other.osd");
            File.WriteAllText(path, "<SOFTPKG GUID=\"G2\" NAME=\"Other\" VERSION=\"1.0\"><IMPLEMENTATION><CODEBASE HREF=\"HTTP://server/Other.sft\" /></IMPLEMENTATION></SOFTPKG>");

            var osd = SoftPkg.Deserialize(path);
            osd.Implementation.CodeBase.HRefPckName = "assets/Other.sft";
            osd.Serialize(path);

            // The source HREF had no port, so the rewritten one gains the HTTP default, 80, and
            // the new package path replaces the old one.
            Assert.Equal("HTTP://server:80/assets/Other.sft", (string)XDocument.Load(path).Root.Element("IMPLEMENTATION").Element("CODEBASE").Attribute("HREF"));

            // The stock server address, typed without a slash or a package after the port.
            osd.Implementation.CodeBase.HRef = OSDtemplate.DefaultServerHref;
            // Parsing the stock address with nothing after the port gives port 322 and an empty
            // package name.
            Assert.Equal("322", osd.Implementation.CodeBase.HRefPort);
            Assert.Equal(string.Empty, osd.Implementation.CodeBase.HRefPckName);
        }

        [Fact]
        public void ActionsPoolSerializeAndDeserializeKeepTheItemsAndResources()
        {
            var pool = new ActionsPool();
            var item = new ActionsPoolItem { Name = "Copy", Description = "copies" };
            item.ResourcesList.Add(new ActionsPoolItemResource { Type = ActionsPoolResourceType.JScript, Event = ScriptEvents.LAUNCH, Timing = ScriptTimings.POST, CmdLine = "run.js" });
            pool.ItemsList.Add(item);
            var path = TempFile("pool.xml");

            pool.Serialize(path);
            var read = ActionsPool.Deserialize(path);

            var resource = read.ItemsList.Single().ResourcesList.Single();
            Assert.Equal("Copy", read.ItemsList[0].Name);
            Assert.Equal(ActionsPoolResourceType.JScript, resource.Type);
            Assert.Equal(ScriptTimings.POST, resource.Timing);
            Assert.Equal("run.js", resource.CmdLine);
            // Reading a file that does not exist yields null rather than an exception.
            Assert.Null(ActionsPool.Deserialize(path + ".missing"));
        }
    }
}
