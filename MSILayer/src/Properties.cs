namespace MSILayer
{
    /// <summary>
    /// MSI public properties (with all capitals). Private properties (starting with underscore, e.g. "_ANSWERFILE") are always defined as new string.
    /// </summary>
    public class Properties
    {
        /// <summary>
        /// Root destination directory; the installer resolves it at run time.
        /// </summary>
        public const string TARGETDIR = "TARGETDIR";
        public const string INSTALLDIR = "INSTALLDIR";
        public const string CommonAppDataFolder = "CommonAppDataFolder";
        public const string LocalAppDataFolder = "LocalAppDataFolder";
        public const string MyPicturesFolder = "MyPicturesFolder";
        public const string ProgramFilesFolder = "ProgramFilesFolder";

        /// <summary>
        /// Windows folder, e.g. "C:\Windows"
        /// </summary>
        public const string WindowsFolder = "WindowsFolder";

        /// <summary>
        /// Common files folder, e.g. for 64-bit Windows "C:\Program Files\Common Files"
        /// </summary>
        public const string CommonFilesFolder = "CommonFilesFolder";

        /// <summary>
        /// "Administrative Tools" folder inside Start menu, e.g. for 64-bit Windows "C:\ProgramData\Microsoft\Windows\Start Menu\Programs\Administrative Tools"
        /// </summary>
        public const string AdminToolsFolder = "AdminToolsFolder";

        public const string FontsFolder = "FontsFolder";

        /// <summary>
        /// 16-bit Windows system directory
        /// </summary>
        public const string System16Folder = "System16Folder";
        /// <summary>
        /// Windows system directory
        /// </summary>
        public const string SystemFolder = "SystemFolder";
        public const string TempFolder = "TempFolder";
        public const string TemplateFolder = "TemplateFolder";
        public const string ProfilesFolder = "ProfilesFolder";
        public const string UserProfileFolder = "UserProfileFolder";
        public const string AppDataFolder = "AppDataFolder";
        public const string DesktopFolder = "DesktopFolder";
        public const string FavoritesFolder = "FavoritesFolder";
        public const string PersonalFolder = "PersonalFolder";
        /// <summary>
        /// Start menu folder
        /// </summary>
        public const string StartMenuFolder = "StartMenuFolder";
        public const string SendToFolder = "SendToFolder";
        public const string ProgramMenuFolder = "ProgramMenuFolder";

        /// <summary>
        /// Startup folder in Start menu
        /// </summary>
        public const string StartupFolder = "StartupFolder";

        /// <summary>
        /// Path to installation media (.msi file or CD)
        /// </summary>
        public const string SourceDir = "SourceDir";

        /// <summary>
        /// Spelled as a property name; the value is set by the installer, not read from this class.
        /// </summary>
        public const string AllUsersProfile = "AllUsersProfile";
    };
}
