using System.Collections.Generic;
using Pelvenia.Common.Security.Model;

namespace Pelvenia.Security
{
  /// <summary>
  /// Contract for maintaining users, keyed by user name. Adding a user whose name already exists
  /// updates that entry in place. The lookup members match those on the roles provider, so one
  /// class can implement both interfaces.
  /// </summary>
  public interface IUserManager
  {
    /// <summary>
    /// Returns the userinformation for a given userName.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <returns>Information for the specifiec user.</returns>
    UserInformation GetUserInformation(string userName);

    /// <summary>
    /// Returns the userinformation for a given authentication token.
    /// </summary>
    /// <param name="authToken">The authentication token.</param>
    /// <returns>Information for the specified user.</returns>
    UserInformation GetUserInformationByToken(string authToken);

    /// <summary>
    /// Gets a list of all users.
    /// </summary>
    /// <returns>A list of all users in the system</returns>
    List<UserInformation> GetUserList();

    /// <summary>
    /// Adds or updates a user.
    /// </summary>
    /// <param name="userInfo">The user information.</param>
    void AddOrUpdateUser(UserInformation userInfo);

    /// <summary>
    /// Deletes the user.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    void DeleteUser(string userName);
  }
}
