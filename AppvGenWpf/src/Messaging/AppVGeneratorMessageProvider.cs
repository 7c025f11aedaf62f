using System.Collections.Generic;
using BusinessLayer.Common.Messaging;

namespace AppvGenWpf.Messaging
{
    /// <summary>
    /// The App-V Generator's message texts by key, for itself and the package library (Messages).
    /// A key missing here gives null, and Messages then shows the key.
    /// </summary>
    public class AppVGeneratorMessageProvider : IMessageProvider
    {
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "CAN_CON_TO_IN_THE_OSD_FIL", "Cannot convert the value '{0}' to {1} in the OSD file {2}." },
            { "CAN_PAR_DIF_FIL", "Cannot parse the capture diff file." },
            { "CAN_PAR_PRO_EXP_FIL", "Cannot parse the Options Explorer ruleset file." },
            { "CUR_NODE_HAS_KEY", "The current key already has a key named '{0}'." },
            { "CUR_NODE_HAS_VALUE", "The current key already has a value named '{0}'." },
            { "DEF_ICO_NOT_EXT", "The default icon was not extracted." },
            { "DEF_VAL_DAT_TYP_MUS_BE_REG", "The data type of the (Default) value must be REG_SZ." },
            { "DIAL_DEL", "Delete" },
            { "DIAL_DEL_FIL", "Do you want to delete {0} file(s)?" },
            { "DIAL_DEL_SOM_FOLD", "Do you want to delete the folder '{0}'?" },
            { "DIAL_DEL_SOM_OSD", "Do you want to delete the OSD file '{0}'?" },
            { "DIAL_DEL_SOM_RegValue", "Do you want to delete the selected registry value(s)?" },
            { "DIAL_DEL_SOM_Registry_Key", "Do you want to delete the registry key '{0}'?" },
            { "DIAL_DEL_SOM_Serv", "Do you want to delete the service '{0}'?" },
            { "DIF_FIL_NOT_FOU", "The capture diff file was not found." },
            { "DIF_FIL_SUC_PAR", "The capture diff file was parsed." },
            { "DIR_DOE_NOT_EXI_AND_CAN_BE_CRE", "The folder of '{0}' does not exist and cannot be created." },
            { "ERR", "Error" },
            { "ERROR_SAVING_CONFIG", "The settings could not be saved." },
            { "EXP_STOP", "The export was stopped." },
            { "EXP_TO", "Exporting to {0}..." },
            { "EXP_TO_SUC_FIN", "The export to {0} is finished." },
            { "FILE_IS_LOCK", "The file is locked by another process:" },
            { "FIL_DOE_EXI_SKI", "The file {0} does not exist and is skipped." },
            { "FIL_IS_LOCK_C_SAVE", "The file is locked by another process and cannot be saved:" },
            { "FIL_NAM_IS_ALR_EXI", "A file named '{0}' already exists." },
            { "FOLDER_NO_ACCESS", "The folder cannot be read:" },
            { "FOL_NAM_IS_ALR_EXI", "A folder named '{0}' already exists." },
            { "ICO_WAS_NOT_EXT", "The icon was not extracted:" },
            { "IMP_FIN", "The import is finished." },
            { "IMP_FROM", "Importing from {0}..." },
            { "LNK_FIL_CAN_BE_CRE", "The shortcut {0} cannot be created." },
            { "LOA_THR_STO", "Loading was stopped." },
            { "MISS_ICON_FOR_LNK", "The icon of the shortcut is missing:" },
            { "MIS_INF_ABO_LNK_FIL_OSD_CRE_FAI", "The shortcut {0} lacks information: no OSD file is made for it." },
            { "MIS_TAR_PAT_FOR_LNK_FIL", "The shortcut {0} has no target path." },
            { "MIS_WOR_FOR_LNK_FIL", "The shortcut {0} has no working folder." },
            { "NAM_CAB_EMPT", "The name cannot be empty." },
            { "OPT_ITE_SUC_PAR", "The Options Explorer ruleset was parsed." },
            { "OPT_ITE_SUC_PAR_Error", "The Options Explorer ruleset could not be parsed." },
            { "OSD_FIL_ARE_FOU", "{0} OSD file(s) for this package were found. Do you want to open them?" },
            { "OSD_FIL_CON_ERR_IN_THE_FOL_SEC", "The OSD file {0} has errors in these sections:\n{1}" },
            { "OSD_FIL_CORUPTED", "The OSD file {0} is corrupted." },
            { "OSD_SAV_SUC", "The OSD file was saved." },
            { "OSD_SUC_PAR", "The OSD file {0} was parsed." },
            { "PAC_CAN_BE_LIN_WIT_ITS", "A package cannot be linked with itself." },
            { "PAC_SUC_SAV_TO", "The package was saved to " },
            { "PAR", "Parsing {0}..." },
            { "PARSE_REG", "Parsing the virtual registry..." },
            { "PAR_FIL_SYS_VIE", "Parsing the virtual file system..." },
            { "PAR_THR_STO", "Parsing was stopped." },
            { "PLE_OPE_PAC_FIR", "Please open a package first." },
            { "REG_SEA_FIN", "The registry search is finished." },
            { "REG_SEA_STA", "The registry search has started." },
            { "SAM_FIL_NAM", "A file named '{0}' already exists. Do you want to replace it?" },
            { "SAV_CHA", "The package has changed. Do you want to save it?" },
            { "SAV_THR_STO", "Saving was stopped." },
            { "SELC_DRV", "Select a drive" },
            { "SEL_FIL_FOR_IMP_TITLE", "Select the files to import" },
            { "SEL_PAC_CON_SUB_THA_WON_LIN_AUT", "The selected package has dependencies of its own that are not linked automatically." },
            { "SER", "Saving {0}..." },
            { "SFT_FIL_SUC_PAR", "The SFT file was parsed." },
            { "SNAP2CRT_LABEL", "Taking the snapshot of the machine after the installation..." },
            { "SNAP2CRTDone_LABEL", "The snapshot after the installation is taken." },
            { "SNAPCompare_LABEL", "Comparing the snapshots..." },
            { "LoadToPrevState", "The previous snapshot file cannot be removed; it is in use." },
            { "THA_YOU_FOR_USI_APP_GEN_HAV_A_NIC_DAY", ". Thank you for using App-V Generator!" },
            { "THE_PAC_ARE_ALR_LIN", "The packages are already linked." },
            { "TRIAL_MES", "{0} is not available in the evaluation version." },
            { "UNU_REG_TYP_DET", ": unusual registry type detected." },
            { "WARN", "Warning" },
            { "WRON_CHAR", "The character '{0}' is not allowed." },
        };

        public string GetText(string key)
        {
            string text;
            return Texts.TryGetValue(key, out text) ? text : null;
        }
    }
}
