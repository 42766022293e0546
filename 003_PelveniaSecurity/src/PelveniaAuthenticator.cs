/*
 * Authenticates a username and password according to the configured AuthenticatorType. None
 * accepts everyone, Internal checks through PelveniaSecurity, and Ldap or Basic delegate to a
 * wrapped authenticator. On success the current thread's principal is set to a cached Pelvenia
 * principal for that user.
 */
namespace Pelvenia.Security
{
    using MiniHttpd;
    using System.Security.Principal;
    using System.Threading;

    public class PelveniaAuthenticator : IAuthenticator
    {
        private readonly AuthenticatorType authenticatorType;
        private readonly IAuthenticator realAuthenticator;

        public PelveniaAuthenticator(AuthenticatorType type)
        {
            switch (type)
            {
                case AuthenticatorType.Ldap:
                    realAuthenticator = new LdapAuthenticator("");
                    break;
                case AuthenticatorType.Basic:
                    realAuthenticator = new BasicAuthenticator();
                    break;
                // Any other type leaves realAuthenticator null, so Authenticate returns false for
                // every type except None and Internal.
                default:
                    break;
            }

            authenticatorType = type;
        }

        public bool Authenticate(string username, string password)
        {
            if (authenticatorType == AuthenticatorType.None)
            {
                // None returns before the principal is set, so Thread.CurrentPrincipal stays
                // unchanged.
                return true;
            }
            else
            {
                bool successLogin = false;
                if (authenticatorType == AuthenticatorType.Internal)
                {
                    // PelveniaSecurity must be configured first, or its user lookups throw
                    // InvalidOperationException.
                    var credentials = PelveniaSecurity.VerifyCredentials(username, password);
                    if (credentials != null && credentials.IsAuthenticated)
                        successLogin = true;
                }
                else
                {
                    if (realAuthenticator == null)
                    {
                        return false;
                    }

                    successLogin = realAuthenticator.Authenticate(username, password);
                }

                if (successLogin)
                {
                    Thread.CurrentPrincipal = PelveniaPrincipal.GetOrCreateCachedPelveniaPrincipal(new GenericIdentity(username, "Basic"), string.Empty, false);
                }

                return successLogin;
            }
        }
    }
}
