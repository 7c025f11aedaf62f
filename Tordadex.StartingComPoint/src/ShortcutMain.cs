namespace Tordadex.MsiEditor.Utils
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;
    using IWshRuntimeLibrary;
    using MSILayer;

    /// <summary>
    /// One shortcut file, with what a row of the MSI Shortcut table takes from it.
    /// </summary>
    [XmlType("Shortcut")]
    public class ShortcutData
    {
        public string FileName { get; set; }
        public string Target { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public string Description { get; set; }
        public string IconFile { get; set; }
        public int IconIndex { get; set; }
        public int ShowCmd { get; set; }
        public string Hotkey { get; set; }
    }

    /// <summary>
    /// Reads shortcut files through the Windows Script Host and writes them as a list that the MSI editor imports.
    /// </summary>
    public class ShortcutMain
    {
        /// <summary>
        /// The list's file: the MSI editor reads it once this program has exited with code 0.
        /// </summary>
        public static readonly string ListPath = Path.Combine(Path.GetTempPath(), "Tordadex.StartingComPoint.xml");

        private readonly List<ShortcutData> shortcuts = new List<ShortcutData>();

        /// <summary>
        /// Every path must name an existing shortcut file; an advertised (MSI) shortcut gets its installed target.
        /// </summary>
        public void BuildShortcuts(string[] paths)
        {
            var shell = new WshShellClass();
            foreach (string path in paths)
            {
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("Shortcut file not found", path);
                }

                var link = (IWshShortcut)shell.CreateShortcut(path);
                string iconLocation = link.IconLocation;
                int comma = iconLocation.LastIndexOf(',');
                this.shortcuts.Add(new ShortcutData
                {
                    FileName = link.FullName,
                    Target = GetAdvertisedTarget(link.FullName) ?? link.TargetPath,
                    Arguments = link.Arguments,
                    WorkingDirectory = link.WorkingDirectory,
                    Description = link.Description,
                    IconFile = comma < 0 ? iconLocation : iconLocation.Substring(0, comma),
                    IconIndex = comma < 0 ? 0 : int.Parse(iconLocation.Substring(comma + 1)),
                    ShowCmd = link.WindowStyle,
                    Hotkey = link.Hotkey
                });
            }
        }

        public void Serialize()
        {
            using (var stream = File.Create(ListPath))
            {
                new XmlSerializer(typeof(List<ShortcutData>), new XmlRootAttribute("Shortcuts")).Serialize(stream, this.shortcuts);
            }
        }

        /// <summary>
        /// The installed key file of an advertised shortcut's component; null when the shortcut is not advertised
        /// or the component is not installed locally.
        /// </summary>
        private static string GetAdvertisedTarget(string file)
        {
            var productCode = new StringBuilder(39);
            var featureId = new StringBuilder(39);
            var componentCode = new StringBuilder(39);
            try
            {
                if (MSIAPI.MsiGetShortcutTarget(file, productCode, featureId, componentCode) != (int)MSIERROR.ERROR_SUCCESS || productCode.Length == 0)
                {
                    return null;
                }

                int size = 1024;
                var path = new StringBuilder(size);
                return MSIAPI.MsiGetComponentPath(productCode.ToString(), componentCode.ToString(), path, ref size) == InstallState.Local ? path.ToString() : null;
            }
            catch (TypeLoadException)
            {
                // Off Windows msi.dll has no installed-product functions: no shortcut there is advertised.
                return null;
            }
        }
    }
}
