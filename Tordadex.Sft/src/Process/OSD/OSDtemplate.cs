/*
 * Holds default strings for a new OSD: package and SoftGrid versions, server address and server
 * name, package name, VM value, subsystem and SysGuard file name.
 */
namespace Tordadex.Sft.Process.OSD
{
    public struct OSDtemplate
    {
        /// <summary>
        /// These are static fields, not constants, so reassigning one changes the default for every
        /// later reader.
        /// </summary>
        public static string DefaultPackageVersion = "1.0.0.0";
        public static string DefaultSoftGridVersion = "4.6.0.0";
        public static string DefaultServerHref = @"RTSPS://%SFT_SOFTGRIDSERVER%:322";
        public static string DefaultServerHrefName = "%SFT_SOFTGRIDSERVER%";
        public static string DefaultName = "NewOSD";
        public static string DefaultVmValue = "windows";
        public static string DefaultSubSystem = "Win32";
        public static string DefaultSysGuardFile = "osguard.cp";
    }

}
