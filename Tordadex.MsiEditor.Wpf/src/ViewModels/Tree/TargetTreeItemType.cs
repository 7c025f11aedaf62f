/*
 * Kinds of target tree node; system and standard directories each have an Empty variant.
 */
namespace Tordadex.MsiEditor.Wpf.ViewModels.Tree
{
    public enum TargetTreeItemType
    {
        SystemDirectory,
        EmptySystemDirectory,
        StandardDirectory,
        EmptyStandardDirectory,
        File
    }
}
