/*
 * Declares the language enum, whose only member is English.
 */
namespace AppvGenWpf.Configurations
{
    public enum LanguageType { English }
}
