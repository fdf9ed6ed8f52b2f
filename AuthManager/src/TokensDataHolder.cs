using System;

namespace AuthManager
{
    /// <summary>
    /// The tokens of one user: the access token counts until Expiry, the refresh token renews it.
    /// </summary>
    public class TokensDataHolder
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public DateTime Expiry { get; set; }

        /// <summary>
        /// Keeps only the refresh token, so the next request renews the access token.
        /// </summary>
        public TokensDataHolder CreateNewBasedRefresh()
        {
            return new TokensDataHolder { RefreshToken = RefreshToken };
        }
    }
}
