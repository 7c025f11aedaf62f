using System.Collections.Generic;
using System.Globalization;

namespace TranslationByMarkupExtension
{
    /// <summary>
    /// A source of translated texts, looked up by key in the current UI culture.
    /// </summary>
    public interface ITranslationProvider
    {
        /// <summary>
        /// The text of the key, or null when the source has none.
        /// </summary>
        object Translate(string key);

        /// <summary>
        /// The cultures the source holds texts for.
        /// </summary>
        IEnumerable<CultureInfo> Languages { get; }
    }
}
