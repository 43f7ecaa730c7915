using System;
using System.Security.Cryptography;
using System.Text;

namespace ZenlaTec.Infra.Hurricane.Backup.Extensions
{
    /// <summary>
    /// Protects settings with DPAPI in the machine scope, so any account on this machine that runs
    /// the backup reads what an administrator encrypted.
    /// </summary>
    public static class StringExtensions
    {
        public static string Encrypt(this string value)
        {
            var protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// Gives the plain text and true for an encrypted value; any other value passes through
        /// unchanged with false.
        /// </summary>
        public static bool TryDecrypt(this string value, out string decrypted)
        {
            decrypted = value;
            if (string.IsNullOrEmpty(value))
                return false;

            try
            {
                var plainBytes = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.LocalMachine);
                decrypted = Encoding.UTF8.GetString(plainBytes);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
