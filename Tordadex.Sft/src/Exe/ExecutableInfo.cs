/*
 * Classifies a file by virtual machine (Win16, Win32 or Win64) and subsystem (windows or console).
 * Batch files and non-.exe files are decided by extension alone, without opening the file. For
 * .exe files, shell32 SHGetFileInfo reports the image type, which is matched against the signature
 * constants. Only LE or PE images go on to a Headers parse, whose optional header gives the
 * bitness and the subsystem.
 */
using System;
using System.Runtime.InteropServices;

namespace Tordadex.Sft.Exe
{
    class ExecutableInfo
    {
        /// <summary>
        /// Compared against the masked SHGetFileInfo result, one per executable format named.
        /// </summary>
        private const int LinearExecutableSignature = 0x454C;
        private const int NewExecutableSignature = 0x454E;
        private const int PortableExecutableSignature = 0x4550;
        private const int MsDosExecutableSignature = 0x5A4D;

        [DllImport("shell32.dll")]
        public static extern IntPtr SHGetFileInfo(
        string pszPath,
        uint dwFileAttributes,
        ref SHFILEINFO psfi,
        uint cbSizeFileInfo,
        uint uFlags);

        /// <summary>
        /// Extensions are matched case-insensitively; .bat and .cmd are checked before the .exe
        /// test, so they always report Win32 console.
        /// </summary>
        public static exeInfo getVmSubsystem(string fileName)
        {
            exeInfo retExeInfo = new exeInfo();

            if (fileName.EndsWith(".bat", StringComparison.CurrentCultureIgnoreCase) || fileName.EndsWith(".cmd", StringComparison.CurrentCultureIgnoreCase))
            {
                retExeInfo.vm = "Win32";
                retExeInfo.subsystem = "console";
                return retExeInfo;
            }

            else if (!(fileName.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase)))
            {
                retExeInfo.vm = "Win32";
                retExeInfo.subsystem = "windows";
                return retExeInfo;
            }
            SHFILEINFO shfinfo = new SHFILEINFO();
            IntPtr handle = SHGetFileInfo(fileName, 0, ref shfinfo, (uint)Marshal.SizeOf(shfinfo), 0x00002000);
            // Only the low 15 bits of the returned value are compared. A zero result falls to the
            // default case.
            int retval = handle.ToInt32() & 0x7FFF;

            switch (retval)
            {
                // A 16-bit Windows NE image is reported as Win16 windows.
                case NewExecutableSignature:
                    retExeInfo.subsystem = "windows";
                    retExeInfo.vm = "Win16";
                    break;
                // The headers are read only for LE or PE images.
                case LinearExecutableSignature:
                case PortableExecutableSignature:
                    {
                        Headers eh = new Headers(fileName);
                        // The header bitness decides which optional header is read; for a 64-bit
                        // image the vm is Win64.
                        if (eh.Is32BitHeader)
                        {
                            retExeInfo.vm = "Win32";
                            switch (eh.OptionalHeader32.Subsystem)
                            {
                                case (ushort)IMAGE_SUBSYSTEM.WINDOWS_GUI:
                                case (ushort)IMAGE_SUBSYSTEM.WINDOWS_CE_GUI:
                                    retExeInfo.subsystem = "windows";
                                    break;
                                case (ushort)IMAGE_SUBSYSTEM.WINDOWS_CUI:
                                case (ushort)IMAGE_SUBSYSTEM.NATIVE:
                                case (ushort)IMAGE_SUBSYSTEM.EFI_APPLICATION:
                                case (ushort)IMAGE_SUBSYSTEM.EFI_BOOT_SERVICE_DRIVER:
                                case (ushort)IMAGE_SUBSYSTEM.EFI_RUNTIME_DRIVER:
                                case (ushort)IMAGE_SUBSYSTEM.EFI_ROM:
                                    retExeInfo.subsystem = "console";
                                    break;

                                // For a 32-bit image, an unlisted subsystem leaves subsystem
                                // unset, while the 64-bit branch below reports console.
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            retExeInfo.vm = "Win64";
                            switch (eh.OptionalHeader64.Subsystem)
                            {
                                case (ushort)IMAGE_SUBSYSTEM.WINDOWS_GUI:
                                case (ushort)IMAGE_SUBSYSTEM.WINDOWS_CE_GUI:
                                    retExeInfo.subsystem = "windows";
                                    break;

                                default:
                                    retExeInfo.subsystem = "console";
                                    break;
                            }
                        }
                    }
                    break;
                // A plain MZ image without a newer header is reported as Win16 console.
                case MsDosExecutableSignature:
                    retExeInfo.subsystem = "console";
                    retExeInfo.vm = "Win16";
                    break;
                // Unrecognized results return exeInfo with vm and subsystem left at their
                // defaults.
                default:
                    break;
            }

            return retExeInfo;
        }
    }
}
