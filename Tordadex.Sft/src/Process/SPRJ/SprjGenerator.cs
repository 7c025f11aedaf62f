using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Tordadex.Sft.Process.OSD;
using Tordadex.Sft.WpfHelpers;

namespace Tordadex.Sft.Process.SPRJ
{
    /// <summary>
    /// Writes the package's project, "&lt;package&gt;.sprj" beside the .sft: the package's name, GUID,
    /// comments, asset folder, mount drive, output folder, its .sft and .osd files, the filters
    /// and schema paths, and the special-folder map it was built with.
    /// </summary>
    public class SprjGenerator
    {
        private readonly SftGenerator sftGen;
        private readonly List<SoftPkg> osdFiles;
        private readonly BindingHelper helper;
        private readonly string mntDrive;
        private readonly Dictionary<string, string> folders;

        public SprjGenerator(SftGenerator sftGen, List<SoftPkg> osdFiles, BindingHelper helper, string mntDrive, Dictionary<string, string> folders)
        {
            this.sftGen = sftGen;
            this.osdFiles = osdFiles;
            this.helper = helper;
            this.mntDrive = mntDrive;
            this.folders = folders;
        }

        /// <summary>
        /// Relative to the current directory, where the save writes the package.
        /// </summary>
        public string SprjFileName
        {
            get { return Path.ChangeExtension(sftGen.SftFileName, ".sprj"); }
        }

        public void Generate()
        {
            new XDocument(new XElement("PROJECT",
                new XAttribute("NAME", helper.PackageName ?? string.Empty),
                new XAttribute("GUID", sftGen.SftFile.GetSection<INDX>().PackageID.ToString("B").ToUpper()),
                new XAttribute("SFT", sftGen.SftFileName),
                new XAttribute("ASSETDIR", helper.AssetDir ?? string.Empty),
                new XAttribute("MOUNTDRIVE", mntDrive ?? string.Empty),
                new XAttribute("OUTPUTFOLDER", helper.OutputFolder ?? string.Empty),
                new XAttribute("FILTERS", helper.PathToFilters ?? string.Empty),
                new XAttribute("SCHEMA", helper.PathToDefaultSchema ?? string.Empty),
                new XElement("COMMENTS", helper.Comments ?? string.Empty),
                (osdFiles ?? new List<SoftPkg>()).Select(osd => new XElement("OSD", osd.Name + ".osd")),
                (folders ?? new Dictionary<string, string>()).Select(f => new XElement("FOLDER", new XAttribute("NAME", f.Key), f.Value))))
                .Save(SprjFileName);
        }
    }
}
