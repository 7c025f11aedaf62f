/*
 * Three options valued 0 to 2; Existing is the default value.
 */
namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles
{
    public enum CompressionType
    {
        Existing,
        NewCabFile,
        Uncompressed
    }
}
