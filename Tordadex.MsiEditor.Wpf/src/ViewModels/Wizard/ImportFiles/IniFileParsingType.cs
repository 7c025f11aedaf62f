/*
 * Picks FileTable, IniFileTable or both; FileTable is 0 and the default.
 */
namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles
{
    public enum IniFileParsingType
    {
        FileTable,
        IniFileTable,
        BothFileAndIniFile
    }
}
