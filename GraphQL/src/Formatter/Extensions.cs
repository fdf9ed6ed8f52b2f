/*
 * Error details; Queries matches Type against its unauthorized marker to drop the access token.
 */
using Newtonsoft.Json;

namespace GraphQL.Formatter
{
    public class Extensions
    {
        [JsonProperty("reason")]
        public string Reason { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
