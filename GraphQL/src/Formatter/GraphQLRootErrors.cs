/*
 * Reads only the errors array of any GraphQL response, so Queries can check for errors whatever
 * the data shape.
 */
using Newtonsoft.Json;

namespace GraphQL.Formatter
{
    public class GraphQLRootErrors
    {
        [JsonProperty("errors")]
        public Error[] Errors { get; set; }
        public static GraphQLRootErrors Deserialize(string jsonBody)
        {
            return JsonConvert.DeserializeObject<GraphQLRootErrors>(jsonBody);
        }
    }
}
