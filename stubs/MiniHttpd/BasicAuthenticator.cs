// Stand-in for MiniHttpd's BasicAuthenticator: it checks the users added to it, and this program
// adds none, so it refuses every login.
namespace MiniHttpd
{
    public class BasicAuthenticator : IAuthenticator
    {
        public bool Authenticate(string username, string password)
        {
            return false;
        }
    }
}
