// Stand-in for the sync library's SecureString helpers (CalDavSynchronizer.Utilities).
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace CalDavSynchronizer.Utilities
{
    public static class SecureStringUtility
    {
        public static SecureString ToSecureString(this string value)
        {
            var secure = new SecureString();
            foreach (var c in value ?? string.Empty)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToUnsecureString(SecureString value)
        {
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
