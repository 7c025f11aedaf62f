/*
 * Holds two fixed lists of Windows Installer directory property names for per-user folders, split
 * into a single-check group and a double-check group.
 */
using System.Collections.Generic;

namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles.Enums
{
    public static class PerUserDirectories
    {
        /// <summary>
        /// readonly fixes only the reference; any caller can still change the list contents.
        /// </summary>
        public static readonly List<string> DirectoriesForSingleCheck = new List<string>
        {
            "AppDataFolder",
            "LocalAppDataFolder",
            "PersonalFolder",
            "FavoritesFolder",
            "MyPicturesFolder",
            "ProfilesFolder",
            "SendToFolder",
            "TemplateFolder"
        };

        public static readonly List<string> DirectoriesForDoubleCheck = new List<string>
        {
            "DesktopFolder",
            "AdminToolsFolder",
            "ProgramMenuFolder",
            "StartMenuFolder",
            "StartupFolder"
        };
    }
}
