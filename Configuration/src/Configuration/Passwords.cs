using System;
using System.Security.Cryptography;
using System.Text;

namespace Configuration
{
    /// <summary>
    /// Encode prefixes the DPAPI blob with one marker byte; Decode drops the first byte without
    /// checking it, so both must agree.
    /// </summary>
    public static class Passwords
    {
        private static byte MAGIC_FIRST_BYTE = 2;

        public static byte[] Encode(string password) 
        {
            byte[] encData_old = ProtectedData.Protect(Encoding.Unicode.GetBytes(password), null, DataProtectionScope.CurrentUser);
            byte[] encData_new = new byte[encData_old.Length + 1];
            encData_new[0] = MAGIC_FIRST_BYTE;
            Array.Copy(encData_old, 0, encData_new, 1, encData_old.Length);
            return encData_new;
        }

        public static string Decode(byte[] data)
        {
            try
            {
                // An empty array throws here and yields an empty string, as does any blob another
                // Windows user protected.
                var encData_new = new byte[data.Length - 1];
                Array.Copy(data, 1, encData_new, 0, data.Length - 1);
                byte[] rawData = ProtectedData.Unprotect(encData_new, null, DataProtectionScope.CurrentUser);
                // Trailing nulls are trimmed after decoding as UTF-16.
                string oldPassword = Encoding.Unicode.GetString(rawData).TrimEnd('\0');
                return oldPassword;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
