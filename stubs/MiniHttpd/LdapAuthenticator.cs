// Stand-in for MiniHttpd's LdapAuthenticator: a sign-in directory is not rebuilt and none is
// reachable here, so it refuses every login.
namespace MiniHttpd
{
    public class LdapAuthenticator : IAuthenticator
    {
        public LdapAuthenticator(string ldapPath)
        {
        }

        public bool Authenticate(string username, string password)
        {
            return false;
        }
    }
}
