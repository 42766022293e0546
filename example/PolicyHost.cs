/*
 * Lets a test or example drive the Pelvenia WCF plug-ins through a real HTTP request. Get opens a
 * WebServiceHost for PolicyService on a free loopback port and downloads one "check" response.
 * Because WCF creates the service object itself, the transport identity reaches it through a
 * static field set beforehand. Check evaluates the authorization policy and, if an authToken query
 * parameter is present, the user name validator. It writes one line per result into a plain text
 * body.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IdentityModel.Claims;
using System.IdentityModel.Policy;
using System.IdentityModel.Tokens;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Text;
using System.Threading;
using Pelvenia.Security;

namespace Example
{
    /// <summary>
    /// Serves one WCF web operation on 127.0.0.1 and, inside it, does the part of WCF that Mono's
    /// WebServiceHost leaves out: it gives the client's address, evaluates PelveniaAuthorizationPolicy
    /// and calls PelveniaUserNameValidator.
    /// </summary>
    public static class PolicyHost
    {
        /// <summary>
        /// GETs check with the given query and headers; clientIdentity is what the transport
        /// authenticated, null for none. Returns the operation's text, a result a line.
        /// </summary>
        public static string Get(string query, IIdentity clientIdentity, WebHeaderCollection headers = null)
        {
            // Binding to port 0 lets the system choose a free port, which is read from
            // LocalEndpoint while the listener is still started.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            // The listener is stopped right away so the WebServiceHost can bind the same port.
            listener.Stop();

            // Check reads this static field during the request, so it has to be set before the
            // host opens. Overlapping calls to Get would overwrite each other's value.
            PolicyService.ClientIdentity = clientIdentity;
            var host = new WebServiceHost(typeof(PolicyService), new Uri(address));
            host.Open();
            try
            {
                using (var client = new WebClient())
                {
                    if (headers != null) client.Headers.Add(headers);
                    // The query is appended straight after "check", so callers pass either an
                    // empty string or text that begins with "?".
                    return client.DownloadString(address + "check" + query);
                }
            }
            finally
            {
                // The host is closed even when the download throws, for example when the service
                // returns an error status.
                host.Close();
            }
        }
    }

    [ServiceContract]
    public class PolicyService
    {
        /// <summary>
        /// Shared by every PolicyService instance; null stands for a transport that authenticated
        /// nobody.
        /// </summary>
        internal static IIdentity ClientIdentity;

        [OperationContract, WebGet(UriTemplate = "check")]
        public Stream Check()
        {
            var text = new StringBuilder();
            var context = new HostEvaluationContext();
            // Under the "Identities" key the policy finds what the transport authenticated. The
            // key is left out entirely when there is no identity.
            if (ClientIdentity != null) context.Properties["Identities"] = new List<IIdentity> { ClientIdentity };
            var properties = OperationContext.Current.IncomingMessageProperties;
            if (!properties.ContainsKey(RemoteEndpointMessageProperty.Name))
            {
                // WCF's HTTP transport gives the client's address; Mono's leaves it in its HttpListenerContext.
                object request = OperationContext.Current.RequestContext;
                // Follows RequestContext.Context.Source by reflection to reach the
                // HttpListenerContext. If either property is missing, GetProperty returns null and
                // the call throws.
                foreach (var name in new[] { "Context", "Source" }) request = request.GetType().GetProperty(name).GetValue(request);
                var remote = ((HttpListenerContext)request).Request.RemoteEndPoint;
                properties[RemoteEndpointMessageProperty.Name] = new RemoteEndpointMessageProperty(remote.Address.ToString(), remote.Port);
            }
            // Evaluate takes its state by reference, and null marks a first evaluation.
            object state = null;
            try
            {
                new PelveniaAuthorizationPolicy().Evaluate(context, ref state);
                // Evaluate is expected to leave a PelveniaPrincipal under "Principal". Only
                // security exceptions are caught below, so a missing or different entry fails the
                // whole request.
                var principal = (PelveniaPrincipal)context.Properties["Principal"];
                text.AppendLine("principal: " + principal.GetType().Name);
                text.AppendLine("name: " + principal.Identity.Name);
                text.AppendLine("IsInRole(Administrator): " + principal.IsInRole("Administrator"));

                var token = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["authToken"];
                if (token != null)
                {
                    // With "Token" as the user name, the validator treats the password as a token.
                    // On success it sets Thread.CurrentPrincipal, which is read on the next line.
                    new PelveniaUserNameValidator().Validate("Token", token);
                    text.AppendLine("validator: " + Thread.CurrentPrincipal.Identity.Name);
                }
            }
            catch (Exception e) when (e is SecurityException || e is SecurityTokenException)
            {
                // A refusal adds one "refused:" line with the exception's type name after any
                // lines already written.
                text.AppendLine("refused: " + e.GetType().Name);
            }
            // Because a Stream is returned, WCF sends these bytes as they are instead of wrapping
            // the text in XML or JSON.
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain";
            return new MemoryStream(Encoding.UTF8.GetBytes(text.ToString()));
        }
    }

    /// <summary>
    /// The least EvaluationContext that holds properties; WCF's own is not public.
    /// </summary>
    class HostEvaluationContext : EvaluationContext
    {
        /// <summary>
        /// Policies write their results here; Check reads "Principal" back out of it.
        /// </summary>
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly List<ClaimSet> claimSets = new List<ClaimSet>();

        /// <summary>
        /// Generation stays at 0 and RecordExpirationTime ignores its argument, so a policy cannot
        /// signal re-evaluation or expiry through this context.
        /// </summary>
        public override int Generation { get { return 0; } }
        public override ReadOnlyCollection<ClaimSet> ClaimSets { get { return claimSets.AsReadOnly(); } }
        public override IDictionary<string, object> Properties { get { return properties; } }
        /// <summary>
        /// The policy argument is not kept; claim sets only accumulate, in the order they were
        /// added.
        /// </summary>
        public override void AddClaimSet(IAuthorizationPolicy policy, ClaimSet claimSet) { claimSets.Add(claimSet); }
        public override void RecordExpirationTime(DateTime expirationTime) { }
    }
}
