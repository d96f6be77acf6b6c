using System;
using System.Security.Cryptography;
using System.Text;

namespace CommonUtils.Security
{
    /// <summary>
    /// Plain hashes of a text, written as upper-case hex, and an identifier of this machine.
    /// </summary>
    public static class Security
    {
        public static string CalculateKey(string text)
        {
            using (SHA1 sha = SHA1.Create())
            {
                return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        public static string CalculateSecondaryKey(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        /// <summary>
        /// Stays the same on one machine, since it hashes the machine's name.
        /// </summary>
        public static string GetMachineID()
        {
            return CalculateSecondaryKey(Environment.MachineName);
        }

        private static string ToHex(byte[] hash)
        {
            return BitConverter.ToString(hash).Replace("-", string.Empty);
        }
    }
}
