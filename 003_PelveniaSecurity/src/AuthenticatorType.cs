/*
 * Lists the kinds of authenticator, numbered 0 to 3.
 */
namespace Pelvenia.Security
{
    public enum AuthenticatorType
    {
        Ldap = 0,
        Basic = 1,
        Internal = 2,
        None = 3,
    }
}
