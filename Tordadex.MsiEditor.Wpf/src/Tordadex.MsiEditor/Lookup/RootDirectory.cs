using System.Xml.Linq;

namespace Tordadex.MsiEditor.Lookup
{
    /// <summary>
    /// A standard folder of LookupConfig.xml: the Directory row the editor adds for it, and whether
    /// the package of the configuration has it.
    /// </summary>
    public class RootDirectory
    {
        private readonly Msi msi;

        public RootDirectory(XElement element, Msi msi)
        {
            this.msi = msi;
            DirecotryId = (string)element.Attribute("Id");
            DefaultDir = (string)element.Attribute("DefaultDir");
            DirectoryParent = (string)element.Attribute("Parent");
            IsPrimaryShortcutFolder = (bool?)element.Attribute("PrimaryShortcutFolder") ?? false;
        }

        public string DirecotryId { get; private set; }

        public string DefaultDir { get; private set; }

        /// <summary>
        /// Id of the parent folder; null for the root (TARGETDIR).
        /// </summary>
        public string DirectoryParent { get; private set; }

        /// <summary>
        /// A folder where shortcuts belong (desktop, start menu).
        /// </summary>
        public bool IsPrimaryShortcutFolder { get; private set; }

        public bool IsExistInCurrentMsi
        {
            get
            {
                var table = msi == null ? null : msi.Tables["Directory"];
                return table != null && table.Rows.GetByKeys(DirecotryId) != null;
            }
        }
    }
}
