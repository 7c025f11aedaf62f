using System;

namespace TranslationByMarkupExtension
{
    /// <summary>
    /// Marks a member whose texts come from the translation resources.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class ResxTranslationSupportAttribute : Attribute
    {
    }
}
