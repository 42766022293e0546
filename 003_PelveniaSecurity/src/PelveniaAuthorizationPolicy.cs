/*
 * Runs as a WCF authorization policy that turns the caller of each request into a
 * PelveniaPrincipal and stores it in the evaluation context under "Principal". Evaluate takes an
 * auth token from the "authToken" query parameter, or, for a client identity named "Token", from a
 * Basic Authorization header. It checks the caller's IP against PelveniaSecurity's brute-force
 * tracking, then passes the identity and token to
 * PelveniaPrincipal.GetOrCreateCachedPelveniaPrincipal. When the BypassSecurity setting is "true",
 * the process's Windows identity replaces whatever identities the context carried. A token that
 * does not yield a "Token"-typed identity is reported as a failed login for that IP.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IdentityModel.Claims;
using System.IdentityModel.Policy;
using System.Security;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;

namespace Pelvenia.Security
{
    public class PelveniaAuthorizationPolicy : IAuthorizationPolicy
    {
        private readonly Guid _id = Guid.NewGuid();

        // Client identity information is taken from the first entry of the "Identities" property
        private IIdentity GetClientIdentity(EvaluationContext evaluationContext)
        {
            object value;
            // Returns null when the context has no "Identities" property at all, but throws when
            // the property exists and is either not an IList<IIdentity> or empty. Only the first
            // identity is used.
            evaluationContext.Properties.TryGetValue("Identities", out value);
            if (null != value)
            {
                IList<IIdentity> identities = value as IList<IIdentity>;
                if (null != identities && identities.Count > 0)
                {
                    return identities[0];
                }

                throw new SecurityException("No Identity found");
            }
            return null;
        }

        public bool Evaluate(EvaluationContext evaluationContext, ref object state)
        {
            // In bypass mode the identity list is overwritten with the account the service process
            // runs under, so every caller is treated as that account.
            if (System.Configuration.ConfigurationManager.AppSettings["BypassSecurity"].ToLower() == "true")
            {
                List<IIdentity> i = new List<IIdentity>();
                i.Add(WindowsIdentity.GetCurrent());  // Obtain windows authentication
                evaluationContext.Properties["Identities"] = i;
            }

            try
            {

                string authToken = string.Empty;
                // UriTemplateMatch is null when the request matched no URI template; authToken
                // then stays empty unless the Basic header below supplies one.
                if (WebOperationContext.Current.IncomingRequest.UriTemplateMatch != null)
                {
                    authToken = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["authToken"];
                }

                // The brute-force check runs before any credential work, so a blocked host is
                // rejected even when it sends valid credentials.
                string sourceIP = ((RemoteEndpointMessageProperty)OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name]).Address;
                if(!string.IsNullOrEmpty(sourceIP))
                {
                    if(PelveniaSecurity.IsBruteForcing(sourceIP))
                    {
                        throw new SecurityException("Host " + sourceIP + " Denied due to Brute-Forcing");
                    }
                }

                IIdentity clientIdentity = GetClientIdentity(evaluationContext);
                if(clientIdentity != null  && clientIdentity.Name == "Token")
                {
                    // check to see if authorization header contains Base64 encoded version of token:3rd party
                    string authHeader = WebOperationContext.Current.IncomingRequest.Headers["Authorization"];
                    // Example: "Basic " followed by the Base64 of "Token:abc" decodes to
                    // "Token:abc" and splits into two parts, so "abc" becomes the token. A value
                    // with no colon, or with more than one colon, leaves the query-string token in
                    // place.
                    if (authHeader != null && authHeader.StartsWith("Basic "))
                    {
                        authHeader = authHeader.Replace("Basic ", "");

                        byte[] data = Convert.FromBase64String(authHeader);
                        string[] log = Encoding.UTF8.GetString(data).Split(':');
                        if (log.Length == 2)
                        {
                            authToken = log[1];
                        }
                    }
                }

                PelveniaPrincipal principal = PelveniaPrincipal.GetOrCreateCachedPelveniaPrincipal(clientIdentity, authToken, false);
                
                // Track bad credentials: a token that named no user
                if (!string.IsNullOrEmpty(authToken) && !string.IsNullOrEmpty(sourceIP) && principal.Identity.AuthenticationType != "Token")
                {
                    PelveniaSecurity.IncreaseFailedLogin(sourceIP, authToken);
                }

                evaluationContext.Properties["Principal"] = principal;
                // Returning true tells WCF that this policy needs no further evaluation passes.
                return true;
            }
            catch (Exception e)
            {
                // Every failure, including the brute-force rejection and Base64 decoding errors,
                // surfaces as a SecurityException with the original exception's text appended.
                throw new SecurityException("Unable to Evaluate Authorization: " + e);
            }
        }

        // This property is for supplying an additional claim to be evaluated
        // Can be used to add additional claims besides Windows
        public ClaimSet Issuer
        {
            get { return ClaimSet.System; }
        }

        // This property is for the PolicyContext to get a unique ID for this instance
        public string Id
        {
            get { return _id.ToString(); }
        }

    }
}
