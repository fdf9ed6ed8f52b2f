/*
 * Answer with the tokens and an absolute expiry time, unlike the token endpoint's lifetime in
 * seconds.
 */
using System;
using Newtonsoft.Json;

namespace AuthManager.Sections.Entity
{
    public class SSOResponseBody
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("expiry")]
        public DateTime Expiry { get; set; }
    }
}
