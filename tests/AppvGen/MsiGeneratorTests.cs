using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using AppvGenWpf.Generate;
using Tests.MsiLayer;
using Tordadex.Sft.Process;
using Xunit;

namespace Tests.AppvGen
{
    public class MsiGeneratorTests
    {
        /// <summary>
        /// The generators' constructors build the package tree, which holds WPF views (Windows
        /// only): the test gives them what a save leaves, the names of the files it wrote.
        /// </summary>
        [Fact]
        public void GenerateListsThePackagesFilesAndOsdInTheMsiTables()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Pkg Icons"));
            var names = new[] { "Pkg.sft", "Pkg_manifest.xml", "Word.osd", Path.Combine("Pkg Icons", "Word.ico") };
            // Sizes 10 to 13 let each File table row be matched to its file by its size.
            for (int i = 0; i < names.Length; i++)
                File.WriteAllBytes(Path.Combine(folder, names[i]), new byte[10 + i]);
            // No constructor runs, so every field not set below keeps its default.
            var sftGen = (SftGenerator)FormatterServices.GetUninitializedObject(typeof(SftGenerator));
            sftGen.SftFileName = names[0];
            sftGen.SftFile = new SftFile { Sections = new List<Section> { new INDX { PackageID = new Guid("11111111-2222-3333-4444-555555555555") } } };
            var osdGen = (OsdGenerator)FormatterServices.GetUninitializedObject(typeof(OsdGenerator));
            osdGen.PackageName = "Pkg";
            // The OSD generator lists every written file except the .sft, including the icon in
            // its subfolder.
            osdGen.FileNames = names.Skip(1).ToList();
            var template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "template.msi");

            new MsiGenerator(sftGen, osdGen, template) { ParentFolder = folder }.Generate();

            var msi = "\"" + Path.Combine(folder, "Pkg.msi") + "\"";
            // msiinfo export prints three header lines before the rows. Sorting the rows makes the
            // checks independent of table order.
            Func<string, string[]> rows = table => TestPackage.Run("msiinfo", "export " + msi + " " + table).Split('\n').Skip(3).Select(r => r.TrimEnd('\r')).Where(r => r != "").OrderBy(r => r).ToArray();
            Assert.Equal(new[]
            {
                "F1\tC1\tF1.SFT|Pkg.sft\t10\t\t\t0\t1",
                "F2\tC2\tF2.XML|Pkg_manifest.xml\t11\t\t\t0\t2",
                "F3\tC3\tF3.OSD|Word.osd\t12\t\t\t0\t3",
                "F4\tC4\tF4.ICO|Word.ico\t13\t\t\t0\t4",
            }, rows("File"));
            // The icon in "Pkg Icons" is the only component installed into the ICONS directory.
            Assert.Equal(new[] { "INSTALLDIR", "INSTALLDIR", "INSTALLDIR", "ICONS" }, rows("Component").Select(r => r.Split('\t')[2]));
            Assert.Contains("Complete\tC4", rows("FeatureComponents"));
            Assert.Contains("INSTALLDIR\tProgramFilesFolder\tPACKAGE|Pkg:.", rows("Directory"));
            Assert.Contains("ICONS\tINSTALLDIR\tICONS|Pkg Icons", rows("Directory"));
            Assert.Contains("ProductName\tPkg", rows("Property"));
            // The UpgradeCode is the INDX section's package ID, in braces.
            Assert.Contains("UpgradeCode\t{11111111-2222-3333-4444-555555555555}", rows("Property"));
            // There is one media row, and its last sequence (4) equals the number of files.
            Assert.Equal("1\t4\t\t\t\t", rows("Media").Single());
        }
    }
}
