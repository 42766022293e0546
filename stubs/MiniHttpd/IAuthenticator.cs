// Stand-in for MiniHttpd's authenticator contract: the web server asks it on each request.
namespace MiniHttpd
{
    public interface IAuthenticator
    {
        bool Authenticate(string username, string password);
    }
}
