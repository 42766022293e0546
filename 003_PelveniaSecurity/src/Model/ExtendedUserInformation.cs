/*
 * Adds to a user's information the login outcome: whether authentication succeeded and the message
 * for a failure. The copying constructor takes every public property declared by UserInformation
 * from the given object by reflection.
 */
namespace Pelvenia.Common.Security.Model
{
    public class ExtendedUserInformation : UserInformation
    {
        public ExtendedUserInformation()
        {
        }

        public ExtendedUserInformation(UserInformation userInformation)
        {
            foreach (var property in typeof(UserInformation).GetProperties())
            {
                property.SetValue(this, property.GetValue(userInformation));
            }
        }

        public bool IsAuthenticated { get; set; }
        public string FailedLoginMessage { get; set; }
    }
}
