/*
 * Checks WCF user name and password credentials against PelveniaSecurity and, on success, sets
 * Thread.CurrentPrincipal to a cached PelveniaPrincipal. An empty user name, or the name "Token",
 * makes the password be verified as a token instead.
 */
using System;
using System.Configuration;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Security.Principal;
using System.Threading;

namespace Pelvenia.Security
{
    public class PelveniaUserNameValidator : UserNamePasswordValidator
    {
        public override void Validate(string username, string password)
        {
            // This method can be used to override authentication using UserName 
            // c.f. http://msdn.microsoft.com/en-us/library/ms735127.aspx

            if (System.Configuration.ConfigurationManager.AppSettings["BypassSecurity"].ToLower() == "true")
            {
                // Bypass skips every check, including the null check below, and returns the
                // principal for the process's Windows identity.
                Thread.CurrentPrincipal  = PelveniaPrincipal.GetOrCreateCachedPelveniaPrincipal(WindowsIdentity.GetCurrent(),string.Empty, false);
                return;
            }

            if (null == username || null == password)
            {
                throw new ArgumentNullException();
            }

            Pelvenia.Common.Security.Model.ExtendedUserInformation ei = null;
            string authenticationMethod = "None";
            // The chosen method becomes the GenericIdentity's AuthenticationType, so the principal
            // records whether a token or a user name and password was accepted.
            if (string.IsNullOrEmpty(username) || username == "Token")
            {
                ei = PelveniaSecurity.VerifyToken(password);
                authenticationMethod = "Token";
            }
            else
            {
                ei = PelveniaSecurity.VerifyCredentials(username, password);
                authenticationMethod = "Basic";
            }

            if (ei != null && ei.IsAuthenticated)
            {
                Thread.CurrentPrincipal = PelveniaPrincipal.GetOrCreateCachedPelveniaPrincipal(new GenericIdentity(ei.Username, authenticationMethod), string.Empty, false);
            }
            else
            {
                // A null result and a result with IsAuthenticated false are both rejected here.
                throw new SecurityTokenException("Invalid username or password");
            }
        }
    }
}
