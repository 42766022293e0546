/*
 * Holds everything the security store keeps for one user: identity, contact and icon, bandwidth
 * limit, permanent and session tokens, password hash and salt, timestamps, roles, and whether the
 * account is temporary. The tests expect at most ten entries in ValidSessionTokens, each an
 * AuthorizationToken.
 */
using System;
using System.Collections.Generic;
using Pelvenia.Common.Security.Api;

namespace Pelvenia.Common.Security.Model
{
    public class UserInformation
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public string Icon { get; set; }
        public int MaxBandwidth { get; set; }
        public string PermToken { get; set; }
        public string SessionToken { get; set; }
        public string PasswordHash { get; set; }
        public string PasswordSalt { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public DateTimeOffset LastConnection { get; set; }
        public List<UserRole> Roles { get; set; }
        public bool IsTemporary { get; set; }
        public List<AuthorizationToken> ValidSessionTokens { get; set; }
    }
}
