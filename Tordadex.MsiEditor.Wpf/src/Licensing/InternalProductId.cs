/*
 * Four product identifiers, valued 0 to 3 in declaration order.
 */
namespace Tordadex.MsiEditor.Wpf.Licensing
{
    public enum InternalProductId
    {
        AppVGenerator,
        MsiGenerator,
        DokuGenerator,
        MsiEditor
    }
}
