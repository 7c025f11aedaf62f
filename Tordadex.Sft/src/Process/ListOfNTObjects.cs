/*
 * Holds a fixed list of NT object name entries, built once by the static constructor and exposed
 * through one read-only property. Each entry ends with two '\0' characters. The list is in ordinal
 * character order: the 16 entries bounded by '*' come first, because '*' sorts before letters,
 * followed by the 76 plain entries.
 */
using System.Collections.Generic;

namespace Tordadex.Sft.Process
{
    class ListOfNTObjects
    {
        /// <summary>
        /// Created in the static constructor and never replaced afterwards.
        /// </summary>
        private static List<string> listOfNTObjects;

        /// <summary>
        /// The runtime runs the static constructor once, before the type is first used, so every
        /// caller sees the fully filled list.
        /// </summary>
        static ListOfNTObjects()
        {
            listOfNTObjects = new List<string>();
            setValuesInList();
        }

        /// <summary>
        /// Adds 92 entries. The two trailing '\0' characters are part of each string, so "WMI\0\0"
        /// has length 5 and does not equal "WMI".
        /// </summary>
        private static void setValuesInList()
        {
            // Lowercase entries with '*' on both sides, in alphabetical order.
            listOfNTObjects.Add("*cicero*\0\0");
            listOfNTObjects.Add("*ctf*\0\0");
            listOfNTObjects.Add("*dfmap*\0\0");
            listOfNTObjects.Add("*dfroot*\0\0");
            listOfNTObjects.Add("*dfshared*\0\0");
            listOfNTObjects.Add("*ime*\0\0");
            listOfNTObjects.Add("*msfthistory*\0\0");
            listOfNTObjects.Add("*mso*\0\0");
            listOfNTObjects.Add("*primaryword*\0\0");
            listOfNTObjects.Add("*ras*\0\0");
            listOfNTObjects.Add("*satori*\0\0");
            listOfNTObjects.Add("*sens*\0\0");
            listOfNTObjects.Add("*settings*\0\0");
            listOfNTObjects.Add("*urlzones*\0\0");
            listOfNTObjects.Add("*wininet*\0\0");
            listOfNTObjects.Add("*zones*\0\0");
            // Entries without '*', in ordinal order, where uppercase letters sort before
            // lowercase: "DINPUTWINMM" comes before "DfRoot", and '_' sorts after 'W' but before
            // 'c'.
            listOfNTObjects.Add("ASP_Perf_\0\0");
            listOfNTObjects.Add("AUTOENRL\0\0");
            listOfNTObjects.Add("ActSaverSEEvent\0\0");
            listOfNTObjects.Add("Citrix ICA\0\0");
            listOfNTObjects.Add("ContentFilter_\0\0");
            listOfNTObjects.Add("ContentIndex_\0\0");
            listOfNTObjects.Add("Cor_Private_IPCBlock\0\0");
            listOfNTObjects.Add("Cor_Public_IPCBlock\0\0");
            listOfNTObjects.Add("DBWinMutex\0\0");
            listOfNTObjects.Add("DHCP\0\0");
            listOfNTObjects.Add("DINPUTWINMM\0\0");
            listOfNTObjects.Add("DfRoot\0\0");
            listOfNTObjects.Add("DfShared\0\0");
            listOfNTObjects.Add("DmAdmin\0\0");
            listOfNTObjects.Add("Dmio\0\0");
            listOfNTObjects.Add("Explorer\0\0");
            listOfNTObjects.Add("Fax_Perf_\0\0");
            listOfNTObjects.Add("GuardEventmm\0\0");
            listOfNTObjects.Add("GuardMutexmm\0\0");
            listOfNTObjects.Add("GuardSemmm\0\0");
            listOfNTObjects.Add("HPlug\0\0");
            listOfNTObjects.Add("HTTPEXT\0\0");
            listOfNTObjects.Add("IAS_Perf_\0\0");
            listOfNTObjects.Add("IEUser32\0\0");
            listOfNTObjects.Add("IPSEC_\0\0");
            listOfNTObjects.Add("ISAPISearch_\0\0");
            listOfNTObjects.Add("InetInfo_\0\0");
            listOfNTObjects.Add("InternetLicense\0\0");
            listOfNTObjects.Add("LDM\0\0");
            listOfNTObjects.Add("LSA_RPC\0\0");
            listOfNTObjects.Add("LSCSPMUTEX\0\0");
            listOfNTObjects.Add("MAPI\0\0");
            listOfNTObjects.Add("MMHook\0\0");
            listOfNTObjects.Add("MSDTC\0\0");
            listOfNTObjects.Add("MSFT.\0\0");
            listOfNTObjects.Add("MidiMapper\0\0");
            // Characters such as ',', '.', '-' and a trailing '_' are part of the entries exactly
            // as written.
            listOfNTObjects.Add("Mutex,\0\0");
            listOfNTObjects.Add("NDDE\0\0");
            listOfNTObjects.Add("NTFSDRV\0\0");
            listOfNTObjects.Add("NamedBuffer,\0\0");
            listOfNTObjects.Add("Ntms\0\0");
            listOfNTObjects.Add("OTSLookupObject\0\0");
            listOfNTObjects.Add("OleDf\0\0");
            listOfNTObjects.Add("PS_SERVICE\0\0");
            listOfNTObjects.Add("PnP_\0\0");
            listOfNTObjects.Add("PowerProfile\0\0");
            listOfNTObjects.Add("RasPbFile\0\0");
            listOfNTObjects.Add("ReSyncKernel\0\0");
            listOfNTObjects.Add("RegEvent\0\0");
            listOfNTObjects.Add("RotHint\0\0");
            listOfNTObjects.Add("RouterPreInit\0\0");
            listOfNTObjects.Add("SC_AutoStart\0\0");
            listOfNTObjects.Add("SETTerm\0\0");
            listOfNTObjects.Add("SFT-\0\0");
            listOfNTObjects.Add("SWPLAY\0\0");
            listOfNTObjects.Add("ScNet\0\0");
            listOfNTObjects.Add("ScmCreate\0\0");
            listOfNTObjects.Add("SharedPerfIPCBlock\0\0");
            listOfNTObjects.Add("W32Time_\0\0");
            listOfNTObjects.Add("WDMAUD\0\0");
            listOfNTObjects.Add("WINMGMT_\0\0");
            listOfNTObjects.Add("WMI\0\0");
            listOfNTObjects.Add("WinMM\0\0");
            listOfNTObjects.Add("WinSta\0\0");
            listOfNTObjects.Add("Wininet\0\0");
            listOfNTObjects.Add("Wkssvs\0\0");
            listOfNTObjects.Add("__ComCatalogCache__\0\0");
            listOfNTObjects.Add("__R_\0\0");
            listOfNTObjects.Add("crypt32\0\0");
            listOfNTObjects.Add("hardwaremixer\0\0");
            listOfNTObjects.Add("mixercallback\0\0");
            listOfNTObjects.Add("mmGlobalPNP\0\0");
            listOfNTObjects.Add("msgina\0\0");
            listOfNTObjects.Add("netfxcustomperfcounters.1.0\0\0");
            listOfNTObjects.Add("shell\0\0");
            listOfNTObjects.Add("svcctrl\0\0");
        }

        /// <summary>
        /// Returns the live shared list, not a copy, so any change a caller makes is seen by all
        /// other callers.
        /// </summary>
        public static List<string> GetListOfNTObjects
        {
            get { return listOfNTObjects; }
        }
    }
}
