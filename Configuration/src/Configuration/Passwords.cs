/*
 * Turns a password into a protected byte blob for registry storage and back again. Encode protects
 * the UTF-16 bytes with Windows data protection in current-user scope and prefixes one marker
 * byte. Decode drops the first byte, unprotects the rest and returns the text, or an empty string
 * on any failure.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Configuration
{
    public static class Passwords
    {
        private static byte MAGIC_FIRST_BYTE = 2;

        public static byte[] Encode(string password) 
        {
            byte[] protectedData = ProtectedData.Protect(Encoding.Unicode.GetBytes(password), null, DataProtectionScope.CurrentUser);
            // Example: a 100-byte protected blob becomes a 101-byte array whose byte 0 is the
            // marker.
            byte[] markedData = new byte[protectedData.Length + 1];
            markedData[0] = MAGIC_FIRST_BYTE;
            Array.Copy(protectedData, 0, markedData, 1, protectedData.Length);
            return markedData;
        }

        public static string Decode(byte[] data)
        {
            try
            {
                var protectedData = new byte[data.Length - 1];
                Array.Copy(data, 1, protectedData, 0, data.Length - 1);
                byte[] rawData = ProtectedData.Unprotect(protectedData, null, DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(rawData).TrimEnd('\0');
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
