/*
 * Declares two enums: ExactMatch or RegExp search type, and FS or REG area.
 */
namespace AppvGenWpf.OptionsExplorer.SubClasses
{
    public enum SrchType { ExactMatch, RegExp }
    public enum AreaType { FS, REG }
}
