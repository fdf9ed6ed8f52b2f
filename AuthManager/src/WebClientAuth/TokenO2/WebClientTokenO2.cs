/*
 * Posts a refresh_token form with the client id and no client secret to the token URL, and returns
 * the parsed answer. Retries and errors come from WebClientAuthBase.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AuthManager.WebClientAuth.TokenO2
{
    /// <summary>
    /// Refresh grant: exchanges a refresh token for a new access token.
    /// </summary>
    internal class WebClientTokenO2 : WebClientAuthBase
    {
        private readonly string _clientId;

        public WebClientTokenO2(string url, string clientId, int timeoutSec, int retryAttempts)
            : base(url, @"POST", timeoutSec, retryAttempts)
        {
            _clientId = clientId;
        }

        public Task<TokenO2ResponseBody> GetToken(string refreshToken)
        {
            // SendForm URL-encodes every value, so a refresh token containing + or = arrives
            // intact.
            return SendForm<TokenO2ResponseBody>(new Dictionary<string, string>
            {
                {"grant_type", "refresh_token"},
                {"refresh_token", refreshToken},
                {"client_id", _clientId}
            });
        }
    }
}
