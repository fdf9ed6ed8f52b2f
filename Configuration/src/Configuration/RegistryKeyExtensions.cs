/*
 * Reads a typed registry value with a fallback. A missing value gives the default, enums are
 * parsed from their stored text, and booleans come from text such as True. Byte arrays are decoded
 * as protected passwords, and anything else is cast directly.
 */
using System;
using Microsoft.Win32;

namespace Configuration
{
    internal static class RegistryKeyExtensions
    {
        public static T GetValueOf<T>(this RegistryKey key, string name, T defaultValue)
        {
            var obj = key.GetValue(name);
            if (obj == null) return defaultValue;
            if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), obj.ToString());
            if (typeof(T) == typeof(bool)) return (T)(object)Convert.ToBoolean(obj.ToString());
            if (obj.GetType().IsArray)
            {
                string password = Passwords.Decode((byte[])obj);
                if (!string.IsNullOrEmpty(password))
                    return (T)(object)password;
                else
                    return defaultValue;

            }
            return (T)obj;
        }
    }
}
