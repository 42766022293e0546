/*
 * Holds one cached authentication result: the identity and auth token it was created for, a
 * ForceServiceAccount flag, the PelveniaPrincipal that resulted, and Created and LastUsed
 * timestamps. It has no logic of its own.
 */
using System;
using System.Security.Principal;

namespace Pelvenia.Security
{
    public class CachedPrincipal
    {
        public IIdentity Identity
        {
            get;
            set;
        }

        public string AuthToken
        {
            get;
            set;
        }

        public bool ForceServiceAccount
        {
            get;
            set;
        }

        public PelveniaPrincipal PelveniaPrincipal
        {
            get;
            set;
        }

        public DateTime Created
        {
            get;
            set;
        }

        public DateTime LastUsed
        {
            get;
            set;
        }
    }
}
