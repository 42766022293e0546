/*
 * Covers the static PelveniaSecurity store and the classes around it. It tests loading roles,
 * users and devices from XML, adding, updating and deleting users, passwords, logins and tokens,
 * temporary accounts, device registration, brute-force counting, PelveniaPrincipal roles and
 * caching, and SecurityManager's role editing. Every test first calls Store.Configure, which gives
 * it its own file. Many tests reload that file with Store.Saved to check what was written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Pelvenia.Common.Security.Model;
using Pelvenia.Security;
using Xunit;

namespace Pelvenia.Tests
{
    public class SecurityTests
    {
        /// <summary>
        /// Two roles: Administrator with no description, and Viewer with one.
        /// </summary>
        private const string Roles = "<Roles><Role><Name>Administrator</Name></Role><Role><Name>Viewer</Name><Description>Sees</Description></Role></Roles>";

        private static UserInformation NewUser(string name, params string[] roles)
        {
            // Takes role objects from the store by exact, case-sensitive name, so names that match
            // no role are dropped silently.
            return new UserInformation { Username = name, Roles = PelveniaSecurity.GetRoles().Where(r => roles.Contains(r.Name)).ToList() };
        }

        [Fact]
        public void ConfigureSecurityLoadsRolesUsersAndDevices()
        {
            // The user's role is written in lower case as "viewer", and the icon names a file that
            // does not exist.
            Store.Configure(Roles +
                @"<Users><User><Username>CORP\Bob</Username><Icon>missing.png</Icon><Roles><Role>viewer</Role></Roles></User></Users>" +
                "<Devices><Device><Device>phone</Device><OperatingSystem>ios</OperatingSystem><PushToken>push-1</PushToken></Device></Devices>");

            Assert.Equal(new[] { "Administrator", "Viewer" }, PelveniaSecurity.GetRoles().Select(r => r.Name).OrderBy(n => n));
            var user = PelveniaSecurity.GetUsers().Single();
            Assert.Equal(@"CORP\Bob", user.Username);
            // An icon that cannot be found is replaced by "anonymous.png".
            Assert.Equal("anonymous.png", user.Icon);
            // Role references are matched regardless of case and bound to the store's own role
            // object, not a copy.
            Assert.Same(PelveniaSecurity.GetRoles().Single(r => r.Name == "Viewer"), user.Roles.Single());
            // The name "bob" finds CORP\Bob, so the lookup ignores the domain prefix and letter
            // case.
            Assert.True(new PelveniaPrincipal(new GenericIdentity("bob"), null).IsInRole("Viewer"));
            var device = PelveniaSecurity.GetDevices().Single();
            // A device stored without an Enabled element loads with push enabled.
            Assert.Equal(new object[] { "phone", "ios", "push-1", true }, new object[] { device.Device, device.OperatingSystem, device.PushToken, device.PushEnabled });
        }

        [Fact]
        public void AddOrUpdateUserGivesTokenKeepsPasswordAndSavesOnlyLastingUsers()
        {
            var file = Store.Configure();
            var user = NewUser("carol");
            // AddOrUpdateUser gives a new user a permanent token, written into the object passed
            // in.
            PelveniaSecurity.AddOrUpdateUser(user);
            Assert.False(string.IsNullOrEmpty(user.PermToken));
            PelveniaSecurity.SetUserPassword("carol", "pw");

            // The same PermToken and a differently cased name update the existing user. The new
            // email is taken, while the missing password hash does not erase the stored one.
            PelveniaSecurity.AddOrUpdateUser(new UserInformation { Username = "Carol", Email = "c@x", PermToken = user.PermToken, Roles = user.Roles });
            // Temporary users are kept in memory but never written, so the file still holds one
            // user.
            PelveniaSecurity.AddOrUpdateUser(new UserInformation { Username = "passing", IsTemporary = true });

            var saved = Store.Saved(file).Element("Users").Elements("User").Single();
            Assert.Equal("c@x", saved.Element("Email").Value);
            Assert.Equal(user.PermToken, saved.Element("PermToken").Value);
            Assert.True(PelveniaSecurity.Login("carol", "pw", null, false).IsAuthenticated);
        }

        [Fact]
        public void SetUserPasswordStoresSaltAndHash()
        {
            var file = Store.Configure();
            PelveniaSecurity.AddOrUpdateUser(NewUser("dave"));

            // Setting a password for an unknown user returns false and changes nothing.
            Assert.False(PelveniaSecurity.SetUserPassword("nobody", "pw"));
            Assert.True(PelveniaSecurity.SetUserPassword("dave", "pw"));
            var saved = Store.Saved(file).Element("Users").Element("User");
            // Salt and hash each decode from Base64 to 24 bytes.
            Assert.Equal(24, Convert.FromBase64String(saved.Element("PasswordSalt").Value).Length);
            Assert.Equal(24, Convert.FromBase64String(saved.Element("PasswordHash").Value).Length);
        }

        [Fact]
        public void LoginChecksPasswordAndKeepsTenSessionTokens()
        {
            Store.Configure();
            PelveniaSecurity.AddOrUpdateUser(new UserInformation { Username = "erin", Email = "e@x", Roles = new List<UserRole>() });
            PelveniaSecurity.SetUserPassword("erin", "pw");

            // Passing true as the last argument creates a session token.
            var result = PelveniaSecurity.Login("erin", "pw", null, true);
            Assert.True(result.IsAuthenticated);
            Assert.Equal("e@x", result.Email);
            var token = result.ValidSessionTokens.Single();
            Assert.Equal(result.SessionToken, token.AuthToken);
            // A new session token expires about ten minutes after the login.
            Assert.InRange((token.Expires - DateTime.Now).TotalMinutes, 9.9, 10);
            // Eleven logins in all, yet only ten session tokens remain on the user.
            for (int i = 0; i < 10; i++) PelveniaSecurity.Login("erin", "pw", null, true);
            Assert.Equal(10, PelveniaSecurity.GetUsers().Single().ValidSessionTokens.Count);

            var wrong = PelveniaSecurity.Login("erin", "bad", null, true);
            Assert.False(wrong.IsAuthenticated);
            Assert.Equal("Invalid username or password", wrong.FailedLoginMessage);
            var temporary = PelveniaSecurity.GetOrCreateTemporaryAccount("guest-login", new List<string>());
            // A temporary account cannot log in by giving its permanent token as the password.
            Assert.False(PelveniaSecurity.Login("guest-login", temporary.PermToken, null, false).IsAuthenticated);
        }

        [Fact]
        public void VerifyCredentialsRemembersPasswordUntilItChanges()
        {
            Store.Configure();
            PelveniaSecurity.AddOrUpdateUser(NewUser("frank"));
            PelveniaSecurity.SetUserPassword("frank", "old");
            Assert.True(PelveniaSecurity.VerifyCredentials("frank", "old").IsAuthenticated);

            // The stored hash no longer fits, but the remembered password is still accepted.
            PelveniaSecurity.AddOrUpdateUser(new UserInformation { Username = "frank", PasswordHash = "AAAA", PasswordSalt = "AAAA", Roles = new List<UserRole>() });
            // The password is remembered from the earlier successful check.
            Assert.True(PelveniaSecurity.VerifyCredentials("frank", "old").IsAuthenticated);
            Assert.False(PelveniaSecurity.VerifyCredentials("frank", "other").IsAuthenticated);

            // A new password drops the remembered one, so only "new" is accepted afterwards.
            PelveniaSecurity.SetUserPassword("frank", "new");
            Assert.False(PelveniaSecurity.VerifyCredentials("frank", "old").IsAuthenticated);
            Assert.True(PelveniaSecurity.VerifyCredentials("frank", "new").IsAuthenticated);
        }

        [Fact]
        public void VerifyTokenAcceptsPermAndLiveSessionTokens()
        {
            Store.Configure();
            var user = NewUser("gina");
            PelveniaSecurity.AddOrUpdateUser(user);
            PelveniaSecurity.SetUserPassword("gina", "pw");
            var session = PelveniaSecurity.Login("gina", "pw", null, true).SessionToken;
            var expired = PelveniaSecurity.Login("gina", "pw", null, true).SessionToken;
            // The store keeps the object that was added, so expiring it through the test's
            // reference also expires it in the store.
            user.ValidSessionTokens.Single(t => t.AuthToken == expired).Expires = DateTime.Now.AddSeconds(-1);

            // An upper-cased permanent token still matches, so token comparison ignores case.
            Assert.Equal("gina", PelveniaSecurity.VerifyToken(user.PermToken.ToUpper()).Username);
            // The first login's token is left with one minute; verifying it is expected to extend
            // it to more than nine minutes.
            user.ValidSessionTokens[0].Expires = DateTime.Now.AddMinutes(1);
            Assert.True(PelveniaSecurity.VerifyToken(session).IsAuthenticated);
            Assert.True(user.ValidSessionTokens[0].Expires > DateTime.Now.AddMinutes(9));
            // Expired and unknown tokens both return null rather than a failed result.
            Assert.Null(PelveniaSecurity.VerifyToken(expired));
            Assert.Null(PelveniaSecurity.VerifyToken("unknown"));
        }

        [Fact]
        public void TemporaryAccountNeedsRolesAndSignsInByToken()
        {
            var file = Store.Configure();
            // Creating a temporary account with null roles throws.
            Assert.ThrowsAny<Exception>(() => PelveniaSecurity.GetOrCreateTemporaryAccount("guest", null));

            var guest = PelveniaSecurity.GetOrCreateTemporaryAccount("guest", new List<string> { "Viewer" });
            // Asking again returns the same object, and the new role list is ignored.
            Assert.Same(guest, PelveniaSecurity.GetOrCreateTemporaryAccount("guest", new List<string>()));
            Assert.Equal("guest", PelveniaSecurity.VerifyToken(guest.PermToken).Username);
            Assert.Equal("Viewer", guest.Roles.Single().Name);
            // The temporary account is never written to the file.
            Assert.Empty(Store.Saved(file).Element("Users").Elements());
        }

        [Fact]
        public void DeleteUserIsSaved()
        {
            var file = Store.Configure();
            PelveniaSecurity.AddOrUpdateUser(NewUser("hank"));
            PelveniaSecurity.SetUserPassword("hank", "pw");
            Assert.True(PelveniaSecurity.VerifyCredentials("hank", "pw").IsAuthenticated);
            // Deleting "HANK" removes "hank", so names are matched regardless of case, and the
            // removal is saved.
            PelveniaSecurity.DeleteUser("HANK");

            Assert.Empty(PelveniaSecurity.GetUsers());
            Assert.Empty(Store.Saved(file).Element("Users").Elements());
            // The remembered password goes with the user.
            Assert.False(PelveniaSecurity.VerifyCredentials("hank", "pw").IsAuthenticated);
        }

        [Fact]
        public void RegisterAndUnregisterDeviceAnswerWhetherTheyChangedIt()
        {
            var file = Store.Configure();
            Assert.True(PelveniaSecurity.RegisterDevice("phone", "android", "push-2"));
            // Registering the same device again reports no change.
            Assert.False(PelveniaSecurity.RegisterDevice("phone", "android", "push-2"));
            // Unregistering disables the device rather than removing it, and a second unregister
            // reports no change.
            Assert.True(PelveniaSecurity.UnregisterDevice("push-2"));
            Assert.False(PelveniaSecurity.UnregisterDevice("push-2"));
            Assert.Equal("false", Store.Saved(file).Element("Devices").Element("Device").Element("Enabled").Value);
            // Registering a disabled device enables it again and counts as a change.
            Assert.True(PelveniaSecurity.RegisterDevice("phone", "android", "push-2"));
            Assert.Equal("true", Store.Saved(file).Element("Devices").Element("Device").Element("Enabled").Value);
        }

        [Fact]
        public void MoreThanTenDistinctFailuresInAMinuteAreBruteForce()
        {
            Store.Configure();
            // Repeating one guess counts once, so twenty identical failures are not brute force.
            for (int i = 0; i < 20; i++) PelveniaSecurity.IncreaseFailedLogin("repeating-host", "same");
            for (int i = 0; i < 10; i++) PelveniaSecurity.IncreaseFailedLogin("guessing-host", "guess" + i);
            Assert.False(PelveniaSecurity.IsBruteForcing("repeating-host"));
            Assert.False(PelveniaSecurity.IsBruteForcing("guessing-host"));
            // The eleventh distinct guess within the minute makes the host brute forcing.
            PelveniaSecurity.IncreaseFailedLogin("guessing-host", "guess10");
            Assert.True(PelveniaSecurity.IsBruteForcing("guessing-host"));

            var manager = new BruteForceManager();
            for (int i = 0; i < 11; i++) manager.IncreaseFailedLogin("old-host", "guess" + i);
            // Back-dating one entry by two minutes takes it out of the one-minute window.
            manager._failedAttempts["old-host"][0].AttemptTimestamp = DateTimeOffset.Now.AddMinutes(-2);
            Assert.False(manager.IsBruteForcing("old-host"));
            // IsBruteForcing also removes the stale entry, leaving the other ten.
            Assert.Equal(10, manager._failedAttempts["old-host"].Count);

            // Failures from one host at once are all counted.
            manager = new BruteForceManager();
            // Two thousand distinct failures added concurrently must all be stored, none lost to a
            // race.
            Parallel.For(0, 2000, i => { manager.IncreaseFailedLogin("busy-host", "guess" + i); manager.IsBruteForcing("busy-host"); });
            Assert.Equal(2000, manager._failedAttempts["busy-host"].Count);
        }

        [Fact]
        public void PrincipalTakesRolesFromTheStore()
        {
            Store.Configure(Roles + "<Users>" +
                "<User><Username>ivy-admin</Username><PermToken>ivy-token</PermToken><Roles><Role>Administrator</Role></Roles></User>" +
                "<User><Username>ivy-viewer</Username><Roles><Role>Viewer</Role></Roles></User></Users>");

            // An administrator is in every role, even one that does not exist.
            Assert.True(new PelveniaPrincipal(new GenericIdentity("ivy-admin"), null).IsInRole("Anything"));
            var viewer = new PelveniaPrincipal(new GenericIdentity("ivy-viewer"), null);
            // Role names match regardless of case.
            Assert.True(viewer.IsInRole("viewer"));
            Assert.False(viewer.IsInRole("Administrator"));
            // The account running the process is treated as being in every role.
            Assert.True(new PelveniaPrincipal(new GenericIdentity(Environment.UserName), null).IsInRole("Anything"));
            // A token given to the constructor decides the user, whatever the identity's name.
            Assert.Equal("ivy-admin", new PelveniaPrincipal(new GenericIdentity("someone"), "ivy-token").Identity.Name);
            // With no identity the principal is named Anonymous and has no roles.
            var anonymous = new PelveniaPrincipal(null, null);
            Assert.Equal("Anonymous", anonymous.Identity.Name);
            Assert.False(anonymous.IsInRole("Viewer"));

            // Principals are cached by identity name and token, so a different token gives another
            // object.
            var cached = PelveniaPrincipal.GetOrCreateCachedPelveniaPrincipal(new GenericIdentity("ivy-viewer"), null);
            Assert.Same(cached, PelveniaPrincipal.GetOrCreateCachedPelveniaPrincipal(new GenericIdentity("ivy-viewer"), null));
            Assert.NotSame(cached, PelveniaPrincipal.GetOrCreateCachedPelveniaPrincipal(new GenericIdentity("ivy-viewer"), "other"));
        }

        [Fact]
        public void SecurityManagerRoleEditingRefusesUnknownUsersAndRoles()
        {
            // SecurityManager works on the file directly, independently of PelveniaSecurity's
            // state.
            var file = Store.Configure(Roles + "<Users><User><Username>jack</Username></User></Users>");
            var manager = new SecurityManager(file);
            manager.Load();

            // Adding or removing a role for an unknown user, or adding an unknown role, throws
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => manager.AddUserRole("nobody", "Viewer"));
            Assert.Throws<InvalidOperationException>(() => manager.RemoveUserRole("nobody", "Viewer"));
            Assert.Throws<InvalidOperationException>(() => manager.AddUserRole("jack", "Editor"));
            manager.AddOrUpdateRole(new UserRole { Name = "Editor" });
            manager.AddUserRole("jack", "Editor");
            manager.AddUserRole("jack", "Viewer");
            manager.RemoveUserRole("jack", "Viewer");
            // Deleting a role also makes it unknown for later additions.
            manager.DeleteRole("Viewer");
            Assert.Throws<InvalidOperationException>(() => manager.AddUserRole("jack", "Viewer"));
            manager.Save();

            // Reloading shows that Save wrote the new role and took Viewer off jack.
            manager.Load();
            Assert.Equal(new[] { "Administrator", "Editor" }, manager.GetRoles().Select(r => r.Name).OrderBy(n => n));
            Assert.Equal("Editor", manager.GetUserInformation("jack").Roles.Single().Name);
        }
    }
}
