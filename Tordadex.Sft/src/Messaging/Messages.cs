namespace BusinessLayer.Common.Messaging
{
    /// <summary>
    /// Gives the user-facing text for a message key. The program sets its provider at its start.
    /// </summary>
    public interface IMessageProvider
    {
        string GetText(string key);
    }

    /// <summary>
    /// Message texts by key, shared by the package library and the programs over it. Without a
    /// provider, or for a key the provider does not know (null), the key itself is returned.
    /// </summary>
    public static class Messages
    {
        private static IMessageProvider provider;

        public static void SetMessageProvider(IMessageProvider messageProvider)
        {
            provider = messageProvider;
        }

        public static string GetText(string key)
        {
            var text = provider == null ? null : provider.GetText(key);
            return text ?? key;
        }
    }
}
