using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace TranslationByMarkupExtension
{
    /// <summary>
    /// The program's one translation source and its current language.
    /// </summary>
    public class TranslationManager
    {
        private static readonly TranslationManager instance = new TranslationManager();

        public static TranslationManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Raised after the current language has changed.
        /// </summary>
        public event EventHandler LanguageChanged;

        /// <summary>
        /// The UI culture of the current thread; setting it switches the texts to that language.
        /// </summary>
        public CultureInfo CurrentLanguage
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            set
            {
                if (value == null || value.Equals(Thread.CurrentThread.CurrentUICulture))
                    return;
                Thread.CurrentThread.CurrentUICulture = value;
                var handler = this.LanguageChanged;
                if (handler != null)
                    handler(this, EventArgs.Empty);
            }
        }

        public ITranslationProvider TranslationProvider { get; set; }

        /// <summary>
        /// Asked in turn for a key that the program's provider lacks: a library (e.g. the feedback
        /// dialogs) adds its own texts here, so they show whichever provider the program sets.
        /// </summary>
        public IList<ITranslationProvider> FallbackProviders { get; } = new List<ITranslationProvider>();

        /// <summary>
        /// The text of the key in the current language; "!key!" when no provider has such a text.
        /// </summary>
        public object Translate(string key)
        {
            var text = this.TranslationProvider == null ? null : this.TranslationProvider.Translate(key);
            foreach (var fallback in this.FallbackProviders)
                text = text ?? fallback.Translate(key);
            return text ?? string.Format("!{0}!", key);
        }

        public string this[string key]
        {
            get { return this.Translate(key) as string; }
        }
    }
}
