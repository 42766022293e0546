using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Example;
using Pelvenia.Common.Security.Model;
using Pelvenia.Security;
using Xunit;

namespace Pelvenia.Tests
{
    /// <summary>
    /// The plug-ins as their hosts call them: WCF's authorization policy and user name validator,
    /// and MiniHttpd's authenticator.
    /// </summary>
    public class HostTests
    {
        /// <summary>
        /// Configures a fresh copy of the shipped store and adds the user with every role in it.
        /// The returned object carries the PermToken that AddOrUpdateUser fills in.
        /// </summary>
        private static UserInformation AddAdministrator(string name, string password)
        {
            Store.Configure();
            var user = new UserInformation { Username = name, Roles = PelveniaSecurity.GetRoles() };
            PelveniaSecurity.AddOrUpdateUser(user);
            PelveniaSecurity.SetUserPassword(name, password);
            return user;
        }

        private static WebHeaderCollection Headers(string name, string value)
        {
            var headers = new WebHeaderCollection();
            headers.Add(name, value);
            return headers;
        }

        [Fact]
        public void PolicyPutsThePrincipalOfTheTokensUser()
        {
            var user = AddAdministrator("kate", "pw");

            // A token in the query string alone is enough to name the user and grant the
            // Administrator role.
            var byQuery = PolicyHost.Get("?authToken=" + user.PermToken, null);
            Assert.Contains("name: kate", byQuery);
            Assert.Contains("IsInRole(Administrator): True", byQuery);

            // In the Basic header only the password part carries the token; the user part "any"
            // does not decide the name.
            var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes("any:" + user.PermToken));
            Assert.Contains("name: kate", PolicyHost.Get("", new GenericIdentity("Token"), Headers("Authorization", "Basic " + basic)));
        }

        [Fact]
        public void PolicyRefusesBruteForcingHostsAndCountsTheirBadTokens()
        {
            AddAdministrator("liam", "pw");
            for (int i = 0; i < 10; i++) PelveniaSecurity.IncreaseFailedLogin("127.0.0.1", "guess" + i);

            // This request is still answered, as Anonymous, yet its unknown token is counted as
            // the eleventh failure.
            Assert.Contains("name: Anonymous", PolicyHost.Get("?authToken=unknown", null, Headers("X-Forwarded-For", "forwarded-host")));
            Assert.True(PelveniaSecurity.IsBruteForcing("127.0.0.1"));
            // The forwarded-for header is the client's to set: another value, or none, is still this host.
            Assert.Contains("refused: SecurityException", PolicyHost.Get("?authToken=unknown", null, Headers("X-Forwarded-For", "other-host")));
            // Even with no token and no header, the host is now refused.
            Assert.Contains("refused: SecurityException", PolicyHost.Get("", null));
        }

        [Fact]
        public void PolicyCountsABadTokenFromTheBasicHeader()
        {
            AddAdministrator("lena", "pw");
            for (int i = 0; i < 10; i++) PelveniaSecurity.IncreaseFailedLogin("127.0.0.1", "guess" + i);

            var basic = Convert.ToBase64String(Encoding.UTF8.GetBytes("any:unknown"));
            // An unknown token in the header leaves the transport's identity "Token" as the name,
            // but it is counted against the host all the same.
            Assert.Contains("name: Token", PolicyHost.Get("", new GenericIdentity("Token"), Headers("Authorization", "Basic " + basic)));
            Assert.True(PelveniaSecurity.IsBruteForcing("127.0.0.1"));
        }

        [Fact]
        public void ValidatorSetsThePrincipalOfTokenOrCredentials()
        {
            var user = AddAdministrator("mia", "pw");
            var validator = new PelveniaUserNameValidator();

            // A "Token" user name with a PermToken sets a PelveniaPrincipal for that token's user.
            validator.Validate("Token", user.PermToken);
            Assert.Equal("mia", Thread.CurrentPrincipal.Identity.Name);
            Assert.IsType<PelveniaPrincipal>(Thread.CurrentPrincipal);
            // Cleared first so the next check proves that the credentials path sets the principal
            // itself.
            Thread.CurrentPrincipal = null;
            validator.Validate("mia", "pw");
            Assert.Equal("mia", Thread.CurrentPrincipal.Identity.Name);
            // A null user name throws ArgumentNullException; bad passwords and unknown tokens
            // throw SecurityTokenException.
            Assert.Throws<ArgumentNullException>(() => validator.Validate(null, "pw"));
            Assert.Throws<SecurityTokenException>(() => validator.Validate("mia", "bad"));
            Assert.Throws<SecurityTokenException>(() => validator.Validate("Token", "unknown"));
        }

        [Fact]
        public void AuthenticatorPassesNoneAndChecksInternalAgainstTheStore()
        {
            AddAdministrator("noah", "pw");

            // AuthenticatorType.None accepts any name and password without consulting the store.
            Assert.True(new PelveniaAuthenticator(AuthenticatorType.None).Authenticate("anyone", "anything"));
            var authenticator = new PelveniaAuthenticator(AuthenticatorType.Internal);
            // Cleared so that the null check below shows a failed login sets no PelveniaPrincipal.
            Thread.CurrentPrincipal = null;
            Assert.False(authenticator.Authenticate("noah", "bad"));
            Assert.Null(Thread.CurrentPrincipal as PelveniaPrincipal);
            // A successful Internal login puts the user's PelveniaPrincipal on the current thread,
            // with the user's roles.
            Assert.True(authenticator.Authenticate("noah", "pw"));
            var principal = Assert.IsType<PelveniaPrincipal>(Thread.CurrentPrincipal);
            Assert.Equal("noah", principal.Identity.Name);
            Assert.True(principal.IsInRole("Administrator"));
        }
    }
}
