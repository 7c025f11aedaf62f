namespace Tordadex.MsiEditor.Lookup.MsiStandartTables
{
    /// <summary>
    /// Standard tables the editor reaches by name; ToString gives the table name, and
    /// Msi.Tables maps Validation to "_Validation". The names ending in "Table" are a second
    /// spelling of the same tables (ComponentTable is Component): Msi.Tables drops the ending,
    /// and MsiTable.TableType gives that spelling where there is one.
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
        Validation,
        ComponentTable,
        DirectoryTable,
        FileTable,
        RegistryTable,
        ShortcutTable
    }

    /// <summary>
    /// Tables that an editor view shows under the name of a standard table.
    /// </summary>
    public enum MsiCustomTables
    {
        FeatureComponents
    }
}
