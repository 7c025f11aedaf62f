namespace Tordadex.MsiEditor.Lookup.MsiStandartTables
{
    /// <summary>
    /// Standard tables the editor reaches by name; ToString gives the table name, and
    /// Msi.Tables maps Validation to "_Validation".
    /// </summary>
    public enum MsiStandardTables
    {
        Component,
        Condition,
        Control,
        Directory,
        Feature,
        FeatureComponents,
        File,
        Icon,
        IniFile,
        Media,
        Registry,
        Validation
    }
}
