/*
 * JSON body carrying the user's mail, serialized by Newtonsoft under the name "email".
 */
using Newtonsoft.Json;

namespace AuthManager.Sections.Entity
{
    public class SSORequestBody
    {
        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
