/*
 * Holds one authorization token string with the times it was created and expires.
 */
using System;

namespace Pelvenia.Common.Security.Api
{
    public class AuthorizationToken
    {
        public string AuthToken { get; set; }
        public DateTime Created { get; set; }
        public DateTime Expires { get; set; }
    }
}
