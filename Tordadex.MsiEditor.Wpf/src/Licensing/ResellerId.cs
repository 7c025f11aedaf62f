namespace Tordadex.MsiEditor.Wpf.Licensing
{
    public enum ResellerId

    {
        /// <summary>
        /// Tordadex is 0 and so the default for an unset ResellerId.
        /// </summary>
        Tordadex,
        ShareIt
    }
}
