/*
 * Holds shared security constants, here the administrator role name.
 */
namespace Pelvenia.Security
{
    public class Constants
    {
        public Constants()
        {
        }

        public const string AdministratorRole = "Administrator";
    }
}
