using System.Collections.Generic;
using System.Security.Principal;
using Pelvenia.Common.Security.Model;

namespace Pelvenia.Security
{
  /// <summary>
  /// Read-only source of roles and user details. A user can be resolved in two ways, by identity or
  /// name, or by an authentication token. Implementations should give the same result for a user
  /// whichever route is taken. All members here only read; changes go through the user manager.
  /// </summary>
  public interface IRolesProvider
  {
    /// <summary>
    /// Gets a list of all roles.
    /// </summary>
    /// <returns>A list of all roles (<see cref="IEnumerable{UserRole}"/>).</returns>
    IEnumerable<UserRole> GetRoles();

    /// <summary>
    /// Gets the roles for a given user.
    /// </summary>
    /// <param name="user">The user.</param>
    /// <returns>List of <see cref="IEnumerable{UserRole}"/> for the specified user.</returns>
    IEnumerable<UserRole> GetUserRoles(IIdentity user);

    /// <summary>
    /// Gets the <see cref="IEnumerable{UserRole}"/> using an authentication token.
    /// </summary>
    /// <param name="authToken">The authentication token.</param>
    /// <returns>List of roles for the specified authentication token.</returns>
    IEnumerable<UserRole> GetUserRolesByToken(string authToken);

    /// <summary>
    /// Gets the user information for a given user.
    /// </summary>
    /// <param name="userName">Name of the user.</param>
    /// <returns>Information for the specified user.</returns>
    UserInformation GetUserInformation(string userName);

    /// <summary>
    /// Gets the user information for a given user by authentication token.
    /// </summary>
    /// <param name="authToken">The authentication token.</param>
    /// <returns>Information for the specified user.</returns>
    UserInformation GetUserInformationByToken(string authToken);
  }
}
