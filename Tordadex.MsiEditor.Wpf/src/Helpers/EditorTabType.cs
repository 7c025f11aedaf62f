/*
 * Identifies the editor's eight tabs, ApplicationTab at 0 through TablesTab at 7.
 */
namespace Tordadex.MsiEditor.Wpf.Helpers
{
    public enum EditorTabType
    {
        ApplicationTab,
        FilesTab,
        RegistryTab,
        ShortcutsTab,
        FeaturesTab,
        CustomActionTab,
        PropertiesTab,
        TablesTab
    }
}
