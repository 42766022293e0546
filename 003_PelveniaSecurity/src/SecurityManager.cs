/*
 * Keeps the program's security data (roles, users and devices with push tokens) in three
 * concurrent dictionaries and moves it to and from one XML file. LoadFromStore parses the whole
 * file into fresh lists and builds keyed dictionaries before it replaces the in-memory contents.
 * SaveToStore rebuilds the file from the dictionaries. The add, update and delete methods work in
 * memory only, so changes reach disk only when Save is called. Users are keyed by a cleaned
 * lower-case name, roles by exact name and devices by push token, and a lookup by token scans
 * every user's permanent and session tokens.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Security.Principal;

using Pelvenia.Common.Security.Model;

namespace Pelvenia.Security
{
    public class SecurityManager : IRolesProvider, IUserManager, IDeviceManager, IStoreManager
    {
        /// <summary>
        /// Folder of user icon files beside the executing assembly; LoadFromStore checks icon names
        /// against it.
        /// </summary>
        private readonly string iconsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"WebServer\UserIcons");

        private readonly string _storeFile;

        /// <summary>
        /// Keyed by exact role name. Users hold references to these same role objects when they are
        /// loaded or added through AddUserRole.
        /// </summary>
        public ConcurrentDictionary<string, UserRole> _roles = new ConcurrentDictionary<string, UserRole>();
        /// <summary>
        /// Keyed by PushToken.
        /// </summary>
        public ConcurrentDictionary<string, DeviceToken> _devices = new ConcurrentDictionary<string, DeviceToken>();
        /// <summary>
        /// Keyed by CleanUserName of the user name; for example, "DOMAIN\Alice" is stored under
        /// "alice".
        /// </summary>
        public ConcurrentDictionary<string, UserInformation> _users = new ConcurrentDictionary<string, UserInformation>();

        public SecurityManager(string filename)
        {
            _storeFile = filename;
        }

        /// <summary>
        /// Each Get...OrDefault helper reads one child element and falls back to the default when
        /// the element is missing or its text does not parse. Dates default to
        /// DateTimeOffset.MinValue.
        /// </summary>
        private static DateTimeOffset GetDateTimeOffsetOrDefault(XElement element, string value, DateTimeOffset? defaultValue = null)
        {
            var xElement = element.Element(value);
            DateTimeOffset conv;

            if (xElement != null && DateTimeOffset.TryParse(xElement.Value, out conv))
            {
                return conv;
            }

            return defaultValue ?? DateTimeOffset.MinValue;
        }

        /// <summary>
        /// A present but empty element yields an empty string, not the default.
        /// </summary>
        private static string GetValueOrDefault(XElement element, string value, string defaultValue = null)
        {
            var xElement = element.Element(value);
            return xElement == null ? defaultValue : xElement.Value;
        }

        private static bool GetBoolOrDefault(XElement element, string value, bool defaultValue = false)
        {
            var xElement = element.Element(value);
            bool conv;

            if (xElement != null && bool.TryParse(xElement.Value, out conv))
            {
                return conv;
            }

            return defaultValue;
        }

        private static int GetIntOrDefault(XElement element, string value, int defaultValue = 0)
        {
            var xElement = element.Element(value);
            int conv;

            if (xElement != null && int.TryParse(xElement.Value, out conv))
            {
                return conv;
            }

            return defaultValue;
        }

        /// <summary>
        /// Overwrites the store file with the current in-memory state. Users marked IsTemporary and
        /// all session tokens are not written. Each user's roles are saved by name only and are
        /// resolved against the Roles section on the next load.
        /// </summary>
        private void SaveToStore()
        {
            // Reusing sep1 works because LINQ to XML copies a node that already has a parent when
            // it is added again.
            XComment sep1 = new XComment("*********************************************************");
            XComment sep2 = new XComment("");

            XElement security = new XElement("Security");
            security.Add(sep1, new XComment("  ROLES DEFINITIONS"), sep1, sep2);

            // ROLES
            XElement roles = new XElement("Roles");
            foreach (var role in _roles.Values)
            {
                XElement roleEl = new XElement("Role");
                roleEl.Add(new XElement("Name", role.Name));
                roleEl.Add(new XElement("Description", role.Description));
                roles.Add(roleEl);
            }
            security.Add(roles);

            // USERS
            security.Add(sep1, new XComment("  USERS DEFINITIONS"), sep1, sep2);

            XElement users = new XElement("Users");
            foreach (var user in _users.Values.Where(u => !u.IsTemporary))
            {
                XElement userInfo = new XElement("User",
                    new XElement("Username", user.Username),
                    new XElement("Email", user.Email),
                    new XElement("Icon", user.Icon),
                    new XElement("MaxBandwidth", user.MaxBandwidth),
                    new XElement("PermToken", user.PermToken),
                    new XElement("CreationDate", user.CreationDate),
                    new XElement("LastConnection", user.LastConnection),
                    new XElement("PasswordHash", user.PasswordHash),
                    new XElement("PasswordSalt", user.PasswordSalt));
                XElement userRoles = new XElement("Roles");
                if (user.Roles != null)
                {
                    foreach (var role in user.Roles)
                    {
                        userRoles.Add(new XElement("Role", role.Name));
                    }
                }

                userInfo.Add(userRoles);
                users.Add(userInfo);
            }
            security.Add(users);

            // DEVICES
            XElement devices = new XElement("Devices");
            foreach (var device in _devices.Values)
            {
                XElement deviceToken = new XElement("Device");
                deviceToken.Add(new XElement("Device", device.Device));
                // Written as "Enabled"; LoadFromStore reads it back under that name and treats a
                // missing value as true.
                deviceToken.Add(new XElement("Enabled", device.PushEnabled));
                deviceToken.Add(new XElement("OperatingSystem", device.OperatingSystem));
                deviceToken.Add(new XElement("PushToken", device.PushToken));
                deviceToken.Add(new XElement("CreationDate", device.CreationDate));
                devices.Add(deviceToken);
            }
            security.Add(devices);

            security.Save(_storeFile);
        }

        /// <summary>
        /// Load Security file
        /// </summary>
        public void LoadFromStore()
        {
            // Everything is parsed into local lists first, so a missing file, bad XML or a
            // duplicate key throws before the dictionaries are cleared, and the state already
            // loaded stays unchanged.
            var roles = new List<UserRole>();
            var users = new List<UserInformation>();
            var devices = new List<DeviceToken>();
            var xml = XDocument.Load(_storeFile).Element("Security");

            // A document whose root element is not Security loads nothing and keeps the current
            // data.
            if (xml == null) return;

            foreach (var role in xml.Elements("Roles").Elements("Role"))
            {
                // A role without a Name element is skipped.
                var name = role.Element("Name");
                if (name != null)
                {
                    var desc = role.Element("Description");
                    var userRole = new UserRole
                    {
                        Name = name.Value,
                        Description = desc != null ? desc.Value : null
                    };

                    roles.Add(userRole);
                }
            }

            foreach (var user in xml.Elements("Users").Elements("User"))
            {
                var name = user.Element("Username");
                if (name != null)
                {
                    // Descendants finds Role elements at any depth under the user, which covers
                    // the Roles/Role nesting that SaveToStore writes.
                    var rolesEl = user.Descendants("Role");
                    var userInfo = new UserInformation
                    {
                        Username = name.Value,
                        PasswordHash = GetValueOrDefault(user, "PasswordHash"),
                        PasswordSalt = GetValueOrDefault(user, "PasswordSalt"),
                        Email = GetValueOrDefault(user, "Email"),
                        Icon = GetValueOrDefault(user, "Icon"),
                        MaxBandwidth = GetIntOrDefault(user, "MaxBandwidth"),
                        PermToken = GetValueOrDefault(user, "PermToken"),
                        CreationDate = GetDateTimeOffsetOrDefault(user, "CreationDate"),
                        LastConnection = GetDateTimeOffsetOrDefault(user, "LastConnection"),
                        Roles = new List<UserRole>(),
                        IsTemporary = false
                    };

                    // Example: an Icon of "bob.png" with no such file under iconsPath becomes
                    // "anonymous.png".
                    if (string.IsNullOrEmpty(userInfo.Icon) || !File.Exists(Path.Combine(iconsPath, userInfo.Icon)))
                    {
                        userInfo.Icon = "anonymous.png";
                    }
                    foreach (var role in rolesEl.Select(r => r.Value))
                    {
                        // The match ignores case, so "Admin" on a user links to a defined "admin"
                        // role. A name with no defined role gets a new UserRole whose Description
                        // equals its name, and that role is not added to _roles.
                        UserRole userRole = roles.FirstOrDefault(r => r.Name.ToLower().Equals(role.ToLower(), StringComparison.InvariantCultureIgnoreCase));
                        if (userRole == null)
                        {
                            userRole = new UserRole();
                            userRole.Name = role;
                            userRole.Description = role;
                        }

                        userInfo.Roles.Add(userRole);
                    }

                    users.Add(userInfo);
                }
            }

            foreach (var device in xml.Elements("Devices").Elements("Device"))
            {
                // No device element is required; a device without a PushToken gets a null key,
                // which ToDictionary below rejects with an exception.
                DeviceToken dev = new DeviceToken
                {
                    CreationDate = GetDateTimeOffsetOrDefault(device, "CreationDate"),
                    Device = GetValueOrDefault(device, "Device"),
                    PushEnabled = GetBoolOrDefault(device, "Enabled", true),
                    OperatingSystem = GetValueOrDefault(device, "OperatingSystem"),
                    PushToken = GetValueOrDefault(device, "PushToken")
                };

                devices.Add(dev);
            }

            // ToDictionary throws on a duplicate key. For example, users "DOMAIN\Bob" and "bob"
            // both map to "bob", which aborts the whole load.
            var newUsers = users.ToDictionary(u => CleanUserName(u.Username), u => u);
            var newRoles = roles.ToDictionary(r => r.Name, r => r);
            var newDevices = devices.ToDictionary(d => d.PushToken, d => d);

            // Each collection is cleared and refilled in place rather than replaced, so the
            // dictionary instances exposed by the public fields stay the same.
            _users.Clear();
            foreach (var user in newUsers)
            {
                _users[user.Key] = user.Value;
            }

            _roles.Clear();
            foreach (var role in newRoles)
            {
                _roles[role.Key] = role.Value;
            }

            _devices.Clear();
            foreach (var device in newDevices)
            {
                _devices[device.Key] = device.Value;
            }
        }

        /// <summary>
        /// Returns a copy of the user's role list, or null for an unknown user.
        /// </summary>
        public IEnumerable<UserRole> GetUserRoles(IIdentity userIdentity)
        {
            var userInfo = GetUserInformation(userIdentity.Name);
            return userInfo?.Roles.ToList();
        }

        /// <summary>
        /// Works like GetUserRoles but finds the user by token, which may extend a session token's
        /// expiry.
        /// </summary>
        public IEnumerable<UserRole> GetUserRolesByToken(string authToken)
        {
            var userInfo = GetUserInformationByToken(authToken);
            return userInfo?.Roles.ToList();
        }

        public IEnumerable<UserRole> GetRoles()
        {
            return _roles.Values.ToList();
        }

        /// <summary>
        /// Exact, case-sensitive lookup; returns null when the role is not defined.
        /// </summary>
        private UserRole GetRole(string roleName)
        {
            return _roles.ContainsKey(roleName) ? _roles[roleName] : null;
        }

        /// <summary>
        /// Drops everything before the first backslash and lowercases the rest. "DOMAIN\Alice"
        /// gives "alice" and "Alice" gives "alice", while "A\B\C" gives "b" because only the second
        /// segment is kept.
        /// </summary>
        private static string CleanUserName(string userName)
        {
            if (userName.Contains(@"\"))
            {
                var bits = userName.Split('\\');
                if (bits.Length > 0)
                {
                    return bits[1].ToLower();
                }
            }
            return userName.ToLower();
        }

        /// <summary>
        /// A null or empty name returns null. Any other name is cleaned first, so the lookup
        /// ignores case and any domain prefix.
        /// </summary>
        public UserInformation GetUserInformation(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                return null;

            var userId = CleanUserName(userName);
            return _users.ContainsKey(userId) ? _users[userId] : null;
        }

        /// <summary>
        /// Compares the token, ignoring case, against each user's PermToken first and then against
        /// that user's session tokens. The first match in dictionary enumeration order wins.
        /// Permanent tokens are not checked for expiry.
        /// </summary>
        public UserInformation GetUserInformationByToken(string authToken)
        {
            if (string.IsNullOrEmpty(authToken))
                return null;

            foreach (var u in _users)
            {
                if (u.Value.PermToken != null && u.Value.PermToken.ToLower() == authToken.ToLower())
                {
                    return u.Value;
                }

                if (u.Value.ValidSessionTokens != null)
                {
                    foreach (var s in u.Value.ValidSessionTokens)
                    {
                        if (s.AuthToken.ToLower() == authToken.ToLower())
                        {
                            // An expired match stops the scan of this user's remaining session
                            // tokens, and the search moves on to the next user.
                            if (DateTime.Now > s.Expires) break;
                            // The expiry slides: a token due at 12:00 and used at 11:55 is pushed
                            // to 12:05.
                            s.Expires = DateTime.Now.AddMinutes(10.0);
                            return u.Value;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Both list methods return snapshots, so later adds and removals in the dictionaries do
        /// not change the returned lists.
        /// </summary>
        public List<UserInformation> GetUserList()
        {
            return _users.Values.ToList();
        }
 
        public List<DeviceToken> GetDeviceList()
        {
            return _devices.Values.ToList();
        }

        /// <summary>
        /// Replaces the whole entry. When an existing user is updated with both PasswordHash and
        /// PasswordSalt null, the stored hash and salt are copied onto the incoming object, so the
        /// password survives the update.
        /// </summary>
        public void AddOrUpdateUser(UserInformation userInfo)
        {
            var userId = CleanUserName(userInfo.Username);
            if (_users.ContainsKey(userId) && userInfo.PasswordSalt == null && userInfo.PasswordHash == null)
            {
                userInfo.PasswordHash = _users[userId].PasswordHash;
                userInfo.PasswordSalt = _users[userId].PasswordSalt;
            }

            _users[userId] = userInfo;
        }

        /// <summary>
        /// An unknown name is ignored; the name is cleaned the same way as for a lookup.
        /// </summary>
        public void DeleteUser(string userName)
        {
            var userId = CleanUserName(userName);
            if (_users.ContainsKey(userId))
            {
                UserInformation ui;
                _users.TryRemove(userId, out ui);
            }
        }

        public DeviceToken GetDeviceInformation(string deviceToken)
        {
            return _devices.ContainsKey(deviceToken) ? _devices[deviceToken] : null;
        }

        /// <summary>
        /// A device whose PushToken already exists replaces the old entry.
        /// </summary>
        public void AddOrUpdateDevice(DeviceToken deviceInfo)
        {
            _devices[deviceInfo.PushToken] = deviceInfo;
        }

        public void DeleteDevice(string deviceToken)
        {
            if (_devices.ContainsKey(deviceToken))
            {
                DeviceToken di;
                _devices.TryRemove(deviceToken, out di);
            }
        }

        /// <summary>
        /// Throws for an unknown user or role. The shared object from _roles is appended without a
        /// duplicate check, so repeated calls add the role again.
        /// </summary>
        public void AddUserRole(string userName, string roleName)
        {
            var user = GetUserInformation(userName);
            if (user == null)
            {
                throw new InvalidOperationException(string.Format("Unknown user : {0}", userName));
            }

            var role = GetRole(roleName);
            if (role == null)
            {
                throw new InvalidOperationException(string.Format("Unknown role : {0}", roleName));
            }

            user.Roles.Add(role);
        }

        /// <summary>
        /// Removes only the first role whose name matches exactly, case-sensitively; an unknown
        /// role name is ignored.
        /// </summary>
        public void RemoveUserRole(string userName, string roleName)
        {
            var user = GetUserInformation(userName);
            if (user == null)
            {
                throw new InvalidOperationException(string.Format("Unknown user : {0}", userName));
            }

            var role = user.Roles != null ? user.Roles.FirstOrDefault(r => r.Name == roleName) : null;
            if (role != null)
            {
                user.Roles.Remove(role);
            }
        }

        /// <summary>
        /// Load and Save are the public entry points to the store file; nothing is written to disk
        /// unless Save is called.
        /// </summary>
        public void Load()
        {
            LoadFromStore();
        }

        public void Save()
        {
            SaveToStore();
        }

        /// <summary>
        /// Replacing a role that has the same name does not update users who already hold the old
        /// object.
        /// </summary>
        public void AddOrUpdateRole(UserRole role)
        {
            _roles[role.Name] = role;
        }

        /// <summary>
        /// Removes the role from _roles only. Users keep it in their lists, SaveToStore still
        /// writes its name under them, and reloading then recreates it as an undefined role.
        /// </summary>
        public void DeleteRole(string roleName)
        {
            if (_roles.ContainsKey(roleName))
            {
                UserRole ur;
                _roles.TryRemove(roleName, out ur);
            }
        }
    }
}
