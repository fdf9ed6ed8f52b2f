/*
 * Posts an authorization_code form to the token URL with the code, the redirect URI and both
 * client credentials, and returns the parsed answer. Retries, timeouts and JSON errors come from
 * WebClientAuthBase.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AuthManager.WebClientAuth.TokenO2;

namespace AuthManager.WebClientAuth.TokenLoginO2
{
    /// <summary>
    /// Code grant: exchanges the code from the browser sign-in for tokens.
    /// </summary>
    internal class WebClientTokenLoginO2 : WebClientAuthBase
    {
        private readonly string _clientId;
        private readonly string _clientSecret;
        /// <summary>
        /// Must equal the redirect URI used in the browser sign-in, since OAuth 2.0 checks this
        /// when the code is exchanged.
        /// </summary>
        private readonly string _redirectUri;

        public WebClientTokenLoginO2(string url, string clientId, string clientSecret, string redirectUri,
            int timeoutSec, int retryAttempts)
            : base(url, @"POST", timeoutSec, retryAttempts)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _redirectUri = redirectUri;
        }

        public Task<TokenO2ResponseBody> GetToken(string code)
        {
            return SendForm<TokenO2ResponseBody>(new Dictionary<string, string>
            {
                {"grant_type", "authorization_code"},
                {"code", code},
                {"redirect_uri", _redirectUri},
                {"client_id", _clientId},
                {"client_secret", _clientSecret}
            });
        }
    }
}
