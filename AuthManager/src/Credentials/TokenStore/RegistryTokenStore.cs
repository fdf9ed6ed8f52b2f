/*
 * Stores a token holder under a subkey of HKEY_CURRENT_USER named by the store key. Both tokens
 * pass through Passwords.Encode, with null written as an empty string, and the expiry is written
 * as the text of DateTime.ToBinary. Load reverses this: empty decoded tokens become null again,
 * and a missing expiry reads as "0", which is DateTime.MinValue.
 */
using System;
using Configuration;
using Microsoft.Win32;

namespace AuthManager.Credentials.TokenStore
{
    /// <summary>
    /// Keeps each holder in a subkey of the current user's registry beside the settings, the
    /// tokens encrypted with Passwords. A key with nothing stored gives an empty holder.
    /// </summary>
    public class RegistryTokenStore : ITokenStore
    {
        private const string TokensKey = @"Software\GALDELIX WorkSpace Outlook Plugin\Tokens\";

        public TokensDataHolder Save(string storeKey, TokensDataHolder token)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(TokensKey + storeKey))
            {
                key.SetValue(nameof(TokensDataHolder.AccessToken), Passwords.Encode(token.AccessToken ?? string.Empty));
                key.SetValue(nameof(TokensDataHolder.RefreshToken), Passwords.Encode(token.RefreshToken ?? string.Empty));
                // ToBinary keeps the DateTimeKind, so a local expiry loads back as local time.
                key.SetValue(nameof(TokensDataHolder.Expiry), token.Expiry.ToBinary().ToString());
            }
            return token;
        }

        public TokensDataHolder Load(string storeKey)
        {
            using (var key = Registry.CurrentUser.OpenSubKey(TokensKey + storeKey))
            {
                if (key == null)
                    return new TokensDataHolder();
                return new TokensDataHolder
                {
                    AccessToken = ReadToken(key, nameof(TokensDataHolder.AccessToken)),
                    RefreshToken = ReadToken(key, nameof(TokensDataHolder.RefreshToken)),
                    Expiry = DateTime.FromBinary(long.Parse((string)key.GetValue(nameof(TokensDataHolder.Expiry), "0")))
                };
            }
        }

        private static string ReadToken(RegistryKey key, string name)
        {
            // A value not stored as a byte array reads as null.
            var token = key.GetValue(name) is byte[] data ? Passwords.Decode(data) : null;
            // Empty and null both mean no token, matching the empty string that Save writes for
            // null.
            return string.IsNullOrEmpty(token) ? null : token;
        }
    }
}
