/*
 * Declares two enums: a three-value delete answer and six deletable item kinds.
 */
namespace AppvGenWpf.AdditionalForms
{
    public enum DeleteAnswerType
    {
        Yes,
        No,
        Default
    }
    public enum DeleteType
    {
        Files, Folder, RegistryKey, RegistryValues, Servises, Osd
    }
}
