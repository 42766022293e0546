using System.Collections.Generic;
using Pelvenia.Common.Security.Model;

namespace Pelvenia.Security
{
	/// <summary>
	/// Managing users and users profiles
	/// </summary>
	public interface IUsersManager
	{
		/// <summary>
		/// Creates or updates user profile
		/// </summary>
		/// <param name="userInfo">User information</param>
		void AddOrUpdateUser(UserInformation userInfo);

		/// <summary>
		/// Deletes the user
		/// </summary>
		/// <param name="userName">Login name of the user to delete</param>
		void DeleteUser(string userName);

		/// <summary>
		/// Gets the user profile
		/// </summary>
		/// <param name="userName">User login name</param>
		/// <returns>User information</returns>
		UserInformation GetUserInformation(string userName);

		/// <summary>
		/// Gets the user profile by session token
		/// </summary>
		/// <param name="authToken">Session token used as authentication token</param>
		/// <returns>User information</returns>
		UserInformation GetUserInformationByToken(string authToken);

		/// <summary>
		/// Gets the list of all users of this token manager
		/// </summary>
		/// <returns>User information</returns>
		List<UserInformation> GetUserList();
	}
}
