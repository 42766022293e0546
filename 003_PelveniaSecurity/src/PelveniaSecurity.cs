/*
 * Offers static entry points for users, roles, devices, logins and brute-force tracking on top of
 * one store-backed SecurityManager. ConfigureSecurity must run first: it builds the single
 * instance, loads the store and creates the brute-force manager. The private manager properties
 * all return that same SecurityManager under different interfaces. Passwords that pass validation
 * are kept in a static pool that is consulted before hashing and cleared whenever a password
 * changes or a user is deleted.
 */
namespace Pelvenia.Security
{
    using MiniHttpd;
    using Pelvenia.Common.Security.Api;
    using Pelvenia.Common.Security.Model;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    public class PelveniaSecurity
    {
        private static readonly object _staticLock = new object();
        private static PelveniaSecurity _instance;
        private static BruteForceManager _bruteForceManager;
        private readonly SecurityManager _securityManager;
        private readonly String _storeLocation;
        /// <summary>
        /// Holds the last password that passed validation for each username. It is static, so
        /// ConfigureSecurity does not clear it.
        /// </summary>
        private static readonly ConcurrentDictionary<String, String> passwordPool = new ConcurrentDictionary<string, string>();

        protected PelveniaSecurity(String storeLocation)
        {
            _storeLocation = storeLocation;
            _securityManager = new SecurityManager(storeLocation);
            _securityManager.Load();
            PelveniaPrincipal.SetRoleProvider(_securityManager);

            // This static field is set by each constructor, so every ConfigureSecurity call starts
            // with an empty failed-attempt history; before the first call the field is null.
            _bruteForceManager = new BruteForceManager();
        }

        public static void ConfigureSecurity(String storeLocation)
        {
            lock (_staticLock)
            {
                // Calling again replaces the instance and loads from the given store location.
                _instance = new PelveniaSecurity(storeLocation);
            }
        }

        private static PelveniaSecurity Current
        {
            get
            {
                lock (_staticLock)
                {
                    // The manager properties, and so most methods here, throw
                    // InvalidOperationException through this until ConfigureSecurity has run.
                    if (_instance == null)
                    {
                        throw new InvalidOperationException("PelveniaSecurity has not been configured!");
                    }
                    else
                    {
                        return _instance;
                    }
                }
            }
        }

        private static IRolesProvider RolesProvider
        {
            get
            {
                return Current._securityManager;
            }
        }

        private static IUserManager UserManager
        {
            get
            {
                return Current._securityManager;
            }
        }

        private static IDeviceManager DeviceManager
        {
            get
            {
                return Current._securityManager;
            }
        }

        private static IStoreManager StoreManager
        {
            get
            {
                return Current._securityManager;
            }
        }

        public static List<DeviceToken> GetDevices()
        {
            return DeviceManager.GetDeviceList();
        }

        public static List<UserInformation> GetUsers()
        {
            return UserManager.GetUserList();
        }

        public static Boolean AddOrUpdateUser(UserInformation userInformation)
        {
            if (userInformation != null)
            {
                // A user without a PermToken gets a new GUID token before being stored.
                if (String.IsNullOrEmpty(userInformation.PermToken))
                {
                    GeneratePermToken(userInformation);
                }
            }
            UserManager.AddOrUpdateUser(userInformation);
            StoreManager.Save();
            // Never reports failure.
            return true;
        }

        public static void GeneratePermToken(UserInformation userInformation)
        {
            userInformation.PermToken = Guid.NewGuid().ToString();
        }

        public static List<UserRole> GetRoles()
        {
            return RolesProvider.GetRoles().ToList();
        }

        /// <summary>
        /// Checks the password against the pool first and falls back to the stored PBKDF2 hash,
        /// adding the password to the pool on success. A valid login updates LastConnection, saves
        /// through AddOrUpdateUser and, when needToken is set, issues a ten-minute session token.
        /// </summary>
        public static ExtendedUserInformation Login(string username, string password, string deviceToken, Boolean needToken)
        {
            ExtendedUserInformation userData = new ExtendedUserInformation();

            // A null username returns a new object without the failure message being set.
            if (username == null)
                return userData;

            Boolean _validpasswordInPool = false;

            UserInformation user = null;
            if (passwordPool.ContainsKey(username))
            {
                if (password == passwordPool[username])
                    _validpasswordInPool = true;
            }

            user = UserManager.GetUserInformation(username);

            if (!_validpasswordInPool)
            {
                // Temporary users are never checked against the stored hash, so for them only an
                // existing pool entry can succeed.
                if (user != null && !user.IsTemporary)
                {
                    if (PasswordHash.ValidatePassword(password, user.PasswordSalt, user.PasswordHash))
                    {
                        _validpasswordInPool = true;
                        passwordPool[username] = password;
                    }
                }
            }

            // A pool match alone is not enough, because the user must still exist in the store.
            if (user != null && _validpasswordInPool)
            {
                if (needToken)
                {
                    var token = new AuthorizationToken();
                    token.AuthToken = Guid.NewGuid().ToString();
                    token.Created = DateTime.Now;
                    token.Expires = DateTime.Now.AddMinutes(10);
                    if (user.ValidSessionTokens == null)
                    {
                        user.ValidSessionTokens = new List<AuthorizationToken>();
                    }
                    // Keeps at most ten tokens: when ten are already stored, the oldest at index 0
                    // is dropped before adding, leaving ten.
                    if (user.ValidSessionTokens.Count > 9)
                    {
                        user.ValidSessionTokens.RemoveAt(0);
                    }

                    user.ValidSessionTokens.Add(token);

                    user.SessionToken = token.AuthToken;
                }

                user.LastConnection = DateTime.Now;
                AddOrUpdateUser(user);

                userData = new ExtendedUserInformation(user);
                userData.IsAuthenticated = true;
                userData.FailedLoginMessage = String.Empty;
            }

            // Failure overwrites the message, so an unknown user and a wrong password get the same
            // text.
            if (!_validpasswordInPool)
            {
                userData.IsAuthenticated = false;
                userData.FailedLoginMessage = "Invalid username or password";
            }

            return userData;
        }

        /// <summary>
        /// Returns an existing user unchanged, whatever roles are given. Only a missing user is
        /// created, as a temporary account with those role names.
        /// </summary>
        public static UserInformation GetOrCreateTemporaryAccount(string userName, List<String> roles)
        {
            if (roles == null)
                throw new Exception("Roles cannot be NULL");

            UserInformation userInformation = null;

            userInformation = UserManager.GetUserInformation(userName);
            if (userInformation == null)
            {
                userInformation = new UserInformation();
                userInformation.Username = userName;
                userInformation.CreationDate = DateTime.Now;
                userInformation.Roles = new List<UserRole>();
                foreach (string roleName in roles)
                {
                    userInformation.Roles.Add(new UserRole() { Name = roleName });
                }
                userInformation.Icon = "policeman.png";
                userInformation.IsTemporary = true;

                GeneratePermToken(userInformation);

                // Must run before SetUserPassword, which returns false for a user not yet in the
                // store.
                AddOrUpdateUser(userInformation);
                // The PermToken becomes the password and is hashed and saved; this also clears the
                // whole pool.
                SetUserPassword(userInformation.Username, userInformation.PermToken);
            }
            return userInformation;
        }

        /// <summary>
        /// A pool hit with the same password authenticates straight from the store record, without
        /// issuing a token, updating LastConnection or saving. A pool entry with a different
        /// password fails at once without a hash check. Only a username missing from the pool goes
        /// through Login, without a token.
        /// </summary>
        public static ExtendedUserInformation VerifyCredentials(string username, string password)
        {
            ExtendedUserInformation userData = new ExtendedUserInformation();

            if (username != null && passwordPool.ContainsKey(username))
            {
                if (password == passwordPool[username])
                {
                    userData = new ExtendedUserInformation(UserManager.GetUserInformation(username));
                    userData.IsAuthenticated = true;
                }
                else
                {
                    userData.FailedLoginMessage = "Invalid username or password";
                }
            }
            else
            {
                userData = Login(username, password, String.Empty, false);
            }
            return userData;
        }

        public static ExtendedUserInformation VerifyToken(string authToken)
        {
            ExtendedUserInformation userData = null;

            // Returns null rather than an unauthenticated object when no user matches the token,
            // so callers must check for null.
            UserInformation userInformation = UserManager.GetUserInformationByToken(authToken);

            if (userInformation != null)
            {
                userData = new ExtendedUserInformation(userInformation);
                userData.IsAuthenticated = true;
            }
            return userData;
        }

        public static Boolean SetUserPassword(string username, string password)
        {
            var userInformation = UserManager.GetUserInformation(username);
            if (userInformation != null)
            {
                string _saltstr, _hashstr;
                // Only the salt and hash are kept, and validation rebuilds the combined string
                // with the current iteration count.
                PasswordHash.CreateHash(password, out _saltstr, out _hashstr);

                userInformation.PasswordSalt = _saltstr;
                userInformation.PasswordHash = _hashstr;
                StoreManager.Save();
                // Clears every user's pool entry so that a replaced password no longer matches
                // from the pool.
                passwordPool.Clear();
                return true;
            }
            return false;
        }

        public static Boolean RegisterDevice(String deviceName, String operatingSystem, String deviceToken)
        {
            Boolean deviceChanged = false;
            var devices = DeviceManager.GetDeviceList();
            var token = devices.FirstOrDefault(d => d.PushToken == deviceToken);

            if (token == null)
            {
                token = new DeviceToken { Device = deviceName, OperatingSystem = operatingSystem, PushToken = deviceToken, PushEnabled = true, CreationDate = DateTime.Now };
                deviceChanged = true;
            }
            else
            {
                // An already enabled device is left as it is, so a changed name or operating
                // system is not stored and false is returned.
                if (token.PushEnabled == false)
                {
                    token.PushEnabled = true;
                    deviceChanged = true;
                }
            }

            if (deviceChanged)
            {
                DeviceManager.AddOrUpdateDevice(token);
                StoreManager.Save();
            }
            return deviceChanged;
        }

        public static Boolean UnregisterDevice(String deviceToken)
        {
            Boolean deleted = false;
            var devices = DeviceManager.GetDeviceList();
            var token = devices.FirstOrDefault(d => d.PushToken == deviceToken);

            // Unregistering disables push rather than removing the device, and returns true only
            // when the device switches from enabled to disabled.
            if (token != null && token.PushEnabled)
            {
                token.PushEnabled = false;
                DeviceManager.AddOrUpdateDevice(token);
                deleted = true;
            }
            if (deleted)
            {
                StoreManager.Save();
            }
            return deleted;
        }

        public static void DeleteUser(String username)
        {
            UserManager.DeleteUser(username);
            StoreManager.Save();
            // Clears the whole pool, so every remaining user needs one full hash check on their
            // next login.
            passwordPool.Clear();
        }

        public static Boolean IsBruteForcing(String reqHost)
        {
            // Uses the static manager directly rather than Current, so ConfigureSecurity must have
            // run first or the field is still null.
            return _bruteForceManager.IsBruteForcing(reqHost);
        }

        public static void IncreaseFailedLogin(String reqHost, String tokenOrPassword)
        {
            _bruteForceManager.IncreaseFailedLogin(reqHost, tokenOrPassword);
        }
    }
}
