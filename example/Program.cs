/*
 * Exercises each library end to end from the console. It configures the security store on a
 * temporary copy of the shipped Security.xml, adds an administrator with a password, and tries
 * logins and token checks. It then runs the web server authenticator and the WCF policy host with
 * the user's permanent token. Last, it raises one packet event on a pinned buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using PacketEvents;
using Pelvenia.Common.Security.Model;
using Pelvenia.FFMPEG;
using Pelvenia.Security;

namespace Example
{
    /// <summary>
    /// Runs the libraries the way their hosts do: usage Example name password.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Expects exactly two arguments; with fewer, indexing args throws.
            string name = args[0], password = args[1];

            var store = Path.Combine(Path.GetTempPath(), "example-security.xml");
            // The copy overwrites any earlier run's store, so the shipped file stays untouched and
            // each run starts fresh.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Security.xml"), store, true);
            PelveniaSecurity.ConfigureSecurity(store);
            // The new user gets only the store's role named by Constants.AdministratorRole, and an
            // empty list if no role has that name.
            PelveniaSecurity.AddOrUpdateUser(new UserInformation
            {
                Username = name,
                CreationDate = DateTimeOffset.Now,
                Roles = PelveniaSecurity.GetRoles().Where(r => r.Name == Constants.AdministratorRole).ToList()
            });
            Console.WriteLine("password set: " + PelveniaSecurity.SetUserPassword(name, password));
            // The session token printed below comes from this call.
            var login = PelveniaSecurity.Login(name, password, string.Empty, true);
            Console.WriteLine("login: " + login.IsAuthenticated + ", session token " + login.SessionToken);
            Console.WriteLine("session token verified: " + (PelveniaSecurity.VerifyToken(login.SessionToken) != null));
            // Appending "?" gives a password that cannot match, so this line prints the failure
            // message.
            Console.WriteLine("wrong password: " + PelveniaSecurity.Login(name, password + "?", string.Empty, false).FailedLoginMessage);

            Console.WriteLine("web server login: " + new PelveniaAuthenticator(AuthenticatorType.Internal).Authenticate(name, password));

            // The permanent token is sent as the authToken query parameter, with no transport
            // identity.
            Console.Write(PolicyHost.Get("?authToken=" + login.PermToken, null));

            var packet = new byte[] { 0xFF, 0xFB, 0x90, 0x64, 0x00, 0x0F };
            // Pinning keeps the array at one address while the listener copies from the raw
            // pointer. It is freed in finally.
            var handle = GCHandle.Alloc(packet, GCHandleType.Pinned);
            try
            {
                IPacketListener listener = new PrintingListener();
                NewPacketEventHandler raised = (sender, e) => listener.AVPacketReceived(e);
                raised(null, new NewPacketEventArgs(handle.AddrOfPinnedObject(), packet.Length, 1152, 1, 2, 3, 44100));
            }
            finally
            {
                handle.Free();
            }
        }

        class PrintingListener : IPacketListener
        {
            public int AVPacketReceived(NewPacketEventArgs e)
            {
                // Reads at most four bytes, so a shorter packet is never read past its BufferSize.
                var bytes = new byte[Math.Min(4, e.BufferSize)];
                Marshal.Copy(e.PacketBuffer, bytes, 0, bytes.Length);
                Console.WriteLine("packet: " + e.BufferSize + " bytes, " + e.SampleRate + " Hz, " + e.Channels + " channels, starts " + BitConverter.ToString(bytes));
                // The return value is not used by the caller here.
                return 0;
            }
        }
    }
}
