/*
 * Declares one six-member enum of actions, from ActionCancel to ActionNone.
 */
namespace AppvGenWpf.AdditionalForms
{
    public enum DirExistAction
    {
        ActionCancel,
        ActionChange,
        ActionMerge,
        ActionOverride,
        ActionIgnore,
        ActionNone
    }
}
