/*
 * One entry of a GraphQL errors array: the message text and an optional extensions object.
 */
using Newtonsoft.Json;


namespace GraphQL.Formatter
{
    public class Error
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("extensions")]
        public Extensions Extensions { get; set; }
    }
}
