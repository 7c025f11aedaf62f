/*
 * Immutable value holding the connection settings that ZendeskAdapter checks in its constructor:
 * the URL and login must be non-empty, and at least one of password or security token must be set.
 */
namespace VALVINEX.Common.Adapters
{
    /// <summary>Zendesk credentials</summary>
    public struct ZendeskCredentials
    {
        /// <summary>Url</summary>
        public readonly string Url;

        /// <summary>Login</summary>
        public readonly string Login;

        /// <summary>Password</summary>
        public readonly string Password;

        /// <summary>Security Token</summary>
        public readonly string SecurityToken;

        /// <summary>Constructor</summary>
        /// <param name="url">Url</param>
        /// <param name="login">Login</param>
        /// <param name="password">Password</param>
        /// <param name="securityToken">Security token</param>
        public ZendeskCredentials(string url, string login, string password, string securityToken)
        {
            // No validation happens here; null or empty values surface only when an adapter is
            // constructed.
            Url = url;
            Login = login;
            Password = password;
            SecurityToken = securityToken;
        }
    }
}
