namespace Tordadex.Sft.Utils
{
    public static class Win32Api
    {
        public static bool Is64BitOperatingSystem()
        {
            return System.Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// Extracts the first icon of a program (given in register form, e.g.
        /// %CSIDL_PROGRAM_FILES%\App\app.exe) into the temp folder under icoName; null when the
        /// program has no icon.
        /// </summary>
        public static LnkIcons ShortcutIconGet(string target, string icoName)
        {
            var tempPath = System.IO.Path.Combine(Configuration.SftConfig.TempFolder, icoName);
            if (System.IO.File.Exists(tempPath))
                System.IO.File.Delete(tempPath);
            Helpers.IconExtractor.SaveIcon(SpecialFolders.GetStandartFolderPath(target), 0, tempPath);
            return System.IO.File.Exists(tempPath) ? new LnkIcons(tempPath, icoName) : null;
        }
    }
}
