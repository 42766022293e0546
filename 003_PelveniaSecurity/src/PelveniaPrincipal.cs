/*
 * Builds an IPrincipal whose roles come from a static roles provider, and keeps recently built
 * principals in a short-lived static cache. SetRoleProvider must run before any principal is
 * constructed, because the constructor calls the provider directly. A non-empty token that
 * resolves to a user replaces the given identity, and a null identity becomes an anonymous one
 * with no roles. The provider field and the cache share one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Pelvenia.Common;
using Pelvenia.Common.Security.Model;

namespace Pelvenia.Security
{
    public class PelveniaPrincipal : IPrincipal
    {
        private static IRolesProvider _rolesProvider;
        private static readonly object _staticLock = new object();
        private readonly bool _isServiceAccount;
        private readonly List<UserRole> _roles;
        private readonly IIdentity _identity;

        public PelveniaPrincipal(IIdentity identity, string authToken, bool forceServiceAccount = false)
        {
            IEnumerable<UserRole> userRoles = null;

            // When the token resolves to a user, the passed identity is set aside and roles are
            // looked up for the token's username instead.
            if (!string.IsNullOrEmpty(authToken))
            {
                var user = _rolesProvider.GetUserInformationByToken(authToken);
                if (user != null)
                    identity = new GenericIdentity(user.Username, "Token");
            }

            if (identity == null)
            {
                identity = new GenericIdentity("Anonymous", "None");
            }
            else
            {
                userRoles = _rolesProvider.GetUserRoles(identity);
            }

            // A provider returning null yields an empty role list, so IsInRole can then succeed
            // only through the service-account flag.
            _roles = (userRoles ?? Enumerable.Empty<UserRole>()).ToList();
            _identity = identity;

            if (forceServiceAccount)
            {
                _isServiceAccount = true;
            }
            else
            {
                // Without forcing, the principal counts as a service account only when its name
                // matches, ignoring case, the Windows account the process runs under.
                var principal = WindowsIdentity.GetCurrent();
                if (principal != null)
                {
                    _isServiceAccount = principal.Name.Equals(identity.Name, StringComparison.InvariantCultureIgnoreCase);
                    principal.Dispose();
                }
            }
        }

        ~PelveniaPrincipal() { }

        public bool IsServiceAccount => _isServiceAccount;
        public IIdentity Identity => _identity;

        /// <summary>
        /// Service accounts pass every check; otherwise holding the administrator role grants any
        /// requested role, as does a role with the requested name.
        /// </summary>
        public bool IsInRole(string role) =>
            _isServiceAccount || _roles.Any(r => string.Equals(r.Name, Constants.AdministratorRole, StringComparison.CurrentCultureIgnoreCase) || string.Equals(r.Name, role, StringComparison.CurrentCultureIgnoreCase));

        public static void SetRoleProvider(IRolesProvider rolesProvider)
        {
            // A null provider is ignored, so any previously set provider stays in place.
            if (rolesProvider == null) return;

            lock (_staticLock)
            {
                _rolesProvider = rolesProvider;
            }
        }

        private static List<CachedPrincipal> _cachedPrincipal = new List<CachedPrincipal>();

        public static PelveniaPrincipal GetOrCreateCachedPelveniaPrincipal(IIdentity identity, string authToken, bool forceServiceAccount = false)
        {
            CachedPrincipal cachedPrincipal = null;

            var userName = string.Empty;
            
            if (identity != null)
            {
                userName = identity.Name;
            }

            lock (_staticLock)
            {
                // Entries drop out once unused for 30 seconds or older than 5 minutes; one created
                // at time t and used every 10 seconds still expires at t plus 5 minutes.
                _cachedPrincipal = _cachedPrincipal.Where(c => c.LastUsed.AddSeconds(30) > DateTime.Now && c.Created.AddMinutes(5) > DateTime.Now).ToList();

                if (forceServiceAccount)
                {
                    cachedPrincipal = _cachedPrincipal.FirstOrDefault(c => c.ForceServiceAccount);
                }

                if (cachedPrincipal == null)
                {
                    // A match needs the same force flag, token and identity name, and a null
                    // identity matches only a null identity.
                    cachedPrincipal = _cachedPrincipal.FirstOrDefault(c => c.ForceServiceAccount == forceServiceAccount && c.AuthToken == authToken && ((c.Identity == null && identity == null) || (c.Identity != null && identity != null && c.Identity.Name == userName)));
                }

                if (cachedPrincipal == null)
                {
                    var pelveniaPrinciapl = new PelveniaPrincipal(identity, authToken, forceServiceAccount);
                    cachedPrincipal = new CachedPrincipal
                    {
                        Identity = identity,
                        AuthToken = authToken,
                        ForceServiceAccount = forceServiceAccount,
                        Created = DateTime.Now,
                        LastUsed = DateTime.Now,
                        PelveniaPrincipal = pelveniaPrinciapl
                    };
                    _cachedPrincipal.Add(cachedPrincipal);
                }
                else
                {
                    // A hit only refreshes LastUsed, which extends the 30-second idle window but
                    // not the 5-minute limit.
                    cachedPrincipal.LastUsed = DateTime.Now;
                }
            }

            return cachedPrincipal.PelveniaPrincipal;
        }
    }
}
