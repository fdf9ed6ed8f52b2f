/*
 * Builds the OAuth2 login URL from the configured login address, client id, redirect URI and
 * scope. Each build adds a fresh random state and keeps it for GetParamState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

namespace AuthManager.AuthLogin
{
    internal class AuthLoginUrlGenerator
    {
        private static readonly int ParamStateLength = 32;
        private readonly string _clientId;
        private readonly string _uriRedirect;
        private readonly string _scope;
        private readonly string _urlLoginO2;
        private string _paramState;

        public AuthLoginUrlGenerator(string urlLoginO2, string clientId, string uriRedirect, string scope)
        {
            _urlLoginO2 = urlLoginO2;
            _clientId = clientId;
            _uriRedirect = uriRedirect;
            _scope = scope;
        }

        public string GetFullUri()
        {
            // UriBuilder replaces any query already in the configured login address with the
            // generated one.
            var uri = new UriBuilder(_urlLoginO2)
            {
                Query = GetQueryString()
            };
            return uri.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Returns the state from the latest GetFullUri call, or null if none has run yet.
        /// </summary>
        public string GetParamState()
        {
            return _paramState;
        }

        private string GetQueryString()
        {
            // Each call replaces the stored state, so a state read before a second GetFullUri no
            // longer matches the newest URL.
            _paramState = GenerateRandomString(ParamStateLength);
            var dict = new Dictionary<string, string>
            {
                {"client_id", _clientId},
                {"redirect_uri", _uriRedirect},
                {"scope", _scope},
                {"state", _paramState},
                {"response_type", "code"},
            };
            // Each value is form-encoded once, so Base64 characters such as '+' and '/' and the
            // spaces between scopes stay intact in the query.
            return string.Join("&", dict.Select(item => item.Key + "=" +
                                                        WebUtility.UrlEncode(item.Value)));
        }

        /// <summary>
        /// 32 random bytes from a cryptographic generator encode to 44 Base64 characters, the last
        /// of which is '=' padding.
        /// </summary>
        private static string GenerateRandomString(int length)
        {
            using var rng = new RNGCryptoServiceProvider();
            var bytes = new byte[length];
            rng.GetBytes(bytes);
            return Convert.ToBase64String(bytes);
        }
    }
}
