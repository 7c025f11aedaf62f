using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace TranslationByMarkupExtension
{
    /// <summary>
    /// Reads the texts from the .resx resources of an assembly.
    /// </summary>
    public class ResxTranslationProvider : ITranslationProvider
    {
        private readonly ResourceManager resourceManager;

        /// <param name="baseName">The resources' root name, e.g. "AppvGenWpf.Properties.Resources".</param>
        /// <param name="assembly">The assembly that holds them.</param>
        public ResxTranslationProvider(string baseName, Assembly assembly)
        {
            this.resourceManager = new ResourceManager(baseName, assembly);
        }

        public object Translate(string key)
        {
            return this.resourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }

        public IEnumerable<CultureInfo> Languages
        {
            get
            {
                return new[] { new CultureInfo("en-US"), new CultureInfo("de-DE") };
            }
        }

        /// <summary>
        /// The text of the key from the program's translation provider (TranslationManager).
        /// </summary>
        public static string TranslateFromResource(string key)
        {
            return TranslationManager.Instance.Translate(key) as string;
        }
    }
}
