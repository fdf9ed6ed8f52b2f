/*
 * Used for both the code grant and the refresh grant. A successful answer fills the token fields
 * and leaves the error fields null.
 */
using Newtonsoft.Json;

namespace AuthManager.WebClientAuth.TokenO2
{
    /// <summary>
    /// Answer of the token endpoint: tokens, or an error with its code.
    /// </summary>
    public class TokenO2ResponseBody
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Lifetime in seconds counted from the answer, not an absolute time.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_code")]
        public string ErrorCode { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Formats, e.g., "invalid_grant (код 400): expired". A field that is absent leaves its
        /// part blank.
        /// </summary>
        public string GetErrorMessage() => $"{Error} (код {ErrorCode}): {ErrorDescription}";
    }
}
