namespace Tordadex.MsiEditor.Wpf.Configuration
{
    /// <summary>
    /// application's languages
    /// </summary>
    public enum LanguageType
    {
        /// <summary>
        /// English is 0, so an unset LanguageType value is English.
        /// </summary>
        English,
        German
    }
}
