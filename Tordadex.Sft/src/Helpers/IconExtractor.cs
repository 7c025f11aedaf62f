/*
 * Gets icons for files through shell32 and writes them to .ico files. A non-negative icon index
 * uses IconHelper to extract seven best-fit sizes from 256 down to 16 pixels and merge them into
 * one icon. A negative index falls back to the shell's icon for the file, saved as a single image
 * through IconLib. Failures in the shell lookup and in the multi-size path are caught, so the
 * caller gets null or no output file rather than an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.IconLib;
using TAFactory.IconPack;
using Tordadex.Sft.Exe;


namespace Tordadex.Sft.Helpers
{
    public class IconExtractor
    {
        [DllImport("shell32.dll")]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);


        internal enum IMAGE_TYPE : uint
        {
            IMAGE_BITMAP = 0,
            IMAGE_ICON = 1,
            IMAGE_CURSOR = 2,
            IMAGE_ENHMETAFILE = 3
        }

        /// <summary>
        /// Flag values for the uFlags argument of SHGetFileInfo. SHGFI_LARGEICON is zero, so the
        /// large size applies whenever SHGFI_SMALLICON is absent.
        /// </summary>
        const uint SHGFI_ICON = 0x100;
        const uint SHGFI_LARGEICON = 0x0;    // 'Large icon
        const uint SHGFI_SMALLICON = 0x1;    // 'Small icon
        const uint SHGFI_SHELLICONSIZE = 0x4;
        const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        const uint SHGFI_ADDOVERLAYS = 32;
        const uint SHGFI_OPENICON = 0x00000002;

        [DllImport("comctl32.dll", SetLastError = true)]
        public static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);

        [DllImport("shell32.dll")]
        static extern IntPtr ExtractIcon(IntPtr hInst, string lpszExeFileName, int nIconIndex);

        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        static extern UInt32 ExtractIconEx(
              string szFileName
            , int nIconIndex
            , IntPtr[] phiconLarge
            , IntPtr[] phiconSmall
            , UInt32 nIcons);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        extern static bool DestroyIcon(IntPtr handle);

        /// <summary>
        /// The large request also asks for the open-state icon. The small request adds
        /// SHGFI_USEFILEATTRIBUTES, so the shell goes by the path's extension and the passed
        /// attributes (0) instead of the file on disk. The call's return value is not checked: on
        /// failure hIcon stays zero, Icon.FromHandle throws, and null is returned.
        /// </summary>
        public static Icon GetIcon(string File, IconSize Size = IconSize.Large)
        {
            SHFILEINFO Info = new SHFILEINFO();
            
            if(Size == IconSize.Large)
                SHGetFileInfo(File, 0, ref Info,(uint) Marshal.SizeOf(Info), SHGFI_ICON | SHGFI_OPENICON);
            else
                SHGetFileInfo(File, 0, ref Info, (uint)Marshal.SizeOf(Info), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SHGFI_SMALLICON);
            Icon icon = null;
            try
            {
                 icon = Icon.FromHandle(Info.hIcon);
            }
            catch (Exception)
            { }
            return icon;
        }

        private static IntPtr GetIconPtr(string File, IconSize Size = IconSize.Large)
        {
            IntPtr res;
            SHFILEINFO Info = new SHFILEINFO();

            if (Size == IconSize.Large)
                res = SHGetFileInfo(File, 0, ref Info, (uint)Marshal.SizeOf(Info), SHGFI_ICON | SHGFI_OPENICON);
            else
                res = SHGetFileInfo(File, 0, ref Info, (uint)Marshal.SizeOf(Info), SHGFI_ICON | SHGFI_USEFILEATTRIBUTES | SHGFI_SMALLICON);

            return res;
        }

        public static void SaveIcon(string file, int iconIndex, string output)
        {
            // This branch has no catch, so a null icon from GetIcon reaches SaveIcon(Icon,
            // string), and the exception it raises there goes to the caller.
            if (iconIndex < 0)
            {
                Icon icon = GetIcon(file, IconSize.Large);
                SaveIcon(icon, output);
                return;
            }

            try
            {
                // All seven sizes come from the same icon index, and the merged icon holds one
                // image per size.
                Icon ico256 = IconHelper.ExtractBestFitIcon(file, iconIndex, new Size(256, 256));
                Icon ico128 = IconHelper.ExtractBestFitIcon(file, iconIndex, new Size(128, 128));
                Icon ico72 = IconHelper.ExtractBestFitIcon(file, iconIndex, new Size(72, 72));
                Icon ico64 = IconHelper.ExtractBestFitIcon(file, iconIndex, new Size(64, 64));
                Icon ico48 = IconHelper.ExtractBestFitIcon(file, iconIndex, new Size(48, 48));
                Icon ico32 = IconHelper.ExtractBestFitIcon(file, iconIndex, new Size(32, 32));
                Icon ico16 = IconHelper.ExtractBestFitIcon(file, iconIndex, new Size(16, 16));

                Icon sico = IconHelper.Merge(ico256, ico128, ico72, ico64, ico48, ico32, ico16);

                // File.Create replaces an existing output file.
                System.IO.FileStream fileStream = System.IO.File.Create(output);
                sico.Save(fileStream);
                fileStream.Close();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// The icon is saved before DestroyIcon releases the handle, because the Icon object still
        /// draws on that handle.
        /// </summary>
        private static void SaveIcon(IntPtr iconPtr, string output)
        {
            Icon icon = Icon.FromHandle(iconPtr);
            SaveIcon(icon, output);
            DestroyIcon(iconPtr);
        }

        /// <summary>
        /// Converts the icon to a bitmap and writes it as a single-image icon in IconLib's WinXP
        /// format.
        /// </summary>
        private static void SaveIcon(Icon icon, string output)
        {
            var singleIcon = new SingleIcon("MySingleton");
            Bitmap b = icon.ToBitmap();
            singleIcon.CreateFrom(b, IconOutputFormat.WinXP);
            singleIcon.Save(output);
        }
    }
}
