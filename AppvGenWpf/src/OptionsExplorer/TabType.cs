/*
 * Declares the five tab kinds, Rules through Sections, as one enum.
 */
namespace AppvGenWpf.OptionsExplorer
{
    public enum TabType { Rules, Conditions, Areas, Exclusions, Sections }
}
