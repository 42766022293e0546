/*
 * Salts and hashes passwords with PBKDF2 and checks candidates against them. CreateHash stores its
 * result as "iterations:salt:hash" with Base64 parts. Both ValidatePassword overloads parse that
 * form, derive a hash of the stored length from the candidate password and compare the two with
 * SlowEquals.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Pelvenia.Security
{
    internal class PasswordHash
    {
        public const int SaltLength = 24;             // bytes
        public const int HashLength = 24;             // bytes
        /// <summary>
        /// The three-argument ValidatePassword also applies this count to every stored salt and
        /// hash pair, so changing it makes existing pairs fail.
        /// </summary>
        public const int PBKDF2Iterations = 1000;

        public const int IterationIndex = 0;
        public const int SaltIndex = 1;
        public const int PBKDF2Index = 2;

        public static string CreateHash(string password, out string saltstr, out string hashstr)
        {
            // Generate a random salt
            var salt = new byte[SaltLength];
            using (RNGCryptoServiceProvider csprng = new RNGCryptoServiceProvider())
            {
                csprng.GetBytes(salt);
            }

            byte[] newhash = PBKDF2(password, salt, PBKDF2Iterations, HashLength);

            saltstr = Convert.ToBase64String(salt);
            hashstr = Convert.ToBase64String(newhash);

            return PBKDF2Iterations + ":" + saltstr + ":" + hashstr;
        }

        /// <summary>
        /// Any exception, such as one from null input or malformed Base64, gives false here instead
        /// of propagating.
        /// </summary>
        public static bool ValidatePassword(string password, string saltstr, string hashstr)
        {
            try
            {
                return ValidatePassword(password, PBKDF2Iterations.ToString(CultureInfo.InvariantCulture) + ":" + saltstr + ":" + hashstr);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool ValidatePassword(string password, string goodHash)
        {
            char[] delimiter = { ':' };

            // Extract the parameters from the hash
            var split = goodHash.Split(delimiter);
            var iterations = Int32.Parse(split[IterationIndex]);
            var salt = Convert.FromBase64String(split[SaltIndex]);
            var hash = Convert.FromBase64String(split[PBKDF2Index]);

            // The derived length comes from the stored hash, so a 24-byte stored hash is compared
            // with a 24-byte derived one.
            var testHash = PBKDF2(password, salt, iterations, hash.Length);

            return SlowEquals(hash, testHash);
        }

        private static bool SlowEquals(byte[] a, byte[] b)
        {
            // Different lengths set bits in diff at once. The loop never exits early, so timing
            // does not reveal where the first differing byte is.
            uint diff = (uint)a.Length ^ (uint)b.Length;
            for (int i = 0; i < a.Length && i < b.Length; i++)

                diff |= (uint)(a[i] ^ b[i]);
            return diff == 0;
        }

        private static byte[] PBKDF2(string password, byte[] salt, int iterations, int outputBytes)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt) { IterationCount = iterations })
            {
                return pbkdf2.GetBytes(outputBytes);
            }
        }

    }
}
